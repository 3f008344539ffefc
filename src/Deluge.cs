/*
 * Runs a two-phase boss fight as a state machine driven from Update. While the boss is active and
 * idle, it warps to a random spot, starts the coroutine for the current SubState, and immediately
 * rolls the next one. Each attack coroutine sets inAction before its first yield and clears it
 * after attackCooldown, so only one attack runs at a time. Attacks spawn needles, bullets and
 * laser sweeps around the arena box between areaTopLeft and areaBottomRight. They hit the player
 * through ProjectileMovement objects or direct CircleCasts. Running out of health in phase 1 runs
 * ChangePhase, which refills health, lengthens the cooldown and sets defeatable.
 */
using System.Collections;
using UnityEngine;

public class Deluge : EnemyMovementBase
{
    [SerializeField] private GameObject needle;
    [SerializeField] private GameObject needleWarning;
    [SerializeField] private GameObject bullet;
    [SerializeField] private GameObject bulletRed;
    [SerializeField] private GameObject circle;
    [SerializeField] private GameObject laserSwipe;
    [SerializeField] private GameObject warpEffect;

    [SerializeField] AudioClip attackReadySound;
    [SerializeField] AudioClip swingSound;
    [SerializeField] AudioClip needleSound;
    [SerializeField] AudioClip needleEmergeSound;
    [SerializeField] AudioClip warningSound;
    [SerializeField] AudioClip laserSound;
    [SerializeField] AudioClip warpSound;
    [SerializeField] AudioClip shootSound;
    [SerializeField] AudioClip shootSound2;
    [SerializeField] AudioClip shootSoundBig;
    [SerializeField] AudioClip shootSoundBig2;

    /// <summary>
    /// NeedleAttack picks index 0, 1 or 2 at random, so this array needs at least three sprites.
    /// </summary>
    [SerializeField] private Sprite[] needleSprites;
    [SerializeField] private Transform handPositionRight;
    [SerializeField] private Transform handPositionLeft;
    /// <summary>
    /// Arena corners. x runs from areaTopLeft to areaBottomRight and y from areaBottomRight up to
    /// areaTopLeft. Needles spawn 4.5 below the bottom edge, and random attack points fall inside
    /// the box.
    /// </summary>
    [SerializeField] private Transform areaTopLeft;
    [SerializeField] private Transform areaBottomRight;

    private enum SubState
    {
        Needles1,
        Needles2,
        CircularBullet,
        LaserSwipe,
        RedBulletsSide,
        RedBulletsTriple,
        HomingBulletTriple,
        HomingBullets,
        ThickLaser,
        ShockWaves
    }

    /// <summary>
    /// The attack to start at the next idle frame. Update starts it and ChangeAttack then replaces
    /// it, so the first attack of the fight is Needles1.
    /// </summary>
    private SubState subState = SubState.Needles1;
    /// <summary>
    /// True during the four seconds of ChangePhase. It blocks new attacks and keeps ChangePhase
    /// from starting again.
    /// </summary>
    private bool changingPhase = false;
    int phase = 1;

    /// <summary>
    /// Pause after an attack's last action before inAction clears. ChangePhase raises it from 0.5
    /// to 1.0 seconds for phase 2.
    /// </summary>
    float attackCooldown = 0.5f;

    void Start()
    {
        // 1200 points per phase, since ChangePhase refills health to this maximum.
        healthMax = 1200;
        base.Start();

        player = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerMovement>();
        // The boss starts inactive and undefeatable. Activate turns the fight on, and only
        // ChangePhase sets defeatable.
        defeatable = false;
        active = false;
        moveSimulated = false;

        // The corners are detached so they stay fixed in world space when Warp moves the boss; as
        // children they would move with it.
        areaTopLeft.transform.parent = null;
        areaBottomRight.transform.parent = null;

        // Kept hidden until ActivationAnimation shows the model.
        model.gameObject.SetActive(false);
    }

