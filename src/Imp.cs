/*
 * Drives a ranged enemy that turns back and forth while idle and, once fighting, alternates
 * between teleporting near the player and firing a three-shot spread. Update chooses an action
 * only while inAction is false. Each coroutine sets inAction on its first pass and clears it after
 * its closing wait, so one action runs at a time. Teleport is always followed by Attack, while
 * Attack repeats or hands over to Teleport at even odds. Defeated plays warp effects, drops money
 * and destroys the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Imp : EnemyMovementBase
{
    [SerializeField]
    private GameObject bullet;
    [SerializeField]
    private Transform spawnPosition;
    [SerializeField]
    private AudioClip attackSound;
    [SerializeField]
    private AudioClip warpSound;
    [SerializeField]
    private GameObject warpEffect;


    enum SubState
    {
        Teleport,
        Attack
    }


    
    


    


    
    SubState subState;
    
    


    
  
    void Start()
    {
        healthMax = 150;
        money = Random.Range(20, 25);
        base.Start();

        moveAcceleration = 50f;

        preventFallFromLedge = true;
        visibilityRange = 8f;
    }


    /// <summary>
    /// Seconds left before the idle enemy turns around; reset to 5 on each turn.
    /// </summary>
    float moveClock = 5f;

    // Update is called once per frame
    void Update()
    {
        base.Update();

        // Strips once, on the first frame health falls to half of healthMax (75 of 150); clearing
        // clothed keeps it from repeating.
        if (health <= healthMax / 2 && clothed)
        {
            Instantiate(stripEffect, transform.position, Quaternion.identity);
            clothed = false;
        }


        SeePlayer();


        if (state == State.Fighting)
        {
            //facingRight
            if (player.transform.position.x - transform.position.x > 0)
            {
                facingRight = true;
            }
            else
            {
                facingRight = false;
            }
        }

        //inAction이 기본적으로 false, Attack실행할때 true가 되었다가 함수 끝나면 다시 false
        if (!inAction)
        {
            //대기모드
            if (state == State.Idle)
            {
                moveClock -= Time.deltaTime;
                if (moveClock <= 0)
                {
                    facingRight = !facingRight;
                    moveClock = 5f;
                }

            }


            //전투모드    subState    Teleport, Attack 존재. 랜덤하게 함수 실행
            else if (state == State.Fighting)
            {
                if (player.transform.position.x - transform.position.x > 0)
                {
                    facingRight = true;
                }
                else
                {
                    facingRight = false;
                }


                switch (subState)
                {
                    case SubState.Teleport:
                        // StartCoroutine runs the coroutine up to its first yield at once, so
                        // inAction is already true when Update runs next frame and no second
                        // action starts.
                        StartCoroutine(Teleport());
                        subState = SubState.Attack;
                        break;
                    case SubState.Attack:
                        StartCoroutine(Attack());
                        // After each attack there is a 50% chance of attacking again and 50% of
                        // teleporting first; a teleport is never chained to another teleport.
                        if (Random.Range(0f, 1f) < 0.5f)
                            subState = SubState.Attack;
                        else
                            subState = SubState.Teleport;

                        break;
                }
            }
        }
    }

    private void LateUpdate()
    {
        base.LateUpdate();
    }
    
    
    
    protected IEnumerator Attack()
    {
        animator.SetTrigger("Attack");
        inAction = true;

        yield return StartCoroutine(WaitForTrigger());

        SetSfxPlayer(attackSound, transform.position, true, false);


        // i runs -1, 0, 1: each bullet's velocity is transform.up times 20 rotated by -25, 0 and
        // 25 degrees about the z axis, and the activation times are 0.75, 1 and 1.25 seconds.
        for (var i = -1; i <= 1; i++)
        {
            //? Instantiate(Object 오브젝트, Vector3 위치, Quaternion 회전값)
            GameObject obj = Instantiate(bullet, spawnPosition.position, Quaternion.identity);
            ProjectileMovement projectileMovement = obj.GetComponent<ProjectileMovement>();


            Vector3 vec = transform.up * 20f;
            projectileMovement.SetVelocity(Quaternion.AngleAxis(25 * i, Vector3.forward) * vec);
            projectileMovement.SetSpeed(30f);
            projectileMovement.SetActivationTime(1f + 0.25f * i);

            projectileMovement.SetDamage(10);


        }

        yield return new WaitForSeconds(1f);

        inAction = false;
    }

    protected IEnumerator Teleport()
    {
        inAction = true;

        // Pauses 1 to 2 seconds, then tries up to 10 random spots within 3 units left or right and
        // 2 up or down of the player.
        yield return new WaitForSeconds(Random.Range(1f, 2f));
        for (var i = 0; i < 10; i++)
        {
            Vector2 pos = player.transform.position + new Vector3(Random.Range(-3f, 3f), Random.Range(-2f, 2f));

            float dist = Vector3.Distance(player.transform.position, pos);
            bool result1 = Physics2D.Linecast(transform.position, pos, 8);
            bool result2 = Physics2D.OverlapBox(pos, new Vector2(colliderWidth, colliderHeight), 0f, 8);
            var aboveGround = Physics2D.Raycast(pos, Vector2.down, 3f, 8);
            bool noBossRoom = !Physics2D.Raycast(pos, Vector2.down, 10f, 256);

            // A spot is taken only if it is over 0.5 from the player, the line from the current
            // position to it hits nothing in mask 8, a collider-sized box there overlaps nothing
            // in mask 8, mask 8 has ground within 3 units below it, and nothing in mask 256 lies
            // within 10 below. If all 10 tries fail, the enemy stays put but still waits out the
            // second below.
            if (dist > 0.5f && !result1 && !result2 && aboveGround && noBossRoom)
            {
                SetSfxPlayer(warpSound, transform.position, true, false);
                Instantiate(warpEffect, transform.position, Quaternion.identity);

                transform.position = pos;

                Instantiate(warpEffect, transform.position, Quaternion.identity);

                break;
            }
        }

        yield return new WaitForSeconds(1f);


        inAction = false;
    }

    /// <summary>
    /// Clears active, plays the warp sound and effects, drops money and destroys the GameObject, so
    /// the enemy leaves the scene at once.
    /// </summary>
    public override void Defeated()
    {
        active = false;

        SetSfxPlayer(warpSound, transform.position, true, false);
        Instantiate(warpEffect, transform.position, Quaternion.identity);

        Instantiate(beatenEffect, transform.position, Quaternion.identity);
        GenerateMoney();
        Destroy(gameObject);
    }
}
