/*
 * Drives a flying enemy that closes in on the player, sways on two sine clocks and, on a timer,
 * fires a single bullet or makes a spear thrust, each after a one-second charge. Start sets the
 * fields the base Start reads before calling it, then turns off gravity and marks itself as
 * flying. Update runs the base physics first and then writes wishSpeed for the next frame. When
 * defeated it stops base motion, tumbles under its own gravity and spin, and is destroyed once off
 * screen or after five seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FairyMovement : EnemyMovementBase
{
    /// <summary>
    /// Update starts an attack only for SingleBullet and Spear, and Start gives money only to those
    /// two; other values do neither.
    /// </summary>
    private enum AttackType
    {
        SingleBullet, Spear, ThreeBullet, RapidBullet, RemainBullet
    }

    [SerializeField] AttackType attackType;
    [SerializeField] GameObject bullet;
    [SerializeField] SpriteRenderer attackWarning;

    // Sounds
    [SerializeField] AudioClip chargeSound;
    [SerializeField] AudioClip shootSound;
    [SerializeField] AudioClip swingSound;

    private float hitRange = 0.5f;
    private float moveSpeed = 10f;
    private float minRange = 3f;
    private float maxRange = 4f;
    private float attackInterval = 3f;
    private float hitCooldown;
    /// <summary>
    /// The first attack comes one second after the fairy starts fighting.
    /// </summary>
    private float attackClock = 1f;

    /// <summary>
    /// Phases in radians, wrapped by subtracting 2π.
    /// </summary>
    private float swayClock1;
    private float swayClock2;

    private float swaySpeed1;
    private float swaySpeed2;

    /// <summary>
    /// Written at the end of Update, so the defeat branch reads the previous frame's result.
    /// </summary>
    private bool visible;

    private void Start()
    {
        // Set before base.Start, which copies healthMax into health. Random.Range over ints
        // excludes 10, so money is 5 to 9.
        healthMax = 50;
        switch (attackType)
        {
            case AttackType.SingleBullet:
            case AttackType.Spear:
                money = Random.Range(5, 10);
                break;
        }
        base.Start();

        gravitySimulated = false;
        swaySpeed1 = Random.Range(3f, 3.5f);
        swaySpeed2 = Random.Range(3f, 3.5f);

        flying = true;

        attackWarning.color = new Color(attackWarning.color.r,
            attackWarning.color.g, attackWarning.color.b, 0f);
        visibilityRange = 5f;
    }

    private void Update()
    {
        // base.Update consumes the wishSpeed written at the end of the previous frame.
        base.Update();
        SeePlayer();

        if (active)
        {
            switch (state)
            {
                case State.Fighting:

                    if (player != null)
                    {
                        // Closes in at speed 10 only when farther than 4 units; closer than that,
                        // only the sway moves it.
                        if (Vector2.Distance(player.transform.position, transform.position) > maxRange)
                            wishSpeed = (player.transform.position - transform.position).normalized * moveSpeed;

                        if (player.transform.position.x > transform.position.x) facingRight = true;
                        else facingRight = false;
                    }

                    if (!inAction)
                    {
                        // The timer ticks only outside an attack and resets to 3 when one starts,
                        // so attacks begin about 3 s after the previous one ends.
                        if (attackClock <= 0f)
                        {
                            switch (attackType)
                            {
                                case AttackType.SingleBullet:
                                    StartCoroutine(ShootSingleBullet());
                                    break;
                                case AttackType.Spear:
                                    StartCoroutine(SpearAttack());
                                    break;
                            }
                            attackClock = attackInterval;
                        }
                        else attackClock -= Time.deltaTime;
                    }

                    break;
                default:
                    break;
            }

            swayClock1 += Time.deltaTime * swaySpeed1;
            if (swayClock1 > Mathf.PI * 2f) swayClock1 -= Mathf.PI * 2f;
            swayClock2 += Time.deltaTime * swaySpeed2;
            if (swayClock2 > Mathf.PI * 2f) swayClock2 -= Mathf.PI * 2f;

            // Adds up to 5 units/s on each axis. The two random rates of 3 to 3.5 rad/s keep the
            // path from repeating closely.
            wishSpeed += new Vector2(Mathf.Sin(swayClock1), Mathf.Sin(swayClock2)) * 5f;
        }
        else
        {
            // Disabling base motion skips collision; the fall here is unclamped and the body spins
            // at 500 degrees per second.
            if (!visible)
            {
                Destroy(gameObject);
            }

            moveSimulated = false;
            moveVelocity.y -= gravity * Time.deltaTime;
            transform.position += (Vector3)moveVelocity * Time.deltaTime;
            animator.transform.eulerAngles += new Vector3(0f, 0f, Time.deltaTime * 500f);
        }

        // Check whether it is visible on the screen
        Vector2 v = Camera.main.WorldToViewportPoint(transform.position);
        // Counts as visible within a 0.2 margin around the viewport; for example, x = 1.1 is still
        // visible.
        if (v.x < -0.2f || v.x > 1.2f || v.y < -0.2f || v.y > 1.2f)
        {
            visible = false;
        }
        else visible = true;

        if (hitCooldown > 0f) hitCooldown -= Time.deltaTime;
    }

    private void LateUpdate()
    {
        base.LateUpdate();
    }

    private void HitPlayer()
    {
        // Hits Player-tagged colliders within 0.5 units on the facing side for 25 damage, then
        // waits 1 s. DetectPlayer makes sure player is set before it is used.
        if (hitCooldown <= 0f)
        {
            var hit = Physics2D.OverlapCircleAll(transform.position, hitRange);

            for (int i = 0; i < hit.Length; i++)
            {
                if (hit[i].transform.CompareTag("Player"))
                {
                    if (facingRight && transform.position.x < hit[i].transform.position.x ||
                        !facingRight && transform.position.x > hit[i].transform.position.x)
                    {
                        DetectPlayer(hit[i].transform.GetComponent<PlayerMovement>());
                        player.GetHit(25, false, Vector2.zero, null);
                        hitCooldown = 1f;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Over one second the warning's alpha rises from 0.3 and its scale shrinks from 2 toward 1.
    /// Zeroing wishSpeed each frame after Update holds the fairy still apart from leftover
    /// momentum. When the fairy is defeated, the warning is hidden and the charge ends.
    /// </summary>
    IEnumerator PrepareAttack()
    {
        GameObject sfxSpeaker = SetSfxPlayer(chargeSound, transform.position);

        float clock = 0f;
        while (clock < 1f)
        {
            if (!active)
            {
                attackWarning.color = new Color(attackWarning.color.r,
                    attackWarning.color.g, attackWarning.color.b, 0f);
                yield break;
            }

            clock += Time.deltaTime;
            attackWarning.color = new Color(attackWarning.color.r,
                attackWarning.color.g, attackWarning.color.b, 0.3f + clock);

            attackWarning.transform.localScale = Vector3.one * (2f - clock);

            wishSpeed = Vector2.zero;

            yield return null;
        }

        attackWarning.color = new Color(attackWarning.color.r,
            attackWarning.color.g, attackWarning.color.b, 0f);

        Destroy(sfxSpeaker);
    }

    /// <summary>
    /// Aims at the player's position after the charge: a bullet at 10 units/s for 20 damage, with a
    /// 7 units/s recoil away from the player.
    /// </summary>
    IEnumerator ShootSingleBullet()
    {
        inAction = true;
        yield return StartCoroutine(PrepareAttack());

        if (!active)
        {
            yield break;
        }

        SetSfxPlayer(shootSound, transform.position);

        var bulletScript = Instantiate(bullet, transform.position, Quaternion.identity).GetComponent<ProjectileMovement>();
        bulletScript.SetVelocity((player.transform.position - transform.position).normalized * 10f);
        bulletScript.SetDamage(20);

        moveVelocity -= (Vector2)(player.transform.position - transform.position).normalized * 7f;
        inAction = false;
    }

    /// <summary>
    /// The direction is fixed when the thrust starts; for 0.7 s the fairy wants speed 50 along it,
    /// and HitPlayer's cooldown limits it to one hit per second.
    /// </summary>
    IEnumerator SpearAttack()
    {
        inAction = true;
        yield return StartCoroutine(PrepareAttack());

        // After being defeated during the charge, no thrust follows.
        if (!active) yield break;

        SetSfxPlayer(swingSound, transform.position);

        animator.SetTrigger("Spear");
        Vector2 direction = (player.transform.position - transform.position).normalized;

        float clock = 0f;
        while (clock < 0.7f)
        {
            if (!active) yield break;
            clock += Time.deltaTime;

            wishSpeed = direction * 50f;
            HitPlayer();

            yield return null;
        }

        inAction = false;
    }

    public override void GetHitAdditional()
    {
        animator.SetTrigger("Hurt");
    }

    /// <summary>
    /// Replaces the base defeat with no knocked object and an immediate removal. It pushes the
    /// fairy 4 to 6 units/s away from its facing and destroys it after 5 s, or sooner once Update
    /// finds it off screen.
    /// </summary>
    public override void Defeated()
    {
        active = false;
        animator.SetBool("Knocked", true);

        if (facingRight)
        {
            moveVelocity.x -= Random.Range(4f, 6f);
        }
        else
        {
            moveVelocity.x += Random.Range(4f, 6f);
        }

        Instantiate(beatenEffect, transform.position, Quaternion.identity);
        GenerateMoney();

        Destroy(gameObject, 5f);
    }
}
