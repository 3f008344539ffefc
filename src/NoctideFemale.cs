/*
 * Drives a melee enemy that turns around every 5 seconds while idle and, once fighting, closes in
 * on the player and strikes with a standing attack or a sliding one. Update chooses an action only
 * while inAction is false. Approach moves the enemy and, within 1.5 units of the player, picks
 * Attack or SlideAttack at even odds. Either of those starts its coroutine on the next frame and
 * returns to Approach. SlideAttack can chain straight into Attack while the player is still close.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NoctideFemale : EnemyMovementBase
{
    [SerializeField]
    private BoxCollider2D attackHitbox;
    [SerializeField]
    private BoxCollider2D slideAttackHitbox;
    [SerializeField]
    private AudioClip attackSound;

    private SubState subState;

    void Start()
    {
        healthMax = 150;
        money = Random.Range(20, 25);
        base.Start();

        moveAcceleration = 50f;

        preventFallFromLedge = true;
        visibilityRange = 6f;
    }


    enum SubState
    {
        Approach,
        Attack,
        SlideAttack
    }

    float moveSpeed = 2.5f;
    float moveClock = 5f;

    void Update()
    {
        base.Update();

        // Strips once, when health first drops to half of healthMax (75 of 150).
        if (health <= healthMax / 2 && clothed)
        {
            Instantiate(stripEffect, transform.position, Quaternion.identity);
            clothed = false;
        }

        SeePlayer();
        // The running animation follows actual horizontal speed, not the chosen action.
        if (Mathf.Abs(moveVelocity.x) > 0.1f)
            animator.SetBool("Running", true);
        else
            animator.SetBool("Running", false);


        if (!inAction)
        {
            //IDLE
            if (state == State.Idle)
            {
                moveClock -= Time.deltaTime;
                if (moveClock <= 0)
                {
                    facingRight = !facingRight;
                    moveClock = 5f;
                }

            }
            //FIGHTING    subState    Approach, Attack, Slide Attack 존재
            //KEY: Scripts/Battle/enemy.cs   SeePlayer 함수 
            else if (state == State.Fighting)
            {
                switch (subState)
                {
                    case SubState.Approach:
                        //플레이어가 자신의 위치보다 0.5 넘게 위에 존재하는경우
                        if (player.transform.position.y > transform.position.y + 0.5f)
                        {
                            if (Mathf.Abs(player.transform.position.x - transform.position.x) < 1.5f)
                            {
                                if (player.transform.position.x - transform.position.x > 0) //플레이어가 오른쪽에
                                {
                                    facingRight = true;
                                    wishSpeed = new Vector2(-moveSpeed, 0);
                                }
                                else               //플레이어가 왼쪽에
                                {
                                    facingRight = false;
                                    wishSpeed = new Vector2(moveSpeed, 0);
                                }
                            }
                        }
                        else
                        {
                            //0.5 넘게 떨어져있으면
                            if (Mathf.Abs(player.transform.position.x - transform.position.x) > 0.5f)
                            {
                                if (player.transform.position.x - transform.position.x > 0) //플레이어가 오른쪽에
                                {
                                    facingRight = true;
                                    wishSpeed = new Vector2(moveSpeed, 0);
                                }
                                else               //플레이어가 왼쪽에
                                {
                                    facingRight = false;
                                    wishSpeed = new Vector2(-moveSpeed, 0);
                                }
                            }
                        }

                        // Uses full 2D distance, so a player directly overhead within 1.5 also
                        // triggers an attack.
                        if ((player.transform.position - transform.position).magnitude < 1.5f)
                        {
                            if (Random.Range(0f, 1f) < 0.5f)
                            {
                                subState = SubState.SlideAttack;
                            }

                            else
                            {
                                subState = SubState.Attack;
                            }
                        }

                        break;

                    case SubState.Attack:
                        StartCoroutine(Attack());
                        subState = SubState.Approach;


                        break;

                    case SubState.SlideAttack:
                        StartCoroutine(SlideAttack());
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

    //? Coroutine 부분
    IEnumerator Attack()
    {
        inAction = true;

        animator.SetTrigger("Attack");

        yield return StartCoroutine(WaitForTrigger());

        SetSfxPlayer(attackSound, attackHitbox.transform.position, true, false);
        // The hit window is awaited, then 0.75 seconds of rest pass before inAction clears.
        yield return StartCoroutine(MeleeAttack(attackHitbox, 20, facingRight ? Vector2.right : -Vector2.right, false, true));

        yield return new WaitForSeconds(0.75f);

        inAction = false;
    }

    IEnumerator SlideAttack()
    {
        inAction = true;

        animator.SetTrigger("SlideAttack");

        yield return StartCoroutine(WaitForTrigger());

        SetSfxPlayer(attackSound, attackHitbox.transform.position, true, false);
        // Adds a 50 unit horizontal burst in the facing direction for the slide, then strikes with
        // the slide hitbox.
        if (facingRight)
            moveVelocity.x += 50f;
        else
            moveVelocity.x -= 50f;
        yield return StartCoroutine(MeleeAttack(slideAttackHitbox, 20, facingRight ? Vector2.right : -Vector2.right, false, true));


        if (player.transform.position.x - transform.position.x > 0)
        {
            facingRight = true;
        }
        else
        {
            facingRight = false;
        }

        // If the player is still within 2 units horizontally, clears inAction and starts Attack
        // right away; Attack sets inAction again on its first line, so Update never sees a gap.
        // Otherwise the enemy rests 0.75 seconds.
        if (Mathf.Abs(player.transform.position.x - transform.position.x) < 2f)
        {
            inAction = false;
            StartCoroutine(Attack());
        }
        else
        {
            yield return new WaitForSeconds(0.75f);
            inAction = false;
        }
    }
}
