/*
 * Melee enemy that patrols, closes in on the player and, once within 2, winds up and strikes with
 * a chain of one to three lunging hits. The AttackReady coroutine rolls the chain after the
 * wind-up and stores it in subState. Update then walks RapidAttack1 to RapidAttack2 to Attack to
 * Approach, starting one coroutine per step. Every coroutine sets inAction, so each step waits for
 * the previous strike and its recovery.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IlluvianFemale : EnemyMovementBase {

    [SerializeField] private BoxCollider2D attackHitbox;

    // sound effect
    [SerializeField] private AudioClip attackSound;

    enum SubState {
        Approach,
        Attack,
        RapidAttack1,
        RapidAttack2,
        AttackReady
    }

    private float moveClock = 5f;

    private SubState subState;
    
    private float moveSpeed = 5f;

    // Start is called before the first frame update
    void Start() {
        healthMax = 140;
        money = Random.Range(15, 20);
        base.Start();

        moveAcceleration = 50f;

        preventFallFromLedge = true;

        visibilityRange = 5f;
    }

    // Update is called once per frame
    void Update() {
        base.Update();

        // strip
        if(health <= healthMax / 2 && clothed) {
            Instantiate(stripEffect, transform.position, Quaternion.identity);
            clothed = false;
        }

        // check for notice
        SeePlayer();

        // This runs before the inAction check, so the running flag follows the lunges during
        // strikes too.
        if(Mathf.Abs(moveVelocity.x) > 0.1f) {
            animator.SetBool("Running", true);
        } else {
            animator.SetBool("Running", false);
        }

        // if stunned, do not do anything
        if(inAction) { return; }

        // if is patrolling
        if(state == State.Idle) {
            moveClock -= Time.deltaTime;
            if(moveClock <= 0) {
                facingRight = !facingRight;
                moveClock = 5f;
            }
            return;
        }

        // if fighting player
        if(state == State.Fighting) {
            switch (subState) {
                case SubState.Approach:
                    // if player is far above him
                    if(player.transform.position.y > transform.position.y + 0.5f) {
                        if (Mathf.Abs(player.transform.position.x - this.transform.position.x) < 1.5f) {
                            if(player.transform.position.x - this.transform.position.x < 0) {
                                // move to right
                                facingRight = true;
                                wishSpeed = new Vector2(moveSpeed, 0);
                            } else {
                                // move to left
                                facingRight = false;
                                wishSpeed = new Vector2(-moveSpeed, 0);
                            }
                        }
                    }
                    // if player is below him
                    else {
                        if(Mathf.Abs(player.transform.position.x - this.transform.position.x) > 0.5f) {
                            if(player.transform.position.x - this.transform.position.x > 0) {
                                // move to right
                                facingRight = true;
                                wishSpeed = new Vector2(moveSpeed, 0);
                            } else {
                                // move to left
                                facingRight = false;
                                wishSpeed = new Vector2(-moveSpeed, 0);
                            }
                        }
                    }

                    // The wind-up starts at full distance under 2, which a player overhead can
                    // meet while the branch above is moving it away.
                    if ((player.transform.position - transform.position).magnitude < 2) {
                        subState = SubState.AttackReady;
                    }

                    break;

                case SubState.Attack:
                    StartCoroutine(Attack());
                    subState = SubState.Approach;

                    break;

                case SubState.RapidAttack1:
                    StartCoroutine(RapidAttack());
                    subState = SubState.RapidAttack2;

                    break;

                case SubState.RapidAttack2:
                    StartCoroutine(RapidAttack());
                    subState = SubState.Attack;
                    break;

                // Unlike the other cases, subState is left as it is here. The coroutine has
                // already set inAction when StartCoroutine returns, so Update skips until the
                // coroutine writes the next step.
                case SubState.AttackReady:
                    StartCoroutine(AttackReady());
                    break;

            }
        }
        
    }

    void LateUpdate() {
        base.LateUpdate();
    }

    private IEnumerator AttackReady() {

        // attack
        inAction = true;
        animator.SetTrigger("AttackReady");
        yield return StartCoroutine(WaitForTrigger());

        // 35% RapidAttack2 (one rapid hit, then Attack), 35% RapidAttack1 (two rapid hits, then
        // Attack), 30% Attack alone; the final Attack always ends the chain by returning to
        // Approach.
        if(Random.Range(0f, 1f) < 0.7f) {
            if(Random.Range(0f, 1f) < 0.5f) {
                subState = SubState.RapidAttack2;
            } else {
                subState = SubState.RapidAttack1;
            }
        } else {
            subState = SubState.Attack;
        }

        inAction = false;
    }

    private IEnumerator Attack() {

        // attack
        inAction = true;
        // Each strike adds a speed of 15 toward the facing side before the animation trigger, the
        // same as in RapidAttack.
        if(facingRight) {
            moveVelocity.x += 15;
        } else {
            moveVelocity.x -= 15;
        }
        animator.SetTrigger("Attack");
        yield return StartCoroutine(WaitForTrigger());

        SetSfxPlayer(attackSound, attackHitbox.transform.position, true, false);
        yield return StartCoroutine(MeleeAttack(attackHitbox, 20, facingRight ? Vector2.right : -Vector2.right, false, true));

        // The 1 s recovery here, against 0.2 s after a rapid hit, makes the chain quick and its
        // last blow slow to recover from.
        yield return new WaitForSeconds(1f);
        inAction = false;
    }

    private IEnumerator RapidAttack() {

        // attack
        inAction = true;
        if(facingRight) {
            moveVelocity.x += 15;
        } else {
            moveVelocity.x -= 15;
        }
        animator.SetTrigger("RapidAttack");
        yield return StartCoroutine(WaitForTrigger());

        SetSfxPlayer(attackSound, attackHitbox.transform.position, true, false);
        // Same hitbox and 20 damage as Attack; only the animation and the shorter recovery differ.
        yield return StartCoroutine(MeleeAttack(attackHitbox, 20, facingRight ? Vector2.right : -Vector2.right, false, true));

        yield return new WaitForSeconds(0.2f);
        inAction = false;
    }
}
