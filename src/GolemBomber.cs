/*
 * Flying golem that hovers above the player and drops bombs on a timer, with a sine sway added to
 * its steering. While active, Update steers toward a point 5 units above the player, runs the
 * attack clock and adds the sway. After Defeated clears active, the same Update runs its own fall
 * and spin and deletes the object once it is off screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GolemBomber : EnemyMovementBase {
    [SerializeField] private GameObject bomb;

    // sound effect
    [SerializeField] private AudioClip shootSound;
    [SerializeField] private Transform spawnPosition;

    private float moveSpeed = 10f;

    private float minRange = 3f;
    private float maxRange = 4f;
    private float attackInterval = 3f;
    /// <summary>
    /// Starts at 1 rather than attackInterval, so the first bomb comes about a second into the
    /// fight; after that every 3 seconds, counted only while no attack runs.
    /// </summary>
    private float attackClock = 1f;

    private float hitCooldown;

    private float swayClock1;
    private float swayClock2;

    private float swaySpeed1;
    private float swaySpeed2;

    private bool visible;

    // Start is called before the first frame update
    void Start() {
        healthMax = 70;
        money = Random.Range(20, 25);

        base.Start();

        gravitySimulated = false;

        swaySpeed1 = Random.Range(3f, 3.5f);
        swaySpeed2 = Random.Range(3f, 3.5f);

        flying = true;

        visibilityRange = 10f;
    }

    // Update is called once per frame
    void Update() {
        base.Update();

        SeePlayer();

        if(active) {
            if(state != State.Idle) {
                if(state == State.Fighting) {
                    if(player != null) {
                        Vector3 pos = player.transform.position + Vector3.up * 5;
                        // It steers only when farther than maxRange (4) from the hover point, so
                        // it can drift within that radius.
                        if(Vector2.Distance(pos, this.transform.position) > maxRange) {
                            // need to move
                            wishSpeed = (pos - transform.position).normalized * moveSpeed;
                        }

                        if(player.transform.position.x > transform.position.x) {
                            facingRight = true;
                        } else {
                            facingRight = false;
                        }
                    }

                    if(!inAction) {
                        if(attackClock <= 0) {
                            StartCoroutine(Attack());
                            attackClock = attackInterval;
                        } else {
                            attackClock -= Time.deltaTime;
                        }
                    }
                }
            }

            swayClock1 += Time.deltaTime * swaySpeed1;
            // Each clock wraps at 2π to stay small; at 3 to 3.5 rad/s one cycle takes about 1.8 to
            // 2.1 seconds.
            if(swayClock1 > 2 * Mathf.PI) {
                swayClock1 -= 2 * Mathf.PI;
            }

            swayClock2 += Time.deltaTime * swaySpeed2;
            if(swayClock2 > 2 * Mathf.PI) {
                swayClock2 -= 2 * Mathf.PI;
            }

            // Adds up to 5 on each axis; the two rates are drawn separately, so x and y drift out
            // of step.
            wishSpeed += new Vector2(Mathf.Sin(swayClock1), Mathf.Sin(swayClock2)) * 5;
        } else {
            // visible still holds last frame's value here; since it starts false, a bomber
            // defeated without ever being on screen is removed on its first falling frame.
            if(!visible) {
                Destroy(gameObject);
            }
            moveSimulated = false;
            moveVelocity.y -= gravity * Time.deltaTime;
            transform.position += (Vector3)moveVelocity * Time.deltaTime;
            animator.transform.eulerAngles += new Vector3(0, 0, Time.deltaTime * 500);
        }

        Vector2 viewPos = Camera.main.WorldToViewportPoint(this.transform.position);
        // The 0.2 viewport margin counts positions slightly past the screen edge as still visible.
        if(viewPos.x < -0.2f || viewPos.x > 1.2f || viewPos.y < -0.2f || viewPos.y > 1.2f) {
            visible = false;
        } else {
            visible = true;
        }

        if(hitCooldown > 0) {
            hitCooldown -= Time.deltaTime;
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

        SetSfxPlayer(shootSound, transform.position, true, false);
        // The bomb receives the bomber's current velocity, so it carries the bomber's motion at
        // release.
        Instantiate(bomb, spawnPosition.position, Quaternion.identity).GetComponent<BombMovement>().SetVelocity(moveVelocity);

        inAction = false;

    }

    public override void Defeated() {
        active = false;
        animator.SetBool("Knocked", true);
        if(facingRight) {
            moveVelocity.x -= Random.Range(4f, 6f);
        } else {
            moveVelocity.x += Random.Range(4f, 6f);
        }
        Instantiate(beatenEffect, transform.position, Quaternion.identity);
        GenerateMoney();
        // The 5 second timer removes the body even if it never leaves the screen.
        Destroy(gameObject, 5f);
    }
}
