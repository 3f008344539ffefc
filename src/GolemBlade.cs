/*
 * Melee golem that turns around every five seconds while idle and, once fighting, walks toward the
 * player and hops into a strike when close. Update picks the movement and the sub-state. The
 * Attack coroutine holds inAction true for its whole run, so Update skips its logic until the
 * swing and its 0.75 s recovery are over.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GolemBlade : EnemyMovementBase {
    [SerializeField] private BoxCollider2D attackHitbox;

    // sound effect
    [SerializeField] private AudioClip attackSound;

    enum SubState {
        Approach,
        Attack
    }

    private float moveClock;

    private SubState subState;
    
    private float moveSpeed = 15f;

    /// <summary>
    /// Kept between frames and copied into wishSpeed on every fighting frame, so the last chosen
    /// direction stays in force even when the player is within 0.5 horizontally.
    /// </summary>
    private Vector2 heldWishSpeed = Vector2.zero;

    // Start is called before the first frame update
    void Start() {
        healthMax = 70;
        money = Random.Range(25, 30);

        base.Start();

        moveAcceleration = 3f;
        friction = 0.02f;

        visibilityRange = 8f;
    }

    // Update is called once per frame
    void Update() {
        base.Update();

        // strip
        if(health <= healthMax /2 && clothed) {
            Instantiate(stripEffect, transform.position, Quaternion.identity);
            clothed = false;
        }

        // check for notice
        SeePlayer();

        // if stunned, do not do anything
        if(inAction) { return; }

        // if is patrolling
        if(state == State.Idle) {
            // moveClock starts at 0, so the first idle frame flips facing at once and every 5
            // seconds after that.
            moveClock -= Time.deltaTime;
            if(moveClock <= 0) {
                facingRight = !facingRight;
                moveClock = 5f;
            }
            return;
        }

        // if fighting player
        if(state == State.Fighting) {
            switch(subState) {
                case SubState.Approach:
                    if(Mathf.Abs(player.transform.position.x - this.transform.position.x) > 0.5f) {
                        if(player.transform.position.x - this.transform.position.x > 0f) {
                            // move to right
                            facingRight = true;
                            heldWishSpeed = new Vector2(moveSpeed, 0);
                        } else {
                            // move to left
                            facingRight = false;
                            heldWishSpeed = new Vector2(-moveSpeed, 0);
                        }
                    }

                    // This test uses full distance, not the horizontal gap, so a player standing
                    // well above or below keeps it in Approach.
                    if((player.transform.position - transform.position).magnitude < 0.5f) {
                        subState = SubState.Attack;
                    }

                    break;

                case SubState.Attack:
                    StartCoroutine(Attack());
                    // Going back to Approach at once is harmless: StartCoroutine has already set
                    // inAction, so Update returns early until the attack ends.
                    subState = SubState.Approach;

                    break;
            }

            wishSpeed = heldWishSpeed;
        }
        
    }

    void LateUpdate() {
        base.LateUpdate();
    }

    private IEnumerator Attack() {

        // attack
        inAction = true;
        animator.SetTrigger("Attack");
        yield return StartCoroutine(WaitForTrigger());
        // The hop is added only after the animation trigger, just before the 25-damage hit in the
        // facing direction.
        moveVelocity.y += 10f;

        SetSfxPlayer(attackSound, attackHitbox.transform.position, true, false);
        yield return StartCoroutine(MeleeAttack(attackHitbox, 25, facingRight ? Vector2.right : -Vector2.right, false, true));

        yield return new WaitForSeconds(0.75f);
        inAction = false;
    }



}