    void Update()
    {
        base.Update();
        if (active)
        {
            // Empty health in phase 1 starts the phase change instead of ending the fight.
            // changingPhase stops this from starting ChangePhase again on every frame of its wait.
            if (health <= 0 && phase == 1 && !changingPhase)
            {
                StartCoroutine(ChangePhase());
            }
            player.SetBossName("THE DELUGE");
            player.SetBossHealth(health, healthMax);
            // Boss name, health bar and camera are pushed on every active frame, including during
            // the phase change.
            player.TakeOverCamera(new Vector3(0.0f, -1.0f, 0.0f), true);

            if (!changingPhase)
            {
                // StartCoroutine runs a coroutine up to its first yield at once, so the attack has
                // set inAction before this Update returns, and only one attack starts per cycle.
                if (!inAction)
                {
                    // The boss warps before every attack, so each attack starts from a new random
                    // position.
                    Warp();
                    // Only the six phase-1 attacks have cases here. Any other SubState starts
                    // nothing and leaves inAction false.
                    switch (subState)
                    {
                        case SubState.Needles1:
                            StartCoroutine(Needles1());
                            break;
                        case SubState.Needles2:
                            StartCoroutine(Needles2());
                            break;
                        case SubState.CircularBullet:
                            StartCoroutine(CircularBullets());
                            break;
                        case SubState.LaserSwipe:
                            StartCoroutine(LaserSwipe());
                            break;
                        case SubState.RedBulletsSide:
                            StartCoroutine(RedBulletsSide());
                            break;
                        case SubState.RedBulletsTriple:
                            StartCoroutine(RedBulletsTriple());
                            break;
                    }

                    // The next attack is rolled right after this one starts, so it is already
                    // decided while this one runs.
                    ChangeAttack();
                }
            }
        }
    }

    private void ChangeAttack()
    {
        // Example: random = 0.45 is past 0.4 and under 0.6, giving LaserSwipe. Needles1 and
        // Needles2 get 10% each and the other four attacks 20% each. Exactly 1.0, which the float
        // Random.Range can return, matches no band and keeps the current subState.
        float random = Random.Range(0.0f, 1.0f);

        // Nothing is rolled in phase 2, so the attack last chosen in phase 1 repeats for the rest
        // of the fight.
        if (phase == 1)
        {
            if (random < 0.1f)
            {
                subState = SubState.Needles1;
            }
            else if (random < 0.2f)
            {
                subState = SubState.Needles2;
            }
            else if (random < 0.4f)
            {
                subState = SubState.CircularBullet;
            }
            else if (random < 0.6f)
            {
                subState = SubState.LaserSwipe;
            }
            else if (random < 0.8f)
            {
                subState = SubState.RedBulletsSide;
            }
            else if (random < 1.0f)
            {
                subState = SubState.RedBulletsTriple;
            }
        }
    }

    private IEnumerator Needles1()
    {
        // Two volleys 0.3 s apart. First come five needles at random x across the arena, then five
        // at the player's x as it is at each spawn. Each needle runs about 2.5 s on its own, so
        // they overlap.
        inAction = true;
        yield return new WaitForSeconds(0.5f);

        for (int i = 0; i < 5; i++)
        {
            StartCoroutine(NeedleAttack(new Vector3(Random.Range(areaTopLeft.position.x, areaBottomRight.position.x), areaBottomRight.position.y - 4.5f), true));
            yield return new WaitForSeconds(0.3f);
        }

        for (int i = 0; i < 5; i++)
        {
            StartCoroutine(NeedleAttack(new Vector3(player.transform.position.x, areaBottomRight.position.y - 4.5f), true));
            yield return new WaitForSeconds(0.3f);
        }

        yield return new WaitForSeconds(attackCooldown);
        inAction = false;
    }

    private IEnumerator Needles2()
    {
        inAction = true;

        yield return new WaitForSeconds(0.5f);

        // Needles in a row are 3 units apart, and the second row starts half an interval in.
        // Example: edges -6 and 6 give -6, -3, 0, 3 then -4.5, -1.5, 1.5, 4.5, together one needle
        // every 1.5 units.
        float interval = 3;
        SpawnNeedleRow(areaTopLeft.position.x);

        yield return new WaitForSeconds(0.75f);

        SpawnNeedleRow(areaTopLeft.position.x + interval * 0.5f);

        yield return new WaitForSeconds(0.75f);

        yield return new WaitForSeconds(attackCooldown);
        inAction = false;

        // Places needles rightward from pos while pos is below the right edge. It reads the
        // captured interval, and only the first needle of a row plays sound.
        void SpawnNeedleRow(float pos)
        {
            int count = 0;
            while (pos < areaBottomRight.position.x)
            {
                StartCoroutine(NeedleAttack(new Vector3(pos, areaBottomRight.position.y - 4.5f), count == 0));
                pos += interval;
                count++;
            }
        }
    }

