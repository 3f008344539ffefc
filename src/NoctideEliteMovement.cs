/*
 * Runs a two-phase boss that stays hidden and inactive until Activate, then repeatedly warps
 * beside the player, performs one of five attacks and vanishes. Update starts the coroutine named
 * by subState whenever no action runs, stores it in action, and at once rolls the next attack with
 * ChangeAttacks. Each attack warps in, clamps with LimitPosition, shows the model, waits on
 * animation triggers, hides and rests. When health first reaches zero, ChangePhase stops the
 * attack, plays a knockdown, refills health and shortens the rest. Defeated releases the boss UI
 * and camera without destroying the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NoctideEliteMovement : EnemyMovementBase
{
    [SerializeField]
    private BoxCollider2D slashHitbox;
    [SerializeField]
    private BoxCollider2D spearHitbox;
    [SerializeField]
    private GameObject knife;
    [SerializeField]
    private GameObject disc;
    [SerializeField]
    private GameObject spear;
    [SerializeField]
    private Transform spawnPosition;
    [SerializeField]
    private GameObject warpEffect;
    [SerializeField]
    private LineRenderer lineRenderer;
    
    
    [SerializeField]
    private AudioClip swing;
    [SerializeField]
    private AudioClip swingBig;


    private SubState subState;
    private bool changingPhase;
    /// <summary>
    /// Written to model parameter 10 every LateUpdate; the throws set it to 2 for knives, 1 for the
    /// disc and 0 for the spear.
    /// </summary>
    private float throwingWeaponValue;
    /// <summary>
    /// Ground y taken from the spawn position in Start; melee attacks stand on it and throws appear
    /// 0.7 above it.
    /// </summary>
    private float groundHeight;
    private bool lineVisible;
    /// <summary>
    /// Seconds of rest after each attack: 1.35 in phase one, lowered to 0.75 by ChangePhase.
    /// </summary>
    private float attackCooldown = 1.35f;
    private Color lineColor;
    private int phase = 1;
    // The attack running and the WaitForTrigger it waits on, so that StopActions can stop them.
    private Coroutine action;
    private Coroutine actionTrigger;

    /// <summary>
    /// World x bounds read once in Start from the two limit transforms and applied by LimitPosition
    /// after every warp.
    /// </summary>
    private float positionLimitRight;
    private float positionLimitLeft;
    [SerializeField]
    private Transform positionLimitRightTransform;
    [SerializeField]
    private Transform positionLimitLeftTransform;

    enum SubState
    {
        DoubleSlash,
        Spear,
        ThrowKnife,
        ThrowDisc,
        ThrowSpear
    }

    // Start is called before the first frame update
    void Start()
    {
        healthMax = 350;
        base.Start();
        player = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerMovement>();

        // The boss starts inactive, undefeatable and with its model hidden; Activate shows it, and
        // only ChangePhase makes it defeatable.
        defeatable = false;
        active = false;
        animator.gameObject.SetActive(false);

        groundHeight = transform.position.y;

        positionLimitRight = positionLimitRightTransform.position.x;
        positionLimitLeft = positionLimitLeftTransform.position.x;
    }

    // Update is called once per frame
    void Update()
    {
        base.Update();

        if (active)
        {
            player.SetBossName("NOCTIDE ELITE");
            player.SetBossHealth(health, healthMax);

            // Phase one ends when health reaches zero. changingPhase keeps this from starting
            // ChangePhase twice, and ChangePhase clears active before its first yield, so this
            // block stops running until phase two.
            if (health <= 0 && phase == 1 && !changingPhase)
            {
                StartCoroutine(ChangePhase());
            }


            // Draws the spear aiming line from the player to spawnPosition every frame while
            // lineVisible is set, using the colour ThrowSpear chose.
            if (lineVisible)
            {
                lineRenderer.gameObject.SetActive(true);
                lineRenderer.SetPosition(0, player.transform.position);
                lineRenderer.SetPosition(1, spawnPosition.position);
                lineRenderer.startColor = lineColor;
                lineRenderer.endColor = lineColor;
            }

            else
            {
                lineRenderer.gameObject.SetActive(false);
            }

            // The body collider is enabled only while the model is shown, so it does not exist
            // while the boss is warped out between attacks.
            if (animator.gameObject.activeInHierarchy)
            {
                boxCollider2D.enabled = true;
            }
            else
                boxCollider2D.enabled = false;

            if (!changingPhase && !inAction)
            {
                // Each coroutine sets inAction on its first pass, so the switch fires once per
                // attack; ChangeAttacks then picks the attack for the next round.
                switch (subState)
                {
                    case SubState.DoubleSlash:
                        action = StartCoroutine(DoubleSlash());
                        ChangeAttacks();
                        break;
                    case SubState.Spear:
                        action = StartCoroutine(Spear());
                        ChangeAttacks();
                        break;
                    case SubState.ThrowKnife:
                        action = StartCoroutine(ThrowKnife());
                        ChangeAttacks();
                        break;
                    case SubState.ThrowDisc:
                        action = StartCoroutine(ThrowDisc());
                        ChangeAttacks();
                        break;
                    case SubState.ThrowSpear:
                        action = StartCoroutine(ThrowSpear());
                        ChangeAttacks();
                        break;
                }
            }

        }
    }

    private void LateUpdate()
    {
        model.Parameters[10].Value = throwingWeaponValue;
        base.LateUpdate();
    }

    private void ChangeAttacks()
    {
        // f in [0, 1) is split into five bands of 0.2, giving each attack an equal chance, repeats
        // included; f = 0.55 falls in the third band and picks ThrowKnife.
        var f = Random.Range(0f, 1f);
        if (f < 0.2f)
            subState = SubState.DoubleSlash;
        else if (f < 0.4f)
            subState = SubState.Spear;
        else if (f < 0.6f)
            subState = SubState.ThrowKnife;
        else if (f < 0.8f)
            subState = SubState.ThrowDisc;
        else
            subState = SubState.ThrowSpear;
    }

    IEnumerator DoubleSlash()
    {
        inAction = true;
        // Melee attacks use gravity 18; throws use 5 after a small hop, so the boss hangs in the
        // air while throwing.
        gravity = 18f;

        // Warps 2.5 units to a random side of the player at ground height, facing the player, then
        // clamps x to the arena limits.
        if (Random.Range(0f, 1f) < 0.5f)
        {
            facingRight = true;
            transform.position = new Vector3(player.transform.position.x - 2.5f, groundHeight, 0);
        }
        else
        {
            facingRight = false;
            transform.position = new Vector3(player.transform.position.x + 2.5f, groundHeight, 0);
        }
        LimitPosition();


        animator.gameObject.SetActive(true);
        StartCoroutine(HideModelForAFrame(animator.gameObject));
        Instantiate(warpEffect, transform.position, Quaternion.identity);
        animator.SetTrigger("DoubleSlash");
        // Assigning actionTrigger before yielding lets StopActions cancel the wait in progress as
        // well as the attack.
        yield return actionTrigger = StartCoroutine(WaitForTrigger());

        // First lunge: toward the right it is the larger of 24 and friction times the horizontal
        // gap to the player; toward the left it is a fixed 30.
        if (facingRight)
            moveVelocity += Vector2.right * Mathf.Max(24f, friction * Mathf.Abs(player.transform.position.x - transform.position.x));
        else
            moveVelocity -= Vector2.right * 30f;

        SetSfxPlayer(swing, slashHitbox.transform.position, true, false);
        // MeleeAttack is started but not awaited, so the next trigger wait runs alongside the hit
        // window.
        StartCoroutine(MeleeAttack(slashHitbox, 20, facingRight ? Vector2.right : -Vector2.right, true, true));


        yield return actionTrigger = StartCoroutine(WaitForTrigger());

        // Turns to face the player again before the second slash, which lunges a fixed 30 in that
        // direction.
        if (player.transform.position.x > transform.position.x)
            facingRight = true;
        else
            facingRight = false;

        if (facingRight)
            moveVelocity += Vector2.right * 30f;
        else
            moveVelocity -= Vector2.right * 30f;

        SetSfxPlayer(swing, slashHitbox.transform.position, true, false);
        StartCoroutine(MeleeAttack(slashHitbox, 20, facingRight ? Vector2.right : -Vector2.right, true, true));

        yield return actionTrigger = StartCoroutine(WaitForTrigger());

        animator.gameObject.SetActive(false);
        Instantiate(warpEffect, transform.position, Quaternion.identity);

        yield return new WaitForSeconds(attackCooldown);


        inAction = false;
    }

    IEnumerator Spear()
    {
        inAction = true;
        gravity = 18f;

        if (Random.Range(0f, 1f) < 0.5f)
        {
            facingRight = true;
            transform.position = new Vector3(player.transform.position.x - 3f, groundHeight, 0);
        }
        else
        {
            facingRight = false;
            transform.position = new Vector3(player.transform.position.x + 3f, groundHeight, 0);
        }
        LimitPosition();


        animator.gameObject.SetActive(true);
        StartCoroutine(HideModelForAFrame(animator.gameObject));
        Instantiate(warpEffect, transform.position, Quaternion.identity);
        animator.SetTrigger("Spear");

        // The red warning spawns one frame after the Spear trigger is set, on the spear hitbox.
        yield return null;
        SpawnRedWarningEffect(spearHitbox.transform);

        yield return actionTrigger = StartCoroutine(WaitForTrigger());

        //face right
        if (facingRight)
            moveVelocity.x += 50f;
        else
            moveVelocity.x -= 50f;

        SetSfxPlayer(swingBig, slashHitbox.transform.position, true, false);
        // Unlike the slashes, this MeleeAttack is awaited, so the final trigger wait starts only
        // after the spear hit window ends.
        yield return StartCoroutine(MeleeAttack(spearHitbox, 20, facingRight ? Vector2.right : -Vector2.right, true, false));


        yield return actionTrigger = StartCoroutine(WaitForTrigger());

        animator.gameObject.SetActive(false);
        Instantiate(warpEffect, transform.position, Quaternion.identity);

        yield return new WaitForSeconds(attackCooldown);


        inAction = false;
    }

    IEnumerator ThrowKnife()
    {
        inAction = true;
        throwingWeaponValue = 2f;

        // A hop of 5 with gravity 5 keeps the boss airborne; after the throw its vertical speed is
        // set to 3.
        moveVelocity.y = 5f;
        gravity = 5f;

        if (Random.Range(0f, 1f) < 0.5f)
        {
            facingRight = true;
            // Appears 2 to 6 units to a random side of the player and 0.7 above ground, then is
            // clamped to the arena.
            transform.position = new Vector3(player.transform.position.x - Random.Range(2f, 6f), groundHeight + 0.7f, 0);
        }
        else
        {
            facingRight = false;
            transform.position = new Vector3(player.transform.position.x + Random.Range(2f, 6f), groundHeight + 0.7f, 0);
        }
        LimitPosition();


        Instantiate(warpEffect, transform.position, Quaternion.identity);
        animator.gameObject.SetActive(true);
        StartCoroutine(HideModelForAFrame(animator.gameObject));
        animator.SetTrigger("Throw");

        yield return actionTrigger = StartCoroutine(WaitForTrigger());

        SetSfxPlayer(swing, slashHitbox.transform.position, true, false);
        for (var i = 0; i < 3; i++)
        {
            GameObject obj = Instantiate(knife, spawnPosition.position, Quaternion.identity);
            ProjectileMovement projectileMovement = obj.GetComponent<ProjectileMovement>();

            // All three knives aim at the player's position at release, at -15, 0 and 15 degrees
            // off that line, moving at 20 and dealing 20 damage each.
            projectileMovement.SetVelocity(Quaternion.AngleAxis(15 * (i - 1), Vector3.forward) * ((player.transform.position - spawnPosition.position).normalized * 20f));
            projectileMovement.SetDamage(20);
        }

        moveVelocity.y = 3f;

        yield return actionTrigger = StartCoroutine(WaitForTrigger());


        animator.gameObject.SetActive(false);
        Instantiate(warpEffect, transform.position, Quaternion.identity);

        yield return new WaitForSeconds(attackCooldown);

        inAction = false;
    }

    IEnumerator ThrowDisc()
    {
        inAction = true;
        throwingWeaponValue = 1f;

        moveVelocity.y = 5f;
        gravity = 5f;

        if (Random.Range(0f, 1f) < 0.5f)
        {
            facingRight = true;
            transform.position = new Vector3(player.transform.position.x - Random.Range(2f, 6f), groundHeight + 0.7f, 0);
        }
        else
        {
            facingRight = false;
            transform.position = new Vector3(player.transform.position.x + Random.Range(2f, 6f), groundHeight + 0.7f, 0);
        }
        LimitPosition();


        Instantiate(warpEffect, transform.position, Quaternion.identity);
        animator.gameObject.SetActive(true);
        StartCoroutine(HideModelForAFrame(animator.gameObject));
        animator.SetTrigger("Throw");

        yield return null;
        SpawnRedWarningEffect(spawnPosition);

        yield return actionTrigger = StartCoroutine(WaitForTrigger());

        SetSfxPlayer(swing, slashHitbox.transform.position, true, false);
        // MoveDisc runs on its own and is not kept in action, so the disc goes on flying after
        // ThrowDisc ends and StopActions does not halt it.
        StartCoroutine(MoveDisc());

        moveVelocity.y = 3f;

        yield return actionTrigger = StartCoroutine(WaitForTrigger());


        animator.gameObject.SetActive(false);
        Instantiate(warpEffect, transform.position, Quaternion.identity);

        yield return new WaitForSeconds(attackCooldown);


        inAction = false;
    }

    IEnumerator MoveDisc() {
        //v0 = sqrt(-2ax)
        float acceleration = -10;
        float distance = Vector3.Distance(player.transform.position, spawnPosition.position);
        // A start speed of sqrt(2·10·d) would bring the disc to rest exactly at the player under
        // deceleration 10; times 1.1 it overshoots, with a floor of 12. For d = 5: sqrt(100) = 10,
        // times 1.1 is 11, raised to 12; for d = 10: about 14.1, then 15.6.
        float discVelocity = Mathf.Sqrt(-2 * acceleration * distance);
        discVelocity *= 1.1f;
        discVelocity = Mathf.Max(discVelocity, 12);



        GameObject discObj = Instantiate(disc, spawnPosition.position, Quaternion.identity);
        // The direction is fixed at launch; once the speed drops below zero, the disc travels back
        // along the same line toward and past its start.
        Vector3 direction = (player.transform.position - spawnPosition.position).normalized;
        float clock = 0f;
        float hitReadyClock = 0f;

        while (clock < 10f) {
            clock += Time.deltaTime;
            discVelocity += acceleration * Time.deltaTime;
            discObj.transform.position += direction * discVelocity * Time.deltaTime;

            // The first frame the player is within radius 1 deals 30 damage and starts a 1 second
            // cooldown; that cooldown counts down only on frames where the player is inside the
            // circle.
            var hits = Physics2D.OverlapCircleAll(discObj.transform.position, 1f);
            for (var i = 0; i < hits.Length; i++) {
                if (hits[i].gameObject == player.gameObject) {
                    if (hitReadyClock <= 0)
                    {
                        player.GetHit(30, true, Vector2.zero, this, false);
                        hitReadyClock = 1f;
                    }

                    else {
                        hitReadyClock -= Time.deltaTime;
                    }
                }
            }


            yield return null;
        }
        

        Destroy(discObj);
    }

    IEnumerator ThrowSpear() {
        inAction = true;
        throwingWeaponValue = 0f;

        moveVelocity.y = 6f;
        gravity = 5f;

        if (Random.Range(0f, 1f) < 0.5f)
        {
            facingRight = true;
            transform.position = new Vector3(player.transform.position.x - Random.Range(2f, 6f), groundHeight + 0.7f, 0);
        }
        else
        {
            facingRight = false;
            transform.position = new Vector3(player.transform.position.x + Random.Range(2f, 6f), groundHeight + 0.7f, 0);
        }
        LimitPosition();


        Instantiate(warpEffect, transform.position, Quaternion.identity);
        // The aim line is shown before the throw: faint white and 0.04 wide while winding up, then
        // 0.08 wide and yellow after the first trigger.
        lineVisible = true;
        animator.gameObject.SetActive(true);
        StartCoroutine(HideModelForAFrame(animator.gameObject));
        animator.SetTrigger("ThrowSpear");

        lineColor = new Color(1f, 1f, 1f, 0.35f);
        lineRenderer.startWidth = 0.04f;

        yield return actionTrigger = StartCoroutine(WaitForTrigger());

        lineRenderer.startWidth = 0.08f;
        lineColor = new Color(1f, 1f, 0f, 0.7f);

        yield return actionTrigger = StartCoroutine(WaitForTrigger());

        SetSfxPlayer(swingBig, slashHitbox.transform.position, true, false);
        GameObject obj = Instantiate(spear, spawnPosition.position, Quaternion.identity);
        ProjectileMovement projectileMovement = obj.GetComponent<ProjectileMovement>();
        // The spear flies straight at the player's position at release, at speed 50 for 50 damage.
        projectileMovement.SetVelocity((player.transform.position - spawnPosition.position).normalized * 50f);
        projectileMovement.SetDamage(50);

        moveVelocity.y = 3f;
        lineVisible = false;

        yield return actionTrigger = StartCoroutine(WaitForTrigger());


        animator.gameObject.SetActive(false);
        Instantiate(warpEffect, transform.position, Quaternion.identity);
        lineVisible = false;

        yield return new WaitForSeconds(attackCooldown);

        inAction = false;
    }

    /// <summary>
    /// Clamps x into [positionLimitLeft, positionLimitRight] and keeps y and z; if the left limit
    /// were greater than the right, the left check runs last and wins.
    /// </summary>
    private void LimitPosition() {
        if (positionLimitRight < transform.position.x)
        {
            transform.position = new Vector3(positionLimitRight, transform.position.y, transform.position.z);
        }
        if (positionLimitLeft > transform.position.x)
        {
            transform.position = new Vector3(positionLimitLeft, transform.position.y, transform.position.z);
        }
    }


    public override void Activate()
    {
        // Fixes the camera distance at 12 and shows the model; setting active lets Update start
        // the fight on the next frame.
        player.SetFixedCameraDistance(12f);
        animator.gameObject.SetActive(true);
        active = true;
    }

    IEnumerator ChangePhase()
    {
        // Stops the running attack and its trigger wait first, so no attack step runs during the
        // knockdown.
        StopActions();
        active = false;
        changingPhase = true;


        gravity = 18f;

        if (Random.Range(0f, 1f) < 0.5f)
        {
            facingRight = true;
            transform.position = new Vector3(player.transform.position.x - 2.5f, groundHeight, 0);
        }
        else
        {
            facingRight = false;
            transform.position = new Vector3(player.transform.position.x + 2.5f, groundHeight, 0);
        }
        LimitPosition();


        // Plays the knocked pose for 4 seconds with a double-size strip effect; clearing clothed
        // marks the boss as stripped.
        Instantiate(stripEffect, transform.position, Quaternion.identity).transform.localScale = Vector3.one * 2f;
        clothed = false;
        animator.gameObject.SetActive(true);
        StartCoroutine(HideModelForAFrame(animator.gameObject));
        Instantiate(warpEffect, transform.position, Quaternion.identity);
        animator.SetBool("Knocked", true);

        yield return new WaitForSeconds(4f);

        animator.SetBool("Knocked", false);

        phase = 2;
        // Phase two refills health to healthMax, shortens the rest between attacks from 1.35 to
        // 0.75 seconds and makes the boss defeatable.
        health = healthMax;
        attackCooldown = 0.75f;

        defeatable = true;
        changingPhase = false;
        // inAction has to be cleared here because the stopped attack coroutine never reached its
        // own reset.
        inAction = false;

        active = true;
    }

    void StopActions() {
        // Only the latest attack and trigger wait are stored; coroutines started for MeleeAttack,
        // HideModelForAFrame and MoveDisc are not stopped here.
        if (action != null) StopCoroutine(action);
        if (actionTrigger != null) StopCoroutine(actionTrigger);
    }


    public override void Defeated()
    {
        // Stops attacks, shows the knocked pose, hides the boss bar, frees the camera and clears
        // the static boss-fight flag; the object itself is not destroyed.
        StopActions();
        active = false;
        animator.SetBool("Knocked", true);
        player.HideBossHealth();
        player.UnsetFixedCameraDistance();

        EnemyRoomSystem.currentlyPlayerIsInABossFight = false;
    }

}
