/*
 * Drives a melee enemy each frame on top of EnemyMovementBase. It swaps to an unclothed state at
 * half health and sets the running animation from horizontal velocity. While no action is running,
 * it turns around on a timer when idle, or when fighting steers toward the player and swings at
 * close range. The Attack coroutine holds inAction through wind-up, strike and a one-second
 * cooldown, which pauses every steering decision.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GoblinFemaleMovement : EnemyMovementBase
{
    private enum SubState
    {
        Approach, Attack
    }

    [SerializeField] private BoxCollider2D attackHitbox;
    [SerializeField] private AudioClip attackSound;

    /// <summary>
    /// Two-step fighting cycle: Approach moves until within one unit, then Attack launches one
    /// swing and returns straight to Approach.
    /// </summary>
    private SubState subState = SubState.Approach;

    private float moveSpeed = 5;

    /// <summary>
    /// Seconds left before an idle turn-around; refilled to 5 after each flip.
    /// </summary>
    private float moveClock = 5;


    private void Start()
    {
        // Assigned before base.Start() runs, so any base setup that reads these gets these values;
        // Random.Range with ints excludes the upper bound, giving 15 to 19.
        healthMax = 80;
        money = Random.Range(15, 20);
        base.Start();

        moveAcceleration = 50;
        preventFallFromLedge = true;
        visibilityRange = 5;
    }

    private void Update()
    {
        base.Update();
        // With healthMax 80 the effect fires once health reaches 40; clearing clothed keeps it
        // from repeating.
        if (health <= healthMax / 2 && clothed)
        {
            Instantiate(stripEffect, transform.position, Quaternion.identity);
            clothed = false;
        }

        SeePlayer();
        if (Mathf.Abs(moveVelocity.x) > 0.1f)
        {
            animator.SetBool("Running", true);
        }
        else
        {
            animator.SetBool("Running", false);
        }

        if (!inAction)
        {
            if (state == State.Idle)
            {
                // Counts down only while idle and not in an action, so a pause in fighting keeps
                // the remaining time.
                moveClock -= Time.deltaTime;
                if (moveClock <= 0)
                {
                    facingRight = !facingRight;
                    moveClock = 5;
                }
            }
            else if (state == State.Fighting)
            {
                switch (subState)
                {
                    case SubState.Approach:
                        // Player more than half a unit above: only when within 1.5 units
                        // horizontally does she move, and the chosen direction is away from the
                        // player's x.
                        if (player.transform.position.y > transform.position.y + 0.5f)
                        {
                            if (Mathf.Abs(player.transform.position.x - transform.position.x) < 1.5f)
                            {
                                if (player.transform.position.x - transform.position.x < 0)
                                {
                                    facingRight = true;
                                    wishSpeed = new Vector2(moveSpeed, 0);
                                }
                                else
                                {
                                    facingRight = false;
                                    wishSpeed = new Vector2(-moveSpeed, 0);
                                }
                            }
                        }
                        else
                        {
                            // Otherwise she closes in horizontally until within half a unit,
                            // giving a small dead zone that stops direction flipping when aligned.
                            if (Mathf.Abs(player.transform.position.x - transform.position.x) > 0.5f)
                            {
                                if (player.transform.position.x - transform.position.x > 0)
                                {
                                    facingRight = true;
                                    wishSpeed = new Vector2(moveSpeed, 0);
                                }
                                else
                                {
                                    facingRight = false;
                                    wishSpeed = new Vector2(-moveSpeed, 0);
                                }
                            }
                        }

                        // Full 2D distance, so a player directly overhead at 0.8 units also
                        // triggers the attack.
                        if ((player.transform.position - transform.position).magnitude < 1f)
                        {
                            subState = SubState.Attack;
                        }
                        break;
                    case SubState.Attack:
                        // StartCoroutine runs Attack up to its first yield at once, so inAction is
                        // already true and the next frame skips this switch.
                        StartCoroutine(Attack());
                        subState = SubState.Approach;
                        break;
                }
            }
        }
    }

    private void LateUpdate()
    {
        base.LateUpdate();
    }

    private IEnumerator Attack()
    {
        inAction = true;
        animator.SetTrigger("Attack");

        // Damage and sound wait for the animation's trigger so they line up with the swing.
        yield return StartCoroutine(WaitForTrigger());
        SetSfxPlayer(attackSound, attackHitbox.transform.position);
        // The hitbox's position is read when the swing lands; direction follows facingRight at
        // that moment.
        yield return StartCoroutine(MeleeAttack(attackHitbox, 20, facingRight ? Vector2.right : -Vector2.right, false));

        // Cooldown before steering resumes.
        yield return new WaitForSeconds(1);
        inAction = false;
    }
}