    /// <summary>
    /// The needle rises one unit as a telegraph, checks for a hit once, thrusts five units up, then
    /// sinks nine units and is destroyed, about 2.5 s in all.
    /// </summary>
    private IEnumerator NeedleAttack(Vector3 position, bool withSound)
    {
        GameObject needleObj = Instantiate(needle, position, Quaternion.identity);
        Instantiate(needleWarning, position, Quaternion.identity);

        // The int overload of Random.Range excludes the upper bound, giving index 0, 1 or 2.
        needleObj.GetComponent<SpriteRenderer>().sprite = needleSprites[Random.Range(0, 3)];

        if (Random.Range(0.0f, 1.0f) < 0.5f)
        {
            needleObj.transform.localScale = new Vector3(-needleObj.transform.localScale.x, needleObj.transform.localScale.y, needleObj.transform.localScale.z);
        }

        Vector3 destination = needleObj.transform.position + (Vector3.up * 1.0f);

        if (withSound)
        {
            SetSfxPlayer(needleEmergeSound, needleObj.transform.position, true);
        }

        float clock = 0.0f;
        while (clock < 1.0f)
        {
            // Lerp by Time.deltaTime * 7 each frame eases toward the target. After one second
            // roughly e^-7 of the distance remains, so the needle ends about one unit up.
            needleObj.transform.position = Vector3.Lerp(needleObj.transform.position, destination, Time.deltaTime * 7);
            clock += Time.deltaTime;
            yield return null;
        }

        if (withSound)
        {
            SetSfxPlayer(needleSound, needleObj.transform.position, true);
        }

        destination = needleObj.transform.position + (Vector3.up * 5.0f);
        // The cast starts at the spawn point and runs 100 units up with the same mask as the laser
        // sweeps. A player anywhere in the needle's column is hit once, at this moment only, for
        // 30.
        if (Physics2D.CircleCast(position, 0.5f, Vector2.up, 100, 128))
        {
            player.GetHit(30, true, Vector2.zero, null, true);
        }

        clock = 0.0f;
        while (clock < 0.75f)
        {
            needleObj.transform.position = Vector3.Lerp(needleObj.transform.position, destination, Time.deltaTime * 50);
            clock += Time.deltaTime;
            yield return null;
        }

        // Sinks nine units from wherever the thrust ended, about three below the spawn point,
        // before the object is destroyed.
        destination = needleObj.transform.position - (Vector3.up * 9.0f);

        clock = 0.0f;
        while (clock < 0.75f)
        {
            needleObj.transform.position = Vector3.Lerp(needleObj.transform.position, destination, Time.deltaTime * 20);
            clock += Time.deltaTime;
            yield return null;
        }

        Destroy(needleObj);
    }

    private IEnumerator CircularBullets()
    {
        inAction = true;
        animator.SetTrigger("RightAttack");

        // The ring only starts once the WaitForTrigger coroutine started after the RightAttack
        // trigger has finished.
        yield return StartCoroutine(WaitForTrigger());
        StartCoroutine(CircleEffect(handPositionRight.position, 0.6f));

        yield return new WaitForSeconds(0.5f);

        // Angles 0 to 330 in 30-degree steps give 12 bullets at speed 10, rotated from straight
        // up. They spawn 0.05 s apart, so the ring fans out over 0.6 s.
        float angle = 0.0f;
        while (angle < 360.0f)
        {
            ProjectileMovement projectileMovement = Instantiate(bullet, handPositionRight.position, Quaternion.identity).GetComponent<ProjectileMovement>();
            projectileMovement.SetVelocity(Quaternion.Euler(0.0f, 0.0f, angle) * (Vector3.up * 10));
            projectileMovement.SetDamage(10);
            angle += 30.0f;

            SetSfxPlayer(shootSound, projectileMovement.transform.position, true);

            yield return new WaitForSeconds(0.05f);
        }

        yield return new WaitForSeconds(attackCooldown);
        inAction = false;
    }

    /// <summary>
    /// Grows the circle, holds it for length seconds, shrinks it and destroys it. The Lerp factor
    /// is small: at 60 fps the scale reaches only about 0.014 of its 0.15 target in the 0.5 s
    /// growth loop, and the shrink loop removes roughly a tenth of that.
    /// </summary>
    private IEnumerator CircleEffect(Vector3 position, float length)
    {
        GameObject obj = Instantiate(circle, position, Quaternion.identity);
        float size = 0.0f;

        float clock = 0.0f;
        while (clock < 0.5f)
        {
            clock += Time.deltaTime;
            size = Mathf.Lerp(size, 0.15f, Time.deltaTime * 0.2f);
            obj.transform.localScale = Vector3.one * size;
            yield return null;
        }

        yield return new WaitForSeconds(length);

        clock = 0.0f;
        while (clock < 0.5f)
        {
            clock += Time.deltaTime;
            size = Mathf.Lerp(size, 0.0f, Time.deltaTime * 0.2f);
            obj.transform.localScale = Vector3.one * size;
            yield return null;
        }

        Destroy(obj);
    }

