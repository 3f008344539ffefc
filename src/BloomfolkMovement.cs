/*
 * Enemy that lies hidden until it reaches the fighting state, then comes out and attacks the
 * player with a vine while the player is in range. Update drives all of it: on the first fighting
 * frame it raises the optional wall with EmergeWall and reveals the model, and on each idle frame
 * in range it starts either ShootBullets (when male) or SwingDown. Both attacks set inAction on
 * their first step and clear it after the cooldown, which keeps Update from stacking attacks.
 * Defeated records the wall on the player, sinks the body, then lowers and destroys the wall
 * before destroying this object.
 */
using System.Collections;
using UnityEngine;

public class BloomfolkMovement : EnemyMovementBase
{
    [SerializeField]
    private Animator vine;
    [SerializeField]
    private BoxCollider2D vineHitbox;
    [SerializeField]
    private GameObject bullet;
    [SerializeField]
    private GameObject landEffect;
    [SerializeField]
    private AudioClip swingSound;
    [SerializeField]
    private BreakableObjectName breakableObjectName;
    [SerializeField]
    private GameObject wallObject;
    [SerializeField]
    private Transform bulletSpawnPosition;
    [SerializeField]
    private bool male;
    /// <summary>
    /// Seconds the vine stays out after each attack before inAction is cleared.
    /// </summary>
    private float attackCooldown = 1.5f;
    /// <summary>
    /// True until the first fighting frame; while it is true, LateUpdate forces model parameter 17
    /// to zero.
    /// </summary>
    private bool hidden = true;
    private bool checkedWallSpawn;
    /// <summary>
    /// Distance the wall is sunk in Start and then raised or lowered by EmergeWall and HideWall;
    /// all three must use it so the wall returns to its placed height.
    /// </summary>
    private float wallMoveLength = 7f;
    private Vector3 vineOriginalLocalScale;

    private void Start()
    {
        healthMax = 250;
        // Integer Random.Range excludes the upper bound, so the drop is 50 to 59.
        money = Random.Range(50, 60);
        base.Start();
        vineOriginalLocalScale = vine.transform.localScale;
        if(wallObject != null)
        {
            // The wall starts below its placed spot so that EmergeWall can raise it back by the
            // same distance when the fight begins.
            wallObject.transform.position -= Vector3.up * wallMoveLength;
            wallObject.gameObject.SetActive(false);
        }
        visibilityRange = 2;
        moveSimulated = false;
        vine.gameObject.SetActive(false);
        model.gameObject.SetActive(false);
    }

    private void Update()
    {
        // Cleared every frame before base.Update; this enemy never sets a velocity of its own.
        moveVelocity = Vector2.zero;
        base.Update();
        SeePlayer();

        // With healthMax at 250 this fires once health falls to 125 or below; clearing clothed
        // keeps the effect from spawning again.
        if(health <= healthMax / 2 && clothed)
        {
            Instantiate(stripEffect, transform.position, Quaternion.identity);
            clothed = false;
        }

        if (active && !inAction && state != State.Inactive && state == State.Fighting)
        {
            // checkedWallSpawn makes the wall rise only once per instance, on the first fighting
            // frame.
            if (!checkedWallSpawn)
            {
                checkedWallSpawn = true;
                StartCoroutine(EmergeWall());
            }
            // First fighting frame only: shows the model and plays the emerge animation.
            if (hidden)
            {
                StartCoroutine(HideModelForAFrame(model.gameObject));
                model.gameObject.SetActive(true);
                animator.SetTrigger("Emerge");
                hidden = false;
            }

            // In range means within 8 units, with the player no lower than 2 units below this
            // enemy. Each attack coroutine sets inAction before its first yield, so the next frame
            // does not start a second attack.
            if (Mathf.Abs(Vector2.Distance(player.transform.position, transform.position)) < 8f && player.transform.position.y > transform.position.y - 2)
            {
                if (male)
                {
                    StartCoroutine(ShootBullets());
                }
                else
                {
                    StartCoroutine(SwingDown());
                }
            }
        }
    }

