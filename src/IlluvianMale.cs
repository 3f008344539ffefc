/*
 * Ranged enemy that approaches to within 5 of the player and lobs dynamite on a ballistic arc,
 * turning to face the player before each throw. It stays in the Attack sub-state while the player
 * is within 5.1 and throws again each time the previous throw's coroutine clears inAction. Throw
 * speed is solved so the arc would end at the player's position after one second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IlluvianMale : EnemyMovementBase {
    [SerializeField] private GameObject dynamite;
    // sound effect
    [SerializeField] private AudioClip attackSound;

    enum SubState {
        Approach,
        Attack
    }

    private float moveClock = 5f;

    private SubState subState;
    
    private float moveSpeed = 5f;

    // Start is called before the first frame update
    void Start() {
        healthMax = 100;
        money = Random.Range(15, 20);
        base.Start();

        moveAcceleration = 50f;

        preventFallFromLedge = true;

        visibilityRange = 8f;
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
                    if (Mathf.Abs(player.transform.position.x - this.transform.position.x) > 0.5f) {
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

                    // Entering Attack under 5 but leaving only above 5.1 leaves a small gap, so a
                    // player near the edge does not flip it between sub-states every frame.
                    if ((player.transform.position - transform.position).magnitude < 5) {
                        subState = SubState.Attack;
                    }

                    break;

                case SubState.Attack:
                    if(player.transform.position.x - this.transform.position.x > 0) {
                        // move to right
                        facingRight = true;
                    } else {
                        // move to left
                        facingRight = false;
                    }

                    StartCoroutine(Attack());

                    if ((player.transform.position - transform.position).magnitude > 5 + 0.1f) {
                        subState = SubState.Approach;
                    }

                    break;
            }
        }
        
    }

    void LateUpdate() {
        base.LateUpdate();
    }

    protected IEnumerator Attack() {

        // attack
        inAction = true;
        animator.SetTrigger("Attack");
        yield return StartCoroutine(WaitForTrigger());

        SetSfxPlayer(attackSound, transform.position, true, false);

        float flightTime = 1f;
        // Horizontal speed is the gap divided by the 1 s flight time, so the x distance is covered
        // in exactly that time.
        float xVel = (player.transform.position.x - transform.position.x)/flightTime;
        // Solves dy = v·t − ½·g·t² for v, so a projectile falling under the same gravity reaches
        // the player's height at t. For example, with gravity 20 and the player 4 to the right at
        // equal height, the velocity is (4, 10).
        float yVel = (player.transform.position.y - transform.position.y + 0.5f * gravity * flightTime * flightTime)/flightTime;
        // It aims at where the player stands at release, so a player who moves can leave the
        // landing point.
        ProjectileMovement projectileMovement = Instantiate(dynamite, transform.position, Quaternion.identity).GetComponent<ProjectileMovement>();
        projectileMovement.SetVelocity(new Vector2(xVel, yVel));
        projectileMovement.SetDamage(30);

        yield return new WaitForSeconds(1f);
        inAction = false;
    }
}