    private IEnumerator LaserSwipe()
    {
        inAction = true;

        // Three sweeps at heights -2.2, -1.2 and -0.2, started 1.5 s apart. Each lasts about 2.85
        // s, so they overlap, and the last is still running when inAction clears.
        StartCoroutine(LaserSwipe(-1));
        yield return new WaitForSeconds(1.5f);

        StartCoroutine(LaserSwipe(0));
        yield return new WaitForSeconds(1.5f);

        StartCoroutine(LaserSwipe(1));
        yield return new WaitForSeconds(attackCooldown);

        inAction = false;
    }

    IEnumerator LaserSwipe(float offset)
    {
        GameObject obj;
        // Each sweep picks its side at random. It either starts at x = -5.11 firing right, or
        // starts at 5.11 mirrored and firing left.
        if (Random.Range(0.0f, 1.0f) < 0.5f)
        {
            obj = Instantiate(laserSwipe, new Vector3(-5.11f, -1.2f + offset), Quaternion.identity);
            SetSfxPlayer(warningSound, obj.transform.position, true);
            yield return new WaitForSeconds(1.266f);
            SetSfxPlayer(laserSound, obj.transform.position, true);
            // 1.266 seconds after the warning the sweep hits a player in its path (a 0.5 radius
            // cast across the arena at its height, layer 7), pushed in the sweep's direction.
            if (Physics2D.CircleCast(obj.transform.position, 0.5f, Vector2.right, 100, 128))
            {
                player.GetHit(30, true, Vector2.right, null, true);
            }
            // The object stays for the rest of the sweep, but damage comes only from the single
            // cast above.
            yield return new WaitForSeconds(1.583f);
            Destroy(obj);
        } else
        {
            obj = Instantiate(laserSwipe, new Vector3(5.11f, -1.2f + offset), Quaternion.identity);
            obj.transform.localScale = new Vector3(-obj.transform.localScale.x, obj.transform.localScale.y, obj.transform.localScale.z);
            SetSfxPlayer(warningSound, obj.transform.position, true);
            yield return new WaitForSeconds(1.266f);
            SetSfxPlayer(laserSound, obj.transform.position, true);
            // Mirror of the left-side cast, pushing the player left.
            if (Physics2D.CircleCast(obj.transform.position, 0.5f, Vector2.left, 100, 128))
            {
                player.GetHit(30, true, Vector2.left, null, true);
            }
            yield return new WaitForSeconds(1.583f);
            Destroy(obj);
        }
    }

    private IEnumerator RedBulletsSide()
    {
        inAction = true;

        // blank counts rows from the bottom, and blankSpot is 1 to 3, so one of rows two to four
        // is left as the gap. Example: bottom y -4 gives rows -4, -2, 0, 2, 4, 6, 8, and blankSpot
        // 2 skips y 0.
        int blank = 0;
        int blankSpot = Random.Range(1, 4);
        float y = areaBottomRight.position.y;
        SetSfxPlayer(shootSoundBig, new Vector3(areaTopLeft.position.x, y), true);
        // All bullets spawn in the same frame from the left edge, moving right at 10. The 10.0
        // ceiling is a fixed world height, not the arena top.
        while (y < 10.0f)
        {
            if (blank != blankSpot)
            {
                ProjectileMovement obj = Instantiate(bulletRed, new Vector3(areaTopLeft.position.x, y), Quaternion.identity).GetComponent<ProjectileMovement>();
                obj.SetVelocity(Vector3.right * 10);
                obj.SetDamage(30);

            }
            y += 2.0f;
            blank++;
        }

        yield return new WaitForSeconds(attackCooldown);
        inAction = false;
    }