    /// <summary>
    /// Picks a side at random, places the vine 2 units beside the player, and waits on
    /// WaitForTrigger with a callback that drags the vine after the player. Before striking, the
    /// vine snaps back to 2 units from the player's current x. The 25-damage hitbox therefore lands
    /// at the same offset from where the player stands, with its direction pointing from the vine
    /// toward the player.
    /// </summary>
    private IEnumerator SwingDown()
    {
        inAction = true;
        if (Random.Range(0f, 1f) < 0.5f)
        {
            vine.transform.localScale = new Vector3(-vineOriginalLocalScale.x, vineOriginalLocalScale.y, 1f);
            SetVineRightPosition(2f);
            vine.gameObject.SetActive(true);
            vine.SetTrigger("Swing");
            Instantiate(landEffect, vine.transform.position + new Vector3(2.9f, -2f), Quaternion.identity);
            yield return StartCoroutine(WaitForTrigger(FollowVineRight));
            SetVineRightPosition(2f);
            SetSfxPlayer(swingSound, vine.transform.position, true);
            yield return StartCoroutine(MeleeAttack(vineHitbox, 25, Vector2.right, true));
            yield return new WaitForSeconds(attackCooldown);
            vine.gameObject.SetActive(false);
        }
        else
        {
            vine.transform.localScale = new Vector3(vineOriginalLocalScale.x, vineOriginalLocalScale.y, 1f);
            SetVineLeftPosition(2f);
            vine.gameObject.SetActive(true);
            vine.SetTrigger("Swing");
            Instantiate(landEffect, vine.transform.position + new Vector3(2.9f, -2f), Quaternion.identity);
            yield return StartCoroutine(WaitForTrigger(FollowVineLeft));
            SetVineLeftPosition(2f);
            SetSfxPlayer(swingSound, vine.transform.position, true);
            yield return StartCoroutine(MeleeAttack(vineHitbox, 25, -Vector2.right, true));
            yield return new WaitForSeconds(attackCooldown);
            vine.gameObject.SetActive(false);
        }
        inAction = false;
    }

    /// <summary>
    /// Places the vine distance units to the right of the player (player x + distance), one unit
    /// below this enemy; SetVineRightPosition mirrors this to the left.
    /// </summary>
    private void SetVineLeftPosition(float distance)
    {
        vine.transform.position = new Vector3(player.transform.position.x + distance, transform.position.y - 1f);
    }

    private void SetVineRightPosition(float distance)
    {
        vine.transform.position = new Vector3(player.transform.position.x - distance, transform.position.y - 1f);
    }

    /// <summary>
    /// Moves only while the player is left of the vine, easing 5·deltaTime of the gap per frame
    /// toward player x + 2. The vine trails the player leftward and never backs away.
    /// </summary>
    private void FollowVineLeft()
    {
        if(player.transform.position.x < vine.transform.position.x)
        {
            vine.transform.position = Vector3.Lerp(vine.transform.position, new Vector3(player.transform.position.x + 2, transform.position.y - 1f), 5f * Time.deltaTime);
        }
    }

    /// <summary>
    /// Mirror of FollowVineLeft: it follows only while the player is to the right, toward player x
    /// − 2.
    /// </summary>
    private void FollowVineRight()
    {
        if (player.transform.position.x > vine.transform.position.x)
        {
            vine.transform.position = Vector3.Lerp(vine.transform.position, new Vector3(player.transform.position.x - 2, transform.position.y - 1f), 5f * Time.deltaTime);
        }
    }

