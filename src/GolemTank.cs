/*
 * Ranged golem that patrols and closes in while the player is 10 or more away. Within range it
 * picks at random between a three-shot burst and a single heavy red shot. Each attack coroutine
 * holds inAction for its whole run, so Update only moves the sub-state on between attacks. Every
 * bullet is aimed at where the player stands at the moment it spawns.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GolemTank : EnemyMovementBase {
    [SerializeField] private Transform spawnPosition;
    [SerializeField] private GameObject bullet;
    [SerializeField] private GameObject redBullet;
    // sound effect
    [SerializeField] private AudioClip attackSound;
    [SerializeField] private AudioClip redAttackSound;
    [SerializeField] private AudioClip whiteWarningSound;

    [SerializeField] private GameObject whiteWarning;

    enum SubState {
        Approach,
        Attack
    }

    private float moveClock = 5f;

    private float bulletSpeed = 20f;

    private SubState subState;
    
    private float moveSpeed = 5f;

    // Start is called before the first frame update
    void Start() {
        healthMax = 150;
        money = Random.Range(30, 35);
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

        // This runs before the inAction check, so the running animation follows horizontal motion
        // during attacks too.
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

                    // Full 2D distance is used, so a player high above can keep it approaching
                    // even when horizontally close.
                    if ((player.transform.position - transform.position).magnitude < 10) {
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

                    if(Random.Range(0f,1f) < 0.5f) {
                        StartCoroutine(TripleAttack());
                    } else {
                        StartCoroutine(RedAttack());
                    }

                    // Past 5.1 it returns to Approach, but Approach switches back under 10. From
                    // 5.1 to 10 away it therefore spends one approach frame between attacks.
                    // Closer than 5.1 it stays in Attack and fires again as soon as the previous
                    // attack ends.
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

    /// <summary>
    /// Adds the hurt animation trigger to a hit.
    /// </summary>
    public override void GetHitAdditional() {
        animator.SetTrigger("Hurt");
    }

    protected IEnumerator TripleAttack() {

        // attack
        inAction = true;

        SetSfxPlayer(whiteWarningSound, spawnPosition.position, true, false);
        Instantiate(whiteWarning, spawnPosition.position, Quaternion.identity);
        animator.SetTrigger("AttackReady");
        yield return StartCoroutine(WaitForTrigger());

        // Each shot re-aims at the player's current position, so the three follow a moving player.
        // They are 0.3 s apart and followed by 1.25 s of recovery, about 2.15 s after the trigger
        // in all.
        for (int i=0; i<3; i++) {

            SetSfxPlayer(attackSound, transform.position, true, false);
            animator.SetTrigger("Attack");
            ProjectileMovement projectileMovement = Instantiate(bullet, spawnPosition.position, Quaternion.identity).GetComponent<ProjectileMovement>();
            projectileMovement.SetVelocity((player.transform.position - spawnPosition.position).normalized * bulletSpeed);
            projectileMovement.SetDamage(10);

            yield return new WaitForSeconds(0.3f);
        }

        yield return new WaitForSeconds(1.25f);
        inAction = false;
    }

    protected IEnumerator RedAttack() {

        // attack
        inAction = true;

        animator.SetTrigger("AttackReady");
        // The red warning comes from SpawnRedWarningEffect, while the burst spawns its own
        // whiteWarning object and sound.
        SpawnRedWarningEffect(spawnPosition);
        yield return StartCoroutine(WaitForTrigger());
        SetSfxPlayer(redAttackSound, transform.position, true, false);
        animator.SetTrigger("Attack");
        ProjectileMovement projectileMovement = Instantiate(redBullet, spawnPosition.position, Quaternion.identity).GetComponent<ProjectileMovement>();
        projectileMovement.SetVelocity((player.transform.position - spawnPosition.position).normalized * bulletSpeed);
        // One 30-damage shot instead of three of 10, followed by a longer 1.5 s recovery.
        projectileMovement.SetDamage(30);

        yield return new WaitForSeconds(1.5f);
        inAction = false;
    }
}
