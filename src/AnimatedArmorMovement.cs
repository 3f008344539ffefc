/*
 * Runs a two-phase melee boss that walks toward the player and swings when close. Update moves it
 * in the Approach state and switches to an attack state once the player is within 5 units and
 * cooldownClock has run out; the next frame starts the Attack coroutine and returns to Approach,
 * and inAction pauses the state machine until the swing ends. In phase 1 most swings use the slow
 * 1-second recovery, in phase 2 most use the 0.4-second one.
 */
using System.Collections;
using UnityEngine;
public class AnimatedArmorMovement : EnemyMovementBase
{
    [SerializeField]
    private BoxCollider2D attackHitbox;
    [SerializeField]
    private AudioClip attackSound;
    [SerializeField]
    private AudioClip attackReadySound;
    [SerializeField]
    private AudioClip redAttackWarningSound;
    [SerializeField]
    private AudioClip redAttackSound;
    [SerializeField]
    private Transform redWarningPosition;
    [SerializeField]
    private GameObject activationEffect1;
    [SerializeField]
    private GameObject activationEffect2;

    private SubState subState;
    private bool changingPhase;
    /// <summary>
    /// Counts down only while the boss is idle; an attack may be chosen once it is at or below
    /// zero.
    /// </summary>
    private float cooldownClock;
    /// <summary>
    /// Set true only by the Approach step, then read on the next frame and reset right after, so
    /// the Running flag follows the previous frame's movement.
    /// </summary>
    private bool walking;

    void Start()
    {
        healthMax = 400;
        base.Start();
        player = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerMovement>();
        defeatable = false;
        active = false;
    }

    void Update()
    {
        // Checked before base.Update; changingPhase keeps the 2-second transition from starting
        // twice.
        if (health <= 0 && phase == 1 && !changingPhase)
        {
            StartCoroutine(ChangePhase());
        }
        base.Update();
        if (active)
        {
            player.SetBossHealth(health, healthMax);
            player.SetBossName("ANIMATED ARMOR");
            if (Mathf.Abs(moveVelocity.x) > 0.1f && walking)
            {
                animator.SetBool("Running", true);
            }
            else
            {
                animator.SetBool("Running", false);
            }
            walking = false;
            if (!changingPhase && !inAction)
            {
                cooldownClock -= Time.deltaTime;
                switch (subState)
                {
                    case SubState.Approach:
                        // Walks only when more than 2 units away horizontally; closer than that it
                        // stands with its last facing.
                        if (Mathf.Abs(player.transform.position.x - transform.position.x) > 2f)
                        {
                            if (player.transform.position.x - transform.position.x > 0f)
                            {
                                facingRight = true;
                                wishSpeed = new Vector2(moveSpeed, 0f);
                                walking = true;
                            }
                            else
                            {
                                facingRight = false;
                                wishSpeed = new Vector2(-moveSpeed, 0f);
                                walking = true;
                            }
                        }
                        // Uses the full 2D distance; for example, a player 3 units to the right on
                        // the same level is 3 away, under 5, so the boss steps right and picks an
                        // attack in the same frame.
                        if ((player.transform.position - transform.position).magnitude < 5f && cooldownClock <= 0)
                        {
                            ChangeAttack();
                        }
                        break;
                    case SubState.Attack:
                        // Attack sets inAction before its first yield, so the return to Approach
                        // takes effect only after the swing ends.
                        StartCoroutine(Attack(1f));
                        subState = SubState.Approach;
                        break;
                    case SubState.RapidAttack:
                        StartCoroutine(Attack(0.4f));
                        subState = SubState.Approach;
                        break;
                }
            }
        }
    }
    /// <summary>
    /// Phase 1 gives 70% slow and 30% rapid attacks; phase 2 reverses that to 30% and 70%.
    /// </summary>
    private void ChangeAttack()
    {
        if (phase == 1)
        {
            if (Random.Range(0f, 1f) < 0.7f)
            {
                subState = SubState.Attack;
            }
            else
            {
                subState = SubState.RapidAttack;
            }
        }
        else if (phase == 2)
        {
            if (Random.Range(0f, 1f) < 0.3f)
            {
                subState = SubState.Attack;
            }
            else
            {
                subState = SubState.RapidAttack;
            }
        }
    }
    private void LateUpdate()
    {
        base.LateUpdate();
    }


    private IEnumerator Attack(float cooldownTime)
    {
        SetSfxPlayer(attackReadySound, attackHitbox.transform.position, false);
        inAction = true;
        animator.SetTrigger("Attack");
        yield return StartCoroutine(WaitForTrigger());
        // Turns toward the player once the wind-up trigger fires and waits one frame, so the hit
        // goes in the new facing direction.
        if(player.transform.position.x - transform.position.x > 0f)
        {
            facingRight = true;
        }
        else
        {
            facingRight = false;
        }
        yield return null;
        SetSfxPlayer(attackSound, attackHitbox.transform.position);
        yield return StartCoroutine(MeleeAttack(attackHitbox, 30, facingRight ? Vector2.right : -Vector2.right));
        // cooldownTime is how long the boss holds after the hit before AttackEnd fires and
        // inAction is cleared.
        yield return new WaitForSeconds(cooldownTime);
        animator.SetTrigger("AttackEnd");
        inAction = false;
    }

    private IEnumerator ChangePhase()
    {
        changingPhase = true;
        Instantiate(stripEffect, transform.position, Quaternion.identity).transform.localScale = Vector3.one * 2f;
        clothed = false;
        animator.SetBool("Running", false);
        yield return new WaitForSeconds(2f);
        phase = 2;
        health = healthMax;
        defeatable = true;
        changingPhase = false;
    }

    public override void Activate()
    {
        StartCoroutine(ActivationAnimation());
    }

    private IEnumerator ActivationAnimation()
    {
        // active is set only after the 2-second gap between the two effects, so the boss stays
        // idle until the second effect appears.
        Instantiate(activationEffect1, transform.position, Quaternion.identity);
        yield return new WaitForSeconds(2f);
        Instantiate(activationEffect2, transform.position, Quaternion.identity);
        active = true;
        animator.SetTrigger("Activate");
    }

    public override void Defeated()
    {
        active = false;
        EnemyRoomSystem.currentlyPlayerIsInABossFight = false;
        StartCoroutine(DefeatAnimation());
    }

    private IEnumerator DefeatAnimation()
    {
        player.HideBossHealth();
        animator.SetBool("Running", false);
        yield return new WaitForSeconds(3f);
        player.StartEvent(EventName.AnimatedArmorWin);
    }

    /// <summary>
    /// Horizontal walking speed written into wishSpeed during Approach.
    /// </summary>
    float moveSpeed = 5f;
    int phase = 1;
    private enum SubState
    {
        Approach,
        Attack,
        RapidAttack
    }
}