    /// <summary>
    /// Places the vine 10 units to one side of the player and, after the trigger wait, fires three
    /// 15-damage bullets at speed 20.
    /// </summary>
    private IEnumerator ShootBullets()
    {
        inAction = true;
        vine.gameObject.SetActive(true);
        bool right = false;
        if(Random.Range(0f, 1f) < 0.5f)
        {
            vine.transform.localScale = new Vector3(-vineOriginalLocalScale.x, vineOriginalLocalScale.y, 1f);
            SetVineLeftPosition(10f);
            right = true;
        }
        else
        {
            vine.transform.localScale = new Vector3(vineOriginalLocalScale.x, vineOriginalLocalScale.y, 1f);
            SetVineRightPosition(10f);
        }
        vine.gameObject.SetActive(true);
        vine.SetTrigger("Shoot");
        Instantiate(landEffect, vine.transform.position + new Vector3(2.9f, -2f), Quaternion.identity);
        yield return StartCoroutine(WaitForTrigger());
        SetSfxPlayer(swingSound, vine.transform.position, true);
        // Each bullet is turned 15·i degrees, so i = 0, 1 and 2 give 0°, 15° and 30°. Both fans
        // tilt upward: i = 1 gives about (−19.3, 5.2) when firing left and (19.3, 5.2) when firing
        // right.
        for (int i = 0; i < 3; i++)
        {
            var bullet = Instantiate(this.bullet, bulletSpawnPosition.position, Quaternion.identity).GetComponent<ProjectileMovement>();
            if (right)
            {
                bullet.SetVelocity(Quaternion.AngleAxis(15f * -i, Vector3.forward) * (Vector2.left * 20f));
            }
            else
            {
                bullet.SetVelocity(Quaternion.AngleAxis(15f * i, Vector3.forward) * (Vector2.right * 20f));
            }
            bullet.SetDamage(15);
        }
        yield return new WaitForSeconds(attackCooldown);
        vine.gameObject.SetActive(false);
        inAction = false;
    }

    private void LateUpdate()
    {
        // Parameter 16 follows male every frame; parameter 17 is forced to zero only while hidden.
        if(male)
        {
            model.Parameters[16].Value = 1f;
        }
        else
        {
            model.Parameters[16].Value = 0f;
        }
        if (hidden)
        {
            model.Parameters[17].Value = 0f;
        }
        base.LateUpdate();
    }

    public override void GetHitAdditional()
    {
        animator.SetTrigger("Hurt");
    }

    public override void Defeated()
    {
        // Registers the breakable only when a wall exists, under the same name that EmergeWall
        // checks with IsBreakableObjectBroken. Clearing active stops the fight branch in Update.
        if(wallObject != null)
        {
            player.RegisterBreakableObject(breakableObjectName);
        }
        active = false;
        animator.SetBool("Knocked", true);
        Instantiate(beatenEffect, transform.position, Quaternion.identity);
        GenerateMoney();
        StartCoroutine(DefeatAnimation());
    }

    /// <summary>
    /// Eases 2·deltaTime of the remaining gap per frame toward a point 4.5 units down. The gap
    /// shrinks roughly as 4.5·e^(−2t) and falls under 0.1 after about 1.9 s; the coroutine then
    /// waits for HideWall before destroying this object.
    /// </summary>
    private IEnumerator DefeatAnimation()
    {
        Vector3 dest = transform.position - Vector3.up * 4.5f;
        while (Vector3.Distance(transform.position, dest) > 0.1f)
        {
            transform.position = Vector3.Lerp(transform.position, dest, Time.deltaTime * 2f);
            yield return null;
        }
        yield return StartCoroutine(HideWall());
        Destroy(gameObject);
    }

    private IEnumerator EmergeWall()
    {
        // If the player has already broken this wall, it is destroyed at once. Otherwise it rises
        // for a fixed 3 seconds, easing 3·deltaTime of the gap per frame, which leaves a gap of
        // about 7·e^(−9), under a thousandth of a unit.
        if (wallObject != null)
        {
            wallObject.gameObject.SetActive(true);
            if (player.IsBreakableObjectBroken(breakableObjectName))
            {
                Destroy(wallObject);
            }
            else
            {
                Vector3 dest = wallObject.transform.position + Vector3.up * wallMoveLength;
                float clock = 0f;
                while (clock < 3f)
                {
                    clock += Time.deltaTime;
                    wallObject.transform.position = Vector3.Lerp(wallObject.transform.position, dest, Time.deltaTime * 3f);
                    yield return null;
                }
            }
        }
    }

    private IEnumerator HideWall()
    {
        if(wallObject != null)
        {
            // The collider is turned off first so the sinking wall no longer blocks anything; the
            // wall then eases down for 5 seconds and is destroyed.
            wallObject.GetComponent<BoxCollider2D>().enabled = false;
            Vector3 dest = wallObject.transform.position - Vector3.up * wallMoveLength;
            float clock = 0f;
            while (clock < 5f)
            {
                clock += Time.deltaTime;
                wallObject.transform.position = Vector3.Lerp(wallObject.transform.position, dest, Time.deltaTime * 3f);
                yield return null;
            }
        }
        Destroy(wallObject);
    }
}