    private IEnumerator RedBulletsTriple()
    {
        inAction = true;
        animator.SetTrigger("BothAttack");

        // Five bursts, each at a random point in the arena. Each is a warning, then after 0.5 s
        // three bullets at 0, 120 and 240 degrees, then another 0.5 s, about 5 s before the
        // cooldown.
        for (int i = 0; i < 5; i++)
        {
            Vector3 spawnPos = new Vector3(Random.Range(areaTopLeft.position.x, areaBottomRight.position.x), Random.Range(areaBottomRight.position.y, areaTopLeft.position.y));
            SpawnRedWarningEffect(spawnPos);

            yield return new WaitForSeconds(0.5f);

            SetSfxPlayer(shootSound2, spawnPos, true);

            for (int j = 0; j < 3; j++)
            {
                ProjectileMovement obj = Instantiate(bulletRed, spawnPos, Quaternion.identity).GetComponent<ProjectileMovement>();
                obj.SetVelocity(Quaternion.Euler(0.0f, 0.0f, j * 120) * (Vector3.up * 10));
                obj.SetDamage(30);
            }
            yield return new WaitForSeconds(0.5f);
        }

        yield return new WaitForSeconds(attackCooldown);
        inAction = false;
    }

    /// <summary>
    /// Same bursts as RedBulletsTriple, but it plays shootSoundBig2 once per bullet, three times a
    /// burst, instead of one shootSound2.
    /// </summary>
    private IEnumerator HomingTriple()
    {
        inAction = true;
        animator.SetTrigger("BothAttack");

        for (int i = 0; i < 5; i++)
        {
            Vector3 spawnPos = new Vector3(Random.Range(areaTopLeft.position.x, areaBottomRight.position.x), Random.Range(areaBottomRight.position.y, areaTopLeft.position.y));
            SpawnRedWarningEffect(spawnPos);
            
            yield return new WaitForSeconds(0.5f);

            for (int j = 0; j < 3; j++)
            {
                ProjectileMovement obj = Instantiate(bulletRed, spawnPos, Quaternion.identity).GetComponent<ProjectileMovement>();
                obj.SetVelocity(Quaternion.Euler(0.0f, 0.0f, j * 120) * (Vector3.up * 10));
                obj.SetDamage(30);
                SetSfxPlayer(shootSoundBig2, obj.transform.position, true);
            }
            yield return new WaitForSeconds(0.5f);
        }

        yield return new WaitForSeconds(attackCooldown);
        inAction = false;
    }

    private void Warp()
    {
        Instantiate(warpEffect, transform.position, Quaternion.identity);
        // The new position is random within x -5 to 5 and y -1 to 1, independent of the arena
        // corners. Warp effects mark both the old and new spot.
        transform.position = new Vector3(Random.Range(-5.0f, 5.0f), Random.Range(-1.0f, 1.0f));
        Instantiate(warpEffect, transform.position, Quaternion.identity);

        SetSfxPlayer(warpSound, transform.position, true);
    }

    /// <summary>
    /// Strips the boss and waits four seconds, during which Update starts no new attack but a
    /// running one carries on. It then refills health, raises attackCooldown to 1.0 and sets
    /// defeatable.
    /// </summary>
    private IEnumerator ChangePhase()
    {
        changingPhase = true;
        Instantiate(stripEffect, transform.position, Quaternion.identity).transform.localScale = Vector3.one * 2.0f;
        clothed = false;
        yield return new WaitForSeconds(4.0f);
        phase = 2;
        health = healthMax;
        attackCooldown = 1.0f;
        defeatable = true;
        changingPhase = false;
    }

    void LateUpdate()
    {
        base.LateUpdate();
    }

    public override void GetHitAdditional()
    {
        animator.SetTrigger("Hurt");
    }

    public override void Activate()
    {
        StartCoroutine(ActivationAnimation());
        player.SetFixedCameraDistance(12);
        // Repeats the unparenting from Start so the corners stay put while the boss warps.
        areaBottomRight.transform.SetParent(null);
        areaTopLeft.transform.SetParent(null);
    }

    private IEnumerator ActivationAnimation()
    {
        // active is set at once, so Update can start the first attack on the next frame while the
        // activation animation plays.
        active = true;
        animator.SetTrigger("Activate");
        model.gameObject.SetActive(true);
        StartCoroutine(HideModelForAFrame(model.gameObject));
        yield return new WaitForSeconds(2.0f);
    }

    public override void Defeated()
    {
        // Clearing active stops Update from starting attacks and updating the boss bar and camera.
        // The method then clears the boss-fight flag and starts the Ending event.
        active = false;
        animator.SetBool("Knocked", true);
        player.HideBossHealth();
        player.UnsetFixedCameraDistance();
        EnemyRoomSystem.currentlyPlayerIsInABossFight = false;
        player.StartEvent(EventName.Ending);
    }
}
