/*
 * Runs a stationary two-phase boss that picks a random attack each time the previous one finishes.
 * Update drives a small state machine: while no attack coroutine has set inAction, it starts the
 * coroutine for the current SubState and at once picks the next SubState, so the next choice is
 * made while the current attack is still playing. Each attack coroutine shows its own animated
 * part, waits on animation triggers, deals damage through a hitbox, then hides the part and clears
 * inAction. When health reaches zero in phase 1, ChangePhase refills health, shortens the
 * cooldown, adds bite and spear to the pool and only then makes the boss defeatable.
 */
using System.Collections;
using UnityEngine;

public class AlrauneQueen : EnemyMovementBase
{
    [SerializeField]
    private Animator vineRight;
    [SerializeField]
    private BoxCollider2D vineRightHitbox;
    [SerializeField]
    private Animator vineLeft;
    [SerializeField]
    private BoxCollider2D vineLeftHitbox;
    [SerializeField]
    private Animator spear;
    [SerializeField]
    private BoxCollider2D spearHitbox;
    [SerializeField]
    private Animator bite;
    [SerializeField]
    private BoxCollider2D biteHitbox;
    [SerializeField]
    private Animator acid;
    [SerializeField]
    private GameObject acidBall;
    [SerializeField]
    GameObject landEffect;
    [SerializeField]
    GameObject groundDustEffect;

    [SerializeField]
    private AudioClip attackReadySound;
    [SerializeField]
    private AudioClip groundSound;
    [SerializeField]
    private AudioClip swingSound;
    [SerializeField]
    private AudioClip acidSound;

    /// <summary>
    /// Attack to start when the boss is next idle; it defaults to SwingDown, the enum's first
    /// value, so the fight opens with a downward vine swing.
    /// </summary>
    private SubState subState;
    /// <summary>
    /// True for the whole phase transition; it blocks new attacks in Update and keeps ChangePhase
    /// from being started again on later frames while health is still zero.
    /// </summary>
    private bool changingPhase;

    void Start()
    {
        // Assigned before base.Start() so any use of healthMax in the base setup sees 800.
        healthMax = 800;
        base.Start();
        player = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerMovement>();
        // Phase 1 cannot end the fight; defeatable becomes true only at the end of ChangePhase.
        defeatable = false;
        active = false;
        // Every attack part and the model stay hidden until Activate shows the model; each attack
        // coroutine shows its own part and hides it again afterwards.
        vineLeft.gameObject.SetActive(false);
        vineRight.gameObject.SetActive(false);
        spear.gameObject.SetActive(false);
        bite.gameObject.SetActive(false);
        acid.gameObject.SetActive(false);
        model.gameObject.SetActive(false);
    }

    void Update()
    {
        base.Update();
        if (active)
        {
            // Health at or below zero in phase 1 starts the transition instead of a defeat, and
            // the changingPhase check lets it start only once.
            if(health <= 0 && phase == 1 && !changingPhase)
            {
                StartCoroutine(ChangePhase());
            }
            player.SetBossName("BLOOMFOLK MOTHER");
            player.SetBossHealth(health, healthMax);
            // Cleared on every active frame after base.Update, so the boss body stays put; only
            // its attack parts are repositioned.
            moveVelocity = Vector2.zero;
            // The spear is pinned each frame 2.5 units left of the camera at a fixed height, so it
            // follows the view rather than the player.
            spear.transform.position = new Vector3(Camera.main.transform.position.x - 2.5f, -2.5f, 0f);
            // StartCoroutine runs an attack up to its first yield at once, and each attack sets
            // inAction before yielding, so later frames skip this block until that attack ends.
            if (!changingPhase && !inAction)
            {           
                switch (subState)
                {
                    // Chaining odds from SwingDown: 0.7 × 0.7 = 49% another SwingDown, 0.7 × 0.3 =
                    // 21% SwingUp, 30% a sub attack.
                    case SubState.SwingDown:
                        StartCoroutine(SwingDown());
                        if(Random.Range(0f, 1f) < 0.7f)
                        {
                            ChangeToMainAttacks();
                        }
                        else
                        {
                            ChangeToSubAttacks();
                        }
                        break;
                    case SubState.SwingUp:
                        StartCoroutine(SwingUp());
                        // From SwingUp the sub-attack chance rises to 40%: 0.6 × 0.7 = 42%
                        // SwingDown and 0.6 × 0.3 = 18% SwingUp.
                        if (Random.Range(0f, 1f) < 0.6f)
                        {
                            ChangeToMainAttacks();
                        }
                        else
                        {
                            ChangeToSubAttacks();
                        }
                        break;
                    case SubState.Acid:
                        StartCoroutine(Acid());
                        // Every sub attack hands back to the vine swings, so two sub attacks never
                        // run back to back.
                        ChangeToMainAttacks();
                        break;
                    case SubState.Bite:
                        StartCoroutine(Bite());
                        ChangeToMainAttacks();
                        break;
                    case SubState.Spear:
                        StartCoroutine(Spear());
                        ChangeToMainAttacks();
                        break;
                }
            }
        }
    }

