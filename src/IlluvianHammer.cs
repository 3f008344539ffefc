/*
 * Slow melee enemy whose swing also sends a shockwave along the ground in its facing direction. It
 * approaches like the other melee walkers and swings when within 2. After each swing it rolls
 * attackFromFar, so about one swing in three starts at any distance. The Attack coroutine holds
 * inAction for its run, so Update does nothing until the 1.2 s recovery ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IlluvianHammer : EnemyMovementBase {

    [SerializeField] private BoxCollider2D attackHitbox;

    // sound effect
    [SerializeField] private AudioClip attackSound;
    [SerializeField] private GameObject shockwave;
    [SerializeField] private Transform spawnPosition;

    enum SubState {
        Approach,
        Attack
    }

    private float moveClock = 5f;

    private SubState subState;
    
    private float moveSpeed = 2.5f;

    /// <summary>
    /// Starts at 0, so the first swing always waits until the player is within 2. Afterwards it
    /// comes from Random.Range(0,3), which yields 0, 1 or 2, so a value of 1 has a one-in-three
    /// chance.
    /// </summary>
    private int attackFromFar;

    // Start is called before the first frame update
    void Start() {
        healthMax = 250;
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
                        // With the player more than 0.5 above and within 1.5 horizontally, it
                        // backs away from them; further out it leaves wishSpeed unchanged.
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

                    // An attackFromFar of 1 skips the range test, so the swing starts where it
                    // stands, with the facing left over from Approach.
                    if ((player.transform.position - transform.position).magnitude < 2 || attackFromFar == 1) {
                        subState = SubState.Attack;
                    }

                    break;

                case SubState.Attack:
                    StartCoroutine(Attack());
                    // Returning to Approach now means the next range check runs only after this
                    // swing's coroutine finishes.
                    subState = SubState.Approach;

                    break;
            }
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

        SetSfxPlayer(attackSound, attackHitbox.transform.position, true, false);
        // The shockwave is spawned and set up before the melee hit begins, so one swing deals
        // both: 25 damage from the wave and 30 from the hitbox.
        ShockwaveMovemnet shockwaveMovemnet = Instantiate(shockwave, spawnPosition.position, Quaternion.identity).GetComponent<ShockwaveMovemnet>();
        shockwaveMovemnet.SetToRight(facingRight);
        shockwaveMovemnet.SetDamage(25);
        shockwaveMovemnet.SetHeight(1.2f);

        yield return StartCoroutine(MeleeAttack(attackHitbox, 30, facingRight ? Vector2.right : -Vector2.right, false, true));

        yield return new WaitForSeconds(1.2f);
        // The roll comes after the recovery, just before inAction clears, so it decides the very
        // next swing.
        attackFromFar = Random.Range(0,3);
        inAction = false;
    }
}
