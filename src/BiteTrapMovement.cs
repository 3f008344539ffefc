/*
 * Runs a stationary biting trap that watches the space below it for the player and, once the
 * player comes within reach, plays a prepare sound and attack animation, then bites through the
 * shared melee routine. Update does the detection and Attack owns the whole sequence. The inAction
 * flag keeps a second attack from starting until the current one, including its three-second
 * cooldown, has finished.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 噛みつき罠の挙動を制御するスクリプト。
/// </summary>
public class BiteTrapMovement : EnemyMovementBase
{

    /// <summary>
    /// 近接攻撃用の攻撃判定。
    /// </summary>
    [SerializeField]
    private BoxCollider2D attackHitbox;

    /// <summary>
    /// バイトの攻撃音。
    /// </summary>
    [SerializeField]
    private AudioClip biteSound;

    /// <summary>
    /// 攻撃準備音。
    /// </summary>
    [SerializeField]
    private AudioClip prepareSound;

    // Start is called before the first frame update.
    private void Start()
    {
        // Assigned before base.Start is called, so whatever that call does with healthMax sees
        // 9999.
        healthMax = 9999;

        base.Start();

        attackHitbox.enabled = false;

        moveSimulated = false;
    }

    // Update is called once per frame
    private void Update()
    {
        base.Update();

        if (!inAction)
        {
            RaycastHit2D hit = Physics2D.CircleCast(transform.position, 1.0f, Vector2.down, 100.0f, 1 << 7);

            // The cast already reaches 100 units down, so this extra check also accepts a player
            // slightly below the trap, such as one standing on its level.
            if (hit && hit.transform.position.y > transform.position.y - 1.0f)
            {
                DetectPlayer(hit.transform.GetComponent<PlayerMovement>());

                StartCoroutine(Attack());
            }
        }
    }

	private void LateUpdate()
	{
	}

	/// <summary>
	/// 近接攻撃の挙動。
	/// </summary>
	private IEnumerator Attack()
    {
        // Set before anything yields so the next Update cannot start a second Attack coroutine.
        inAction = true;

        attackHitbox.enabled = true;

        SetSfxPlayer(prepareSound, transform.position, true, false);

        animator.SetTrigger("Attack");

        yield return StartCoroutine(WaitForTrigger());

        SetSfxPlayer(biteSound, transform.position, true, false);

        yield return StartCoroutine(MeleeAttack(attackHitbox, 20, Vector2.zero, false, true));

        yield return new WaitForSeconds(3.0f);

        attackHitbox.enabled = false;

        // Clearing this lets Update detect the player again, so attacks repeat no faster than the
        // animation plus 3 seconds.
        inAction = false;
    }
}