    private void ChangeToMainAttacks()
    {
        if(Random.Range(0f, 1f) < 0.7f)
        {
            subState = SubState.SwingDown;
        }
        else
        {
            subState = SubState.SwingUp;
        }
    }

    private void ChangeToSubAttacks()
    {
        // Phase 1 offers only the acid rain; phase 2 adds bite and spear.
        if (phase == 1)
        {
            subState = SubState.Acid;
        }
        else if(phase == 2)
        {
            // The integer overload of Random.Range excludes its upper bound, so this yields 0, 1
            // or 2, each about one third of the time.
            switch (Random.Range(0, 3))
            {
                case 0:
                    subState = SubState.Acid;
                    break;
                case 1:
                    subState = SubState.Bite;
                    break;
                case 2:
                    subState = SubState.Spear;
                    break;
            }
        }
    }

    /// <summary>
    /// Drops one vine, chosen 50/50, on the player: it starts under the player, follows them while
    /// WaitForTrigger runs, snaps to the player's current x when that returns, then hits for 30 and
    /// waits out attackCooldown.
    /// </summary>
    private IEnumerator SwingDown()
    {
        inAction = true;
        if(Random.Range(0f, 1f) < 0.5f)
        {
            SetVineRightPosition();
            vineRight.gameObject.SetActive(true);
            vineRight.SetTrigger("SwingDown");
            StartCoroutine(HideModelForAFrame(vineRight.gameObject));
            // The land effect sits 2.9 units to the vine's outer side, +x for the right vine and
            // -x for the left one.
            Instantiate(landEffect, vineRight.transform.position + new Vector3(2.9f, -2f, 0f), Quaternion.identity);
            yield return StartCoroutine(WaitForTrigger(FollowVineRight));
            // Snapping again removes the gap left by the smoothed follow, so the hit lands at the
            // player's x at that moment.
            SetVineRightPosition();
            SetSfxPlayer(groundSound, vineRight.transform.position);
            Instantiate(groundDustEffect, vineRight.transform.position + new Vector3(0f, -2.5f, 0f), Quaternion.identity);
            // The right vine passes -x as the hit direction and the left vine +x.
            yield return StartCoroutine(MeleeAttack(vineRightHitbox, 30, -Vector2.right));
            yield return new WaitForSeconds(attackCooldown);
            vineRight.gameObject.SetActive(false);
        }
        else
        {
            SetVineLeftPosition();
            vineLeft.gameObject.SetActive(true);
            vineLeft.SetTrigger("SwingDown");
            StartCoroutine(HideModelForAFrame(vineLeft.gameObject));
            Instantiate(landEffect, vineLeft.transform.position + new Vector3(-2.9f, -2f, 0f), Quaternion.identity);
            yield return StartCoroutine(WaitForTrigger(FollowVineLeft));
            SetVineLeftPosition();
            SetSfxPlayer(groundSound, vineLeft.transform.position);
            Instantiate(groundDustEffect, vineLeft.transform.position + new Vector3(0f, -2.5f, 0f), Quaternion.identity);
            yield return StartCoroutine(MeleeAttack(vineLeftHitbox, 30, Vector2.right));
            yield return new WaitForSeconds(attackCooldown);
            vineLeft.gameObject.SetActive(false);
        }
        inAction = false;
    }

