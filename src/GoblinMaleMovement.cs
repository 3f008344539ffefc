/*
 * Runs a ranged enemy on EnemyMovementBase that keeps the same health, strip and idle-turn logic
 * but fights by throwing stones. While fighting it closes horizontally until within 5 units, then
 * faces the player and starts a throw. Throws keep starting as long as the player stays within 5.1
 * units. Each throw holds inAction until its one-second cooldown ends. The stone's launch velocity
 * is solved so it lands on the player's launch-time position after one second.
 */
using System.Collections;
using UnityEngine;

public class GoblinMaleMovement : EnemyMovementBase
{
    [SerializeField] private GameObject stone;
    [SerializeField] private AudioClip attackSound;

    private enum SubState
    {
        Approach, Attack
    }
    private SubState subState = SubState.Approach;

    private float moveSpeed = 5;

    private float moveClock = 5;

    private void Start()
    {
        healthMax = 80;
        money = Random.Range(15, 20);
        base.Start();

        moveAcceleration = 50;
        preventFallFromLedge = true;
        // Sees farther than the melee goblin, matching its 5-unit throwing range.
        visibilityRange = 8;
    }

    private void Update()
    {
        base.Update();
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

                        // Enter Attack under 5 units but leave only beyond 5.1, so small jitter at
                        // the edge does not toggle the state each frame.
                        if ((player.transform.position - transform.position).magnitude < 5f)
                        {
                            subState = SubState.Attack;
                        }
                        break;
                    case SubState.Attack:
                        // Faces the player before each throw, since Approach may not have set
                        // facing when inside the half-unit dead zone.
                        if (player.transform.position.x - transform.position.x > 0)
                        {
                            facingRight = true;
                        }
                        else
                        {
                            facingRight = false;
                        }
                        // The coroutine sets inAction before its first yield, so only one throw
                        // starts until its cooldown ends; the 0.4 delay argument is not read.
                        StartCoroutine(Attack(15, 0.4f));
                        if ((player.transform.position - transform.position).magnitude > 5.1f)
                        {
                            subState = SubState.Approach;
                        }
                        break;
                }
            }
        }
    }

    private void LateUpdate()
    {
        base.LateUpdate();
    }

    protected IEnumerator Attack(int damage, float delay)
    {
        animator.SetTrigger("Attack");
        inAction = true;

        yield return StartCoroutine(WaitForTrigger());
        SetSfxPlayer(attackSound, transform.position);
        // Flight time fixed at one second, so u is simply the horizontal gap.
        float t = 1;
        float u = (player.transform.position.x - transform.position.x) / t;
        // From dy = v·t − ½·gravity·t², solving for v; for example dy 0 and gravity 10 give v 5,
        // rising and falling back to the same height after one second, assuming gravity here is a
        // downward magnitude matching what the projectile applies.
        float v = (player.transform.position.y - transform.position.y + 0.5f * gravity * t * t) / t;
        // Spawned at the goblin's own position, so the aim uses the same origin as the gap used
        // for u and v.
        ProjectileMovement projectile = Instantiate(stone, transform.position, Quaternion.identity).GetComponent<ProjectileMovement>();
        projectile.SetVelocity(new Vector2(u, v));
        projectile.SetDamage(damage);

        yield return new WaitForSeconds(1);
        inAction = false;
    }
}
