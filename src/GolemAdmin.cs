/*
 * Runs a two-phase boss fight. Update moves the arena cannons, keeps the boss health bar current
 * and, whenever no attack is running, starts the coroutine for the current sub-state and then
 * draws the next one with ChangeAttacks. Each attack coroutine holds the shared inAction flag for
 * its whole run, so Update starts a new attack only after the previous one clears it. In phase 1
 * the boss heals back to full on every hit, and only destroying coolants, counted down through
 * DestroyCoolant, leads into ChangePhase. That coroutine strips the model, enlarges the hitbox and
 * after four seconds enters phase 2, with shorter cooldowns, more summons and a boss that can be
 * defeated.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Live2D.Cubism.Core;
using UnityEngine;

public class GolemAdmin : EnemyMovementBase
{
    [SerializeField]
    private GameObject bullet;

    [SerializeField]
    private GameObject redBullet;

    [SerializeField]
    private GameObject bomb;

    [SerializeField]
    private GameObject hammer, shockwave;

    [SerializeField]
    private GameObject needles;

    [SerializeField]
    private BoxCollider2D needlesHitbox;

    [SerializeField]
    private Transform spawnPosition1, spawnPosition2;

    [SerializeField]
    private GameObject warpEffect, golemBomber, laser, laserPre, needleRedWarning;

    [SerializeField]
    private AudioClip shootSound, redShootSound, whiteWarningSound, hammerHitSound, needlesSound, laserSound, swingSound, hammerReadySound;

    [SerializeField]
    private GameObject whiteWarning;

    [SerializeField]
    private GameObject cannon1, cannon2;

    [SerializeField]
    private Animator cannon1Animator, cannon2Animator;

    /// <summary>
    /// Each entry must carry a GolemAdminCoolant component, because Activate calls Activate on
    /// every one of them.
    /// </summary>
    [SerializeField]
    private GameObject[] coolants;

    /// <summary>
    /// Corners of the arena. Nearly every spawn position, attack range and cannon travel limit is
    /// measured from these two points.
    /// </summary>
    [SerializeField]
    private Transform areaTopLeft, areaBottomRight;

    [SerializeField]
    private AudioClip metalHitSound;

    [SerializeField]
    private GameObject summonWarning;

    /// <summary>
    /// Meshes on these objects are dropped from meshes in Start, so they get no entry in
    /// originalMaterials either.
    /// </summary>
    [SerializeField]
    private GameObject[] whiteEffectExcludedObjects;

    private int phase = 1;

    /// <summary>
    /// Defaults to Bullets, the first enum member, so the opening attack is always a bullet volley.
    /// </summary>
    private SubState subState;

    /// <summary>
    /// attackCooldown drops to 1.75 in phase 2, and several attacks wait for a value derived from
    /// it. For example, Hammer waits attackCooldown - 0.5, which is 1.5 s in phase 1 and 1.25 s in
    /// phase 2.
    /// </summary>
    private float attackCooldown = 2f, bulletSpeed = 40f;

    /// <summary>
    /// Holds the live bombers from Summon. Update prunes destroyed ones, and while the list is not
    /// empty ChangeAttacks replaces Summon with Bullets.
    /// </summary>
    private List<GameObject> bombers = new List<GameObject>();

    /// <summary>
    /// True from the start of ChangePhase until its four-second wait ends. It blocks attack
    /// dispatch, stops Bullets between volleys and keeps Update from starting ChangePhase twice.
    /// </summary>
    private bool changingPhase;

    private int coolantsLeft = 3;

    private enum SubState
    {
        Bullets,
        Hammer,
        Summon,
        Bombs,
        Needles,
        Laser
    }

    private void Start()
    {
        healthMax = 500;
        base.Start();
        player = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerMovement>();
        defeatable = false;
        active = false;
        animator.gameObject.SetActive(false);
        moveSimulated = false;
        // Filtering must happen before originalMaterials is built so that both arrays stay
        // index-aligned, with originalMaterials[i] belonging to meshes[i].
        meshes = meshes.Where(mesh => !whiteEffectExcludedObjects.Contains(mesh.gameObject)).ToArray();
        originalMaterials = new Material[meshes.Length];
        for (int i = 0; i < meshes.Length; i++)
        {
            originalMaterials[i] = meshes[i].material;
        }
        // The cannons start at opposite ends, three units below the arena top: cannon1 at the
        // right edge and cannon2 at the left. Update then slides them to follow the camera.
        cannon1.transform.position = new Vector3(areaBottomRight.position.x, areaTopLeft.position.y - 3, 0);
        cannon2.transform.position = new Vector3(areaTopLeft.position.x, areaTopLeft.position.y - 3, 0);
        needles.transform.position = new Vector3(needles.transform.position.x, areaBottomRight.position.y, 0);
        // The hammer waits two units above the arena top until Hammer brings it down.
        hammer.transform.position = new Vector3(Random.Range(areaTopLeft.position.x, areaBottomRight.position.x), areaTopLeft.position.y + 2, 0);
    }

    private void Update()
    {
        base.Update();
        // Stepping i back after RemoveAt keeps the element that shifted into slot i from being
        // skipped. Destroyed Unity objects compare equal to null, which is how dead bombers are
        // found.
        for (int i = 0; i < bombers.Count; i++)
        {
            if (bombers[i] == null)
            {
                bombers.RemoveAt(i);
                i--;
            }
        }
        if (active)
        {
            player.SetBossName("GOLEM ADMINISTRATOR");
            player.SetBossHealth(health, healthMax);
            // ChangePhase sets active to false and changingPhase to true before its first yield,
            // so at most one phase change starts here.
            if (phase == 1 && !changingPhase && coolantsLeft == 0)
            {
                StartCoroutine(ChangePhase());
            }
            // This makes the boss invulnerable in phase 1. Any damage that leaves it alive is
            // undone in the same frame, and a metal clang plays instead.
            if (phase == 1 && health < healthMax && health > 0)
            {
                health = healthMax;
                SetSfxPlayer(metalHitSound, transform.position);
            }
            // The hitbox follows the model's visibility. Start hides the model, and Activate or
            // ChangePhase shows it again.
            if (animator.gameObject.activeInHierarchy)
            {
                boxCollider2D.enabled = true;
            }
            else
            {
                boxCollider2D.enabled = false;
            }
            // Each cannon trails its side of the camera view at 4 units per second. For cannon2
            // with the camera at x = 20, it moves right while below x = 10, and moves left while
            // above x = 11 but never past the arena's left edge. Between 10 and 11 it rests, and
            // that one-unit band keeps it from jittering. cannon1 mirrors this on the right side,
            // using camera x + 10 and + 9 and the arena's right edge.
            if (Camera.main.transform.position.x - 10 > cannon2.transform.position.x)
            {
                cannon2.transform.position += Vector3.right * Time.deltaTime * 4f;
            }
            else if (areaTopLeft.position.x < cannon2.transform.position.x && Camera.main.transform.position.x - 9 < cannon2.transform.position.x)
            {
                cannon2.transform.position -= Vector3.right * Time.deltaTime * 4f;
            }
            if (Camera.main.transform.position.x + 10 < cannon1.transform.position.x)
            {
                cannon1.transform.position -= Vector3.right * Time.deltaTime * 4f;
            }
            else if (areaBottomRight.position.x > cannon1.transform.position.x && Camera.main.transform.position.x + 9 > cannon1.transform.position.x)
            {
                cannon1.transform.position += Vector3.right * Time.deltaTime * 4f;
            }
            // Each attack coroutine sets inAction before its first yield, and StartCoroutine runs
            // up to that yield at once, so the next Update already sees the flag set. The attack
            // that follows is chosen in the same frame.
            if (!changingPhase && !inAction)
            {
                switch (subState)
                {
                    case SubState.Bullets:
                        StartCoroutine(Bullets());
                        ChangeAttacks();
                        break;

                    case SubState.Hammer:
                        StartCoroutine(Hammer());
                        ChangeAttacks();
                        break;

                    case SubState.Summon:
                        StartCoroutine(Summon());
                        ChangeAttacks();
                        break;

                    case SubState.Bombs:
                        StartCoroutine(Bombs());
                        ChangeAttacks();
                        break;

                    case SubState.Needles:
                        StartCoroutine(Needles());
                        ChangeAttacks();
                        break;

                    case SubState.Laser:
                        StartCoroutine(Laser());
                        ChangeAttacks();
                        break;
                }
            }
        }
    }

    private void LateUpdate()
    {
        base.LateUpdate();
    }

    /// <summary>
    /// Uses two rolls. The first sends 35% straight to Bullets, and the other 65% split evenly over
    /// five attacks, about 13% each overall. While bombers are alive the Summon slice also becomes
    /// Bullets, which raises Bullets to 48%.
    /// </summary>
    private void ChangeAttacks()
    {
        if (Random.Range(0f, 1f) < 0.35f)
        {
            subState = SubState.Bullets;
            return;
        }
        float random = Random.Range(0f, 1f);
        if (random < 0.2f)
        {
            subState = SubState.Hammer;
        }
        else if (random < 0.4f)
        {
            subState = SubState.Summon;
            if (bombers.Count > 0)
            {
                subState = SubState.Bullets;
            }
        }
        else if (random < 0.6f)
        {
            subState = SubState.Bombs;
        }
        else if (random < 0.8f)
        {
            subState = SubState.Needles;
        }
        else
        {
            subState = SubState.Laser;
        }
    }

    /// <summary>
    /// Fires two or three volleys, since the integer Random.Range excludes its upper bound. Each
    /// volley is a Big burst with 70% chance and a Red shot otherwise. Big and Red leave inAction
    /// alone, so this wrapper holds it for the whole sequence and drops it early if a phase change
    /// begins.
    /// </summary>
    protected IEnumerator Bullets()
    {
        inAction = true;
        for (int i = Random.Range(2, 4); i > 0; i--)
        {
            if (Random.Range(0f, 1f) < 0.7f)
            {
                yield return StartCoroutine(Big());
            }
            else
            {
                yield return StartCoroutine(Red());
            }
            if (changingPhase)
            {
                inAction = false;
                yield break;
            }
        }
        inAction = false;
    }

    /// <summary>
    /// Picks a cannon at random, warns, then fires three bullets 0.3 s apart, each aimed at where
    /// the player is at that moment. In phase 1 a burst lasts 0.5 + 3 × 0.3 + 1.1 = 2.5 s.
    /// </summary>
    private IEnumerator Big()
    {
        Transform spawnPosition;
        Animator cannonAnimator;
        if (Random.Range(0f, 1f) < 0.5f)
        {
            spawnPosition = spawnPosition1;
            cannonAnimator = cannon1Animator;
        }
        else
        {
            spawnPosition = spawnPosition2;
            cannonAnimator = cannon2Animator;
        }
        SetSfxPlayer(whiteWarningSound, spawnPosition.position);
        // The warning is parented to the spawn point so it moves along with the cannon.
        Instantiate(whiteWarning, spawnPosition.position, Quaternion.identity, spawnPosition);
        yield return new WaitForSeconds(0.5f);
        for (int j = 0; j < 3; j++)
        {
            SetSfxPlayer(shootSound, spawnPosition.position);
            cannonAnimator.SetTrigger("Attack");
            ProjectileMovement projectile = Instantiate(bullet, spawnPosition.position, Quaternion.identity).GetComponent<ProjectileMovement>();
            projectile.SetVelocity((player.transform.position - spawnPosition.position).normalized * bulletSpeed);
            projectile.SetDamage(10);
            yield return new WaitForSeconds(0.3f);
        }
        if (phase == 1)
        {
            yield return new WaitForSeconds(1.1f);
        }
        else
        {
            yield return new WaitForSeconds(0.7f);
        }
    }

    /// <summary>
    /// Fires a single heavier shot: 30 damage against 10 per Big bullet, after a 0.6 s red warning
    /// instead of the white one.
    /// </summary>
    private IEnumerator Red()
    {
        Transform spawnPosition;
        Animator cannonAnimator;
        if (Random.Range(0f, 1f) < 0.5f)
        {
            spawnPosition = spawnPosition1;
            cannonAnimator = cannon1Animator;
        }
        else
        {
            spawnPosition = spawnPosition2;
            cannonAnimator = cannon2Animator;
        }
        SpawnRedWarningEffect(spawnPosition);
        yield return new WaitForSeconds(0.6f);
        SetSfxPlayer(redShootSound, spawnPosition.position);
        cannonAnimator.SetTrigger("Attack");
        ProjectileMovement projectile = Instantiate(redBullet, spawnPosition.position, Quaternion.identity).GetComponent<ProjectileMovement>();
        projectile.SetVelocity((player.transform.position - spawnPosition.position).normalized * bulletSpeed);
        projectile.SetDamage(30);
        if (phase == 1)
        {
            yield return new WaitForSeconds(1.1f);
        }
        else
        {
            yield return new WaitForSeconds(0.7f);
        }
    }

    /// <summary>
    /// Drops the hammer 7 units into view, warns, lifts it 1 unit, then lets it fall with an
    /// acceleration of 200 units/s² until it passes the arena floor. After the impact it throws two
    /// shockwaves and retracts. Each Lerp loop runs for a fixed time with a factor of 10 ×
    /// deltaTime, so the hammer approaches each dest but may not reach it.
    /// </summary>
    private IEnumerator Hammer()
    {
        inAction = true;
        // The 3-unit inset keeps the impact point, where both shockwaves start, away from the
        // arena walls.
        hammer.transform.position = new Vector3(Random.Range(areaTopLeft.position.x + 3, areaBottomRight.position.x - 3), areaTopLeft.position.y + 2, 0);
        float clock = 0f;
        Vector3 dest = hammer.transform.position + Vector3.down * 7;
        while (clock < 0.2f)
        {
            hammer.transform.position = Vector3.Lerp(hammer.transform.position, dest, 10 * Time.deltaTime);
            clock += Time.deltaTime;
            yield return null;
        }
        Instantiate(whiteWarning, hammer.transform.position, Quaternion.identity, hammer.transform);
        SetSfxPlayer(hammerReadySound, hammer.transform.position);
        clock = 0f;
        dest = hammer.transform.position + Vector3.up * 1;
        while (clock < 0.3f)
        {
            hammer.transform.position = Vector3.Lerp(hammer.transform.position, dest, 10 * Time.deltaTime);
            clock += Time.deltaTime;
            yield return null;
        }
        bool hitAlready = false;
        float velocity = 0f;
        while (hammer.transform.position.y > areaBottomRight.position.y)
        {
            velocity += 200f * Time.deltaTime;
            hammer.transform.position += Vector3.down * velocity * Time.deltaTime;
            // The 2-unit-wide box is cast 50 units upward from the hammer's head, so it covers the
            // space the hammer has just fallen through. hitAlready limits each slam to one
            // 40-damage hit.
            RaycastHit2D hit = Physics2D.BoxCast(hammer.transform.position, new Vector2(2f, 0.1f), 0f, Vector2.up, 50f, 128);
            if (hit && !hitAlready)
            {
                hit.collider.gameObject.GetComponent<PlayerMovement>().GetHit(40, true, Vector2.zero);
                hitAlready = true;
            }
            yield return null;
        }
        SetSfxPlayer(hammerHitSound, hammer.transform.position);
        // Two shockwaves start at the impact point. The first is set to travel right and the
        // second is left unset, and both deal 25 damage.
        ShockwaveMovemnet shockwaveRight = Instantiate(shockwave, hammer.transform.position, Quaternion.identity).GetComponent<ShockwaveMovemnet>();
        shockwaveRight.SetToRight(true);
        shockwaveRight.SetDamage(25);
        shockwaveRight.SetHeight(1f);
        ShockwaveMovemnet shockwaveLeft = Instantiate(shockwave, hammer.transform.position, Quaternion.identity).GetComponent<ShockwaveMovemnet>();
        shockwaveLeft.SetDamage(25);
        shockwaveLeft.SetHeight(1f);
        clock = 0f;
        dest = hammer.transform.position + Vector3.up * 1;
        while (clock < 0.25f)
        {
            hammer.transform.position = Vector3.Lerp(hammer.transform.position, dest, 10 * Time.deltaTime);
            clock += Time.deltaTime;
            yield return null;
        }
        clock = 0f;
        // Returns the hammer to the arena top, and the next Hammer call moves it to a new x.
        dest = new Vector3(hammer.transform.position.x, areaTopLeft.position.y);
        while (clock < 0.25f)
        {
            hammer.transform.position = Vector3.Lerp(hammer.transform.position, dest, 10 * Time.deltaTime);
            clock += Time.deltaTime;
            yield return null;
        }
        yield return new WaitForSeconds(attackCooldown - 0.5f);
        inAction = false;
    }

    private IEnumerator Summon()
    {
        inAction = true;
        int bomberCount = 1;
        if (phase == 2)
        {
            bomberCount = 2;
        }
        for (int i = 0; i < bomberCount; i++)
        {
            // x is drawn from [left + 3, right] and then shifted by -3, so bombers land in [left,
            // right - 3]. y stays at least 3 units below the top.
            StartCoroutine(SummonBomber(new Vector3(Random.Range(areaTopLeft.position.x + 3, areaBottomRight.position.x) - 3, Random.Range(areaBottomRight.position.y, areaTopLeft.position.y - 3), 0)));
            yield return new WaitForSeconds(0.2f);
        }
        // Holds inAction for 7 s in phase 1 and 6.75 s in phase 2, which covers each bomber's 1.5
        // s warm-up.
        yield return new WaitForSeconds(attackCooldown + 5);
        // Summoned in phase 1, the wait outlasts a phase change, whose end has already released
        // inAction to the attack running now.
        if (bomberCount < phase) yield break;
        inAction = false;
    }

    /// <summary>
    /// Warns at pos for 1.5 s before the bomber appears. The bomber only joins bombers at that
    /// point, after ChangeAttacks has already picked the attack that follows this Summon.
    /// </summary>
    private IEnumerator SummonBomber(Vector3 pos)
    {
        Instantiate(summonWarning, pos, Quaternion.identity);
        yield return new WaitForSeconds(1.5f);
        Instantiate(warpEffect, pos, Quaternion.identity);
        GameObject bomberObject = Instantiate(golemBomber, pos, Quaternion.identity);
        GolemBomber bomber = bomberObject.GetComponent<GolemBomber>();
        bomber.DetectPlayer(player);
        bomber.SetAllowOverlap();
        bomberObject.GetComponentInChildren<SortingOrderChanger>().SetMainOrder(3);
        bombers.Add(bomberObject);
    }

    /// <summary>
    /// Drops three or four bombs from just under the arena top at random x positions, each with a
    /// random sideways speed in [-5, 5]. It then rests for attackCooldown + 0.5.
    /// </summary>
    private IEnumerator Bombs()
    {
        inAction = true;
        for (int i = Random.Range(3, 5); i > 0; i--)
        {
            Vector3 bombPosition = new Vector3(Random.Range(areaTopLeft.position.x, areaBottomRight.position.x), areaTopLeft.position.y - 0.5f, 0);
            Instantiate(bomb, bombPosition, Quaternion.identity).GetComponent<BombMovement>().SetVelocity(new Vector2(Random.Range(-5f, 5f), 0));
            SetSfxPlayer(swingSound, bombPosition);
            yield return new WaitForSeconds(0.2f);
        }
        yield return new WaitForSeconds(attackCooldown + 0.5f);
        inAction = false;
    }

    private IEnumerator Needles()
    {
        inAction = true;
        // Resetting y to the floor each time cancels any drift left by the previous run's
        // approximate Lerp moves.
        needles.transform.position = new Vector3(needles.transform.position.x, areaBottomRight.position.y, 0);
        Instantiate(needleRedWarning, needles.transform.position, Quaternion.identity);
        SetSfxPlayer(redWarningSound, needles.transform.position);
        float clock = 0f;
        // The needles rise 0.75 units and sink back as a tell before the real strike.
        Vector3 dest = needles.transform.position + Vector3.up * 0.75f;
        while (clock < 0.5f)
        {
            needles.transform.position = Vector3.Lerp(needles.transform.position, dest, 10 * Time.deltaTime);
            clock += Time.deltaTime;
            yield return null;
        }
        clock = 0f;
        dest = needles.transform.position + Vector3.down * 0.75f;
        while (clock < 0.5f)
        {
            needles.transform.position = Vector3.Lerp(needles.transform.position, dest, 10 * Time.deltaTime);
            clock += Time.deltaTime;
            yield return null;
        }
        // MeleeAttack is started without being awaited, so its needlesHitbox check runs while the
        // needles thrust upward.
        StartCoroutine(MeleeAttack(needlesHitbox, 25, Vector2.zero, restrictCam: false, noFlinch: true));
        SetSfxPlayer(needlesSound, needles.transform.position);
        clock = 0f;
        dest = needles.transform.position + Vector3.up * 1.5f;
        while (clock < 0.25f)
        {
            // With a factor of 100 × deltaTime, t exceeds 1 at any frame time over 0.01 s, and
            // Vector3.Lerp clamps it. The needles therefore jump the full 1.5 units in a single
            // frame.
            needles.transform.position = Vector3.Lerp(needles.transform.position, dest, 100 * Time.deltaTime);
            clock += Time.deltaTime;
            yield return null;
        }
        clock = 0f;
        // Sinking 4 units takes the needles back below the floor.
        dest = needles.transform.position + Vector3.down * 4;
        while (clock < 0.25f)
        {
            needles.transform.position = Vector3.Lerp(needles.transform.position, dest, 10 * Time.deltaTime);
            clock += Time.deltaTime;
            yield return null;
        }
        yield return new WaitForSeconds(attackCooldown - 0.5f);
        inAction = false;
    }

    /// <summary>
    /// Uses three patterns: 50% scattered lasers at six or seven random x positions 0.1 s apart,
    /// 25% a right-to-left sweep every 2.5 units, and 25% a left-to-right sweep every 3 units.
    /// hitAlready is shared by every DoLazer from one call, so the whole barrage hurts the player
    /// at most once.
    /// </summary>
    private IEnumerator Laser()
    {
        inAction = true;
        bool hitAlready = false;
        int cnt = 0;
        if (Random.Range(0f, 1f) < 0.5f)
        {
            cnt = Random.Range(6, 8);
            for (int j = 0; j < cnt; j++)
            {
                StartCoroutine(DoLazer(new Vector3(Random.Range(areaTopLeft.position.x, areaBottomRight.position.x), areaBottomRight.position.y)));
                yield return new WaitForSeconds(0.1f);
            }
        }
        else if (Random.Range(0f, 1f) < 0.5f)
        {
            // The loop tests before it steps, and the step comes before each spawn, so the last
            // laser can land outside the arena. With left 0, right 10 and a start of 10.3, lasers
            // appear at 7.8, 5.3, 2.8, 0.3 and -2.2.
            float i = areaBottomRight.position.x + Random.Range(-1f, 1f);
            while (i > areaTopLeft.position.x)
            {
                i -= 2.5f;
                StartCoroutine(DoLazer(new Vector3(i, areaBottomRight.position.y)));
                yield return new WaitForSeconds(0.075f);
            }
        }
        else
        {
            float i = areaTopLeft.position.x + Random.Range(-1f, 1f);
            while (i < areaBottomRight.position.x)
            {
                i += 3f;
                StartCoroutine(DoLazer(new Vector3(i, areaBottomRight.position.y)));
                yield return new WaitForSeconds(0.075f);
            }
        }
        // Each DoLazer lives 0.75 + 0.5 + 0.5 = 1.75 s. With the phase 2 cooldown of 1.75, the
        // last laser closes at about the moment inAction clears.
        yield return new WaitForSeconds(attackCooldown);
        inAction = false;
        // A local function, so it can read and set the enclosing hitAlready. A thin warning widens
        // to 0.25 over 0.75 s and is replaced by the laser. The laser widens, then narrows to
        // zero, taking 0.5 s for each before it is destroyed.
        IEnumerator DoLazer(Vector3 pos)
        {
            GameObject laserP = Instantiate(laserPre, pos, Quaternion.identity);
            laserP.transform.localScale = new Vector3(0, laserP.transform.localScale.y, 1);
            SetSfxPlayer(whiteWarningSound, laserP.transform.position);
            float clock = 0f;
            Vector3 dest = new Vector3(0.25f, laserP.transform.localScale.y, 1);
            while (clock < 0.75f)
            {
                laserP.transform.localScale = Vector3.Lerp(laserP.transform.localScale, dest, 10 * Time.deltaTime);
                clock += Time.deltaTime;
                yield return null;
            }
            Destroy(laserP);
            GameObject laserObj = Instantiate(laser, pos, Quaternion.identity);
            laserObj.transform.localScale = new Vector3(0, laserObj.transform.localScale.y, 1);
            SetSfxPlayer(laserSound, laserObj.transform.position);
            clock = 0f;
            dest = new Vector3(0.25f, laserObj.transform.localScale.y, 1);
            while (clock < 0.5f)
            {
                laserObj.transform.localScale = Vector3.Lerp(laserObj.transform.localScale, dest, 10 * Time.deltaTime);
                // The 0.5-unit box is cast down through 100 units from 50 units above pos,
                // covering the whole column. Damage applies only while the beam is widening, not
                // while it closes.
                if (Physics2D.BoxCast(pos + Vector3.up * 50, new Vector2(0.5f, 0.5f), 0f, Vector2.down, 100f, 128) && !hitAlready)
                {
                    player.GetHit(20, true, Vector2.zero);
                    hitAlready = true;
                }
                clock += Time.deltaTime;
                yield return null;
            }
            clock = 0f;
            dest = new Vector3(0f, laserObj.transform.localScale.y, 1);
            while (clock < 0.5f)
            {
                laserObj.transform.localScale = Vector3.Lerp(laserObj.transform.localScale, dest, 10 * Time.deltaTime);
                clock += Time.deltaTime;
                yield return null;
            }
            Destroy(laserObj);
        }
    }

    /// <summary>
    /// Starts the fight. It fixes the camera distance at 15, shows the model, lets Update's boss
    /// logic run and arms every coolant.
    /// </summary>
    public override void Activate()
    {
        player.SetFixedCameraDistance(15f);
        animator.gameObject.SetActive(true);
        active = true;
        for (int i = 0; i < coolants.Length; i++)
        {
            coolants[i].GetComponent<GolemAdminCoolant>().Activate();
        }
    }

    /// <summary>
    /// Only phase 2 plays a hurt reaction, because in phase 1 Update refills health after each hit.
    /// </summary>
    public override void GetHitAdditional()
    {
        if (phase == 2)
        {
            animator.SetTrigger("Hurt");
        }
    }

    /// <summary>
    /// Setting active to false pauses Update's boss logic for the four-second transformation,
    /// including attack dispatch, the health bar and cannon movement.
    /// </summary>
    private IEnumerator ChangePhase()
    {
        active = false;
        changingPhase = true;
        clothesControlOverridden = true;
        Instantiate(stripEffect, transform.position, Quaternion.identity).transform.localScale = Vector3.one * 2;
        animator.gameObject.SetActive(true);
        StartCoroutine(HideModelForAFrame(animator.gameObject));
        Instantiate(warpEffect, transform.position, Quaternion.identity);
        clothed = false;
        animator.SetTrigger("Strip");
        // The hitbox gains 4 units of height and keeps it through phase 2.
        boxCollider2D.size = new Vector2(boxCollider2D.size.x, boxCollider2D.size.y + 4);
        yield return new WaitForSeconds(4f);
        attackCooldown = 1.75f;
        phase = 2;
        health = healthMax;
        // From here on the boss can be defeated, and the health reset above means phase 2 starts
        // at the full 500.
        defeatable = true;
        changingPhase = false;
        inAction = false;
        active = true;
        clothesControlOverridden = false;
    }

    /// <summary>
    /// Ends the fight. Setting active to false stops new attacks, and the method then shows the
    /// knocked-out pose, hides the health bar, frees the camera and clears the static boss-fight
    /// flag.
    /// </summary>
    public override void Defeated()
    {
        active = false;
        animator.SetBool("Knocked", true);
        eyeClosed = true;
        player.HideBossHealth();
        player.UnsetFixedCameraDistance();
        EnemyRoomSystem.currentlyPlayerIsInABossFight = false;
    }

    /// <summary>
    /// coolantsLeft starts at 3. Update starts the phase change on the frame this count equals zero
    /// while in phase 1.
    /// </summary>
    public void DestroyCoolant()
    {
        coolantsLeft--;
    }
}