    /// <summary>
    /// Like SwingDown but with two follow-and-strike steps on the same vine: a rising swing for 20
    /// damage with the swing sound, then a ground slam for 30 with dust.
    /// </summary>
    private IEnumerator SwingUp()
    {
        inAction = true;
        if (Random.Range(0f, 1f) < 0.5f)
        {
            SetVineRightPosition();
            vineRight.gameObject.SetActive(true);
            vineRight.SetTrigger("SwingUp");
            StartCoroutine(HideModelForAFrame(vineRight.gameObject));
            Instantiate(landEffect, vineRight.transform.position + new Vector3(2.9f, -2f, 0f), Quaternion.identity);
            yield return StartCoroutine(WaitForTrigger(FollowVineRight));
            SetVineRightPosition();
            SetSfxPlayer(swingSound, vineRight.transform.position);
            yield return StartCoroutine(MeleeAttack(vineRightHitbox, 20, -Vector2.right));
            yield return StartCoroutine(WaitForTrigger(FollowVineRight));
            SetVineRightPosition();
            SetSfxPlayer(groundSound, vineRight.transform.position);
            Instantiate(groundDustEffect, vineRight.transform.position + new Vector3(0f, -2.5f, 0f), Quaternion.identity);
            yield return StartCoroutine(MeleeAttack(vineRightHitbox, 30, -Vector2.right));
            yield return new WaitForSeconds(attackCooldown);
            vineRight.gameObject.SetActive(false);
        }
        else
        {
            SetVineLeftPosition();
            vineLeft.gameObject.SetActive(true);
            vineLeft.SetTrigger("SwingUp");
            StartCoroutine(HideModelForAFrame(vineLeft.gameObject));
            Instantiate(landEffect, vineLeft.transform.position + new Vector3(-2.9f, -2f, 0f), Quaternion.identity);
            yield return StartCoroutine(WaitForTrigger(FollowVineLeft));
            SetVineLeftPosition();
            SetSfxPlayer(swingSound, vineLeft.transform.position);
            yield return StartCoroutine(MeleeAttack(vineLeftHitbox, 20, Vector2.right));
            yield return StartCoroutine(WaitForTrigger(FollowVineLeft));
            SetVineLeftPosition();
            SetSfxPlayer(groundSound, vineLeft.transform.position);
            Instantiate(groundDustEffect, vineLeft.transform.position + new Vector3(0f, -2.5f, 0f), Quaternion.identity);
            yield return StartCoroutine(MeleeAttack(vineLeftHitbox, 30, Vector2.right));
            yield return new WaitForSeconds(attackCooldown);
            vineLeft.gameObject.SetActive(false);
        }
        inAction = false;
    }

    /// <summary>
    /// Places the vine under the player's x at the fixed height -0.5, ignoring the player's y.
    /// </summary>
    private void SetVineLeftPosition()
    {
        vineLeft.transform.position = new Vector3(player.transform.position.x, -0.5f, 0);
    }

    private void SetVineRightPosition()
    {
        vineRight.transform.position = new Vector3(player.transform.position.x, -0.5f, 0);
    }

    private void FollowVineLeft()
    {
        // Moves the vine by 5 × Time.deltaTime of the remaining gap; at 60 frames per second that
        // is about 8% per frame, so it lags behind a moving player.
        vineLeft.transform.position = Vector3.Lerp(vineLeft.transform.position, new Vector3(player.transform.position.x, -0.5f, 0), 5f * Time.deltaTime);
    }

    private void FollowVineRight()
    {
        vineRight.transform.position = Vector3.Lerp(vineRight.transform.position, new Vector3(player.transform.position.x, -0.5f, 0), 5f * Time.deltaTime);
    }

    private IEnumerator Acid()
    {
        inAction = true;
        // The acid part appears 2 units left of the player's x.
        acid.transform.position = new Vector3(player.transform.position.x - 2f, -0.5f, 0f);
        acid.gameObject.SetActive(true);
        acid.SetTrigger("Acid");
        StartCoroutine(HideModelForAFrame(acid.gameObject));
        yield return StartCoroutine(WaitForTrigger());
        SetSfxPlayer(acidSound, acid.transform.position);
        for (int i = 0; i < 15; i++)
        {
            // Each of the 15 balls starts up to 10 units left or right of the player and 15 to 35
            // units above; at 8 units per second downward that is about 1.9 to 4.4 seconds of fall
            // if the speed holds, so they land spread out in time.
            GameObject acidBallInstance = Instantiate(acidBall, new Vector3(player.transform.position.x + Random.Range(-10f, 10f), player.transform.position.y + Random.Range(15f, 35f), 0f), Quaternion.identity);
            acidBallInstance.GetComponent<ProjectileMovement>().SetVelocity(new Vector2(0f, -8f));
        }
        yield return new WaitForSeconds(1f);
        acid.gameObject.SetActive(false);
        inAction = false;
    }

    /// <summary>
    /// Uses two triggers: the first places a red warning 4 units right and 2 down from the spear
    /// hitbox, the second starts the 40-damage thrust toward -x.
    /// </summary>
    private IEnumerator Spear()
    {
        inAction = true;
        spear.gameObject.SetActive(true);
        spear.SetTrigger("Spear");
        StartCoroutine(HideModelForAFrame(spear.gameObject));
        yield return StartCoroutine(WaitForTrigger());
        SpawnRedWarningEffect(spearHitbox.transform.position + new Vector3(4f, -2f, 0f));
        yield return StartCoroutine(WaitForTrigger());
        SetSfxPlayer(swingSound, spear.transform.position);
        yield return StartCoroutine(MeleeAttack(spearHitbox, 40, -Vector2.right, true, false));
        yield return new WaitForSeconds(attackCooldown);
        spear.gameObject.SetActive(false);
        inAction = false;
    }

    private IEnumerator Bite()
    {
        inAction = true;
        // The bite opens at the player's x, half a unit below the vine height, and its warning is
        // shown at once rather than after a trigger.
        bite.transform.position = new Vector3(player.transform.position.x, -1f, 0f);
        bite.gameObject.SetActive(true);
        bite.SetTrigger("Bite");
        StartCoroutine(HideModelForAFrame(bite.gameObject));
        SpawnRedWarningEffect(biteHitbox.transform.position);
        yield return StartCoroutine(WaitForTrigger());
        SetSfxPlayer(groundSound, bite.transform.position);
        yield return StartCoroutine(MeleeAttack(biteHitbox, 50, Vector2.zero, true, false));
        yield return new WaitForSeconds(attackCooldown);
        bite.gameObject.SetActive(false);
        inAction = false;
    }

    /// <summary>
    /// Knocks the boss down for 4 seconds, then enters phase 2 with health refilled to healthMax,
    /// the 0.75-second cooldown and defeatable set.
    /// </summary>
    private IEnumerator ChangePhase()
    {
        changingPhase = true;
        Instantiate(stripEffect, transform.position, Quaternion.identity).transform.localScale = Vector3.one * 2f;
        clothed = false;
        animator.SetBool("Knocked", true);
        yield return new WaitForSeconds(4f);
        animator.SetBool("Knocked", false);
        phase = 2;
        health = healthMax;
        attackCooldown = 0.75f;
        defeatable = true;
        // Cleared last, so Update resumes attacks only once every phase 2 setting is in place; an
        // attack already running when the knockdown began still plays out.
        changingPhase = false;
    }

    private void LateUpdate()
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
        player.SetFixedCameraDistance(10f);
    }

    private IEnumerator ActivationAnimation()
    {
        // active is set before the wait, so Update can start the first attack on the next frame.
        active = true;
        model.gameObject.SetActive(true);
        StartCoroutine(HideModelForAFrame(model.gameObject));
        SetSfxPlayer(groundSound, transform.position);
        yield return new WaitForSeconds(2f);
    }

    /// <summary>
    /// Clears the static boss-fight flag and hides the boss health bar; DefeatAnimation then waits
    /// 3 seconds before starting the win event.
    /// </summary>
    public override void Defeated()
    {
        active = false;
        animator.SetBool("Knocked", true);
        player.HideBossHealth();
        EnemyRoomSystem.currentlyPlayerIsInABossFight = false;
        StartCoroutine(DefeatAnimation());
    }

    private IEnumerator DefeatAnimation()
    {
        player.HideBossHealth();
        yield return new WaitForSeconds(3f);
        player.StartEvent(EventName.BloomfolkMotherWin);
    }

    int phase = 1;
    /// <summary>
    /// Seconds each attack holds after its hit before hiding its part; ChangePhase lowers it to
    /// 0.75.
    /// </summary>
    float attackCooldown = 1.25f;

    private enum SubState
    {
        SwingDown,
        SwingUp,
        Acid,
        Bite,
        Spear
    }
}
