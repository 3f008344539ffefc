/*
 * Runs a shared enemy controller built on kinematic 2D motion against layer-masked floors,
 * ceilings, walls and other enemies. It also flashes a white material on hits, drives blink and
 * clothing parameters on a Live2D model, and handles damage, defeat and coin drops. Subclasses set
 * fields such as healthMax and money before calling Start, then push their desired motion into
 * wishSpeed, which Update consumes through Accelerate and clears. GetHit and GetParried feed
 * knockback into moveVelocity and start the flash that HandleWhiteEffect later undoes. Attack
 * coroutines sync with animation through SetTrigger and WaitForTrigger.
 */
using System.Collections;
using System.Collections.Generic;
using Live2D.Cubism.Framework.LookAt;
using Live2D.Cubism.Core;
using Live2D.Cubism.Framework;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class EnemyMovementBase : MonoBehaviour
{
    /// <summary>
    /// Callback that WaitForTrigger runs once per frame while it waits for the attack trigger.
    /// </summary>
    public delegate void Behavior();

    [SerializeField] protected Animator animator;
    [SerializeField] protected GameObject knockedObject;

    protected BoxCollider2D boxCollider2D;
    protected Material whiteMaterial;
    /// <summary>
    /// True while the meshes show their own materials; SetWhiteEffect clears it and
    /// HandleWhiteEffect sets it again.
    /// </summary>
    protected bool whiteMaterialRecovered = true;
    /// <summary>
    /// Seconds of white flash left; each hit adds 0.05 and HandleWhiteEffect counts it down.
    /// </summary>
    protected float whiteMaterialClock = 0f;
    protected bool active = true;
    protected int healthMax;
    protected int health;
    /// <summary>
    /// Desired velocity for one frame only: Accelerate clears it after use, so it must be written
    /// again every frame to keep the enemy moving.
    /// </summary>
    protected Vector2 wishSpeed = Vector2.zero;
    protected Vector2 moveVelocity = Vector2.zero;
    protected float moveAcceleration = 5f;
    /// <summary>
    /// Damping factor per second: velocity is scaled by 1 - friction * deltaTime, so at 60 fps each
    /// frame keeps 1 - 12/60 = 0.8 of it.
    /// </summary>
    protected float friction = 12f;
    protected bool facingRight = false;
    protected PlayerMovement player = null;
    protected State state;

    // Asset addressables related
    protected AsyncOperationHandle<Material> handleWhiteMaterial;

    /// <summary>
    /// Captured in Start; Update rewrites localScale from it every frame, so other scale changes to
    /// this transform do not persist.
    /// </summary>
    protected Vector3 originalLocalScale;

    protected bool onFloor = false;

    /// <summary>
    /// Fraction of the collider's width used by the floor and ceiling probes, and of its height by
    /// the side probes.
    /// </summary>
    protected float colliderCornerRounding = 0.7f;

    protected float colliderWidth;
    protected float colliderHeight;
    protected Vector3 colliderOffset;
    protected float maxFallVelocity = 20f;
    /// <summary>
    /// Once falling starts, downward speed is held between minFallVelocity and maxFallVelocity.
    /// </summary>
    protected float minFallVelocity = 2f;
    protected float gravity = 18f;

    /// <summary>
    /// Sets the horizontal direction in which Defeated launches the knocked object.
    /// </summary>
    protected bool lastAttackToRight;

    protected CubismModel model;
    protected bool inAction;
    /// <summary>
    /// Set by SetTrigger and cleared by WaitForTrigger once its wait ends.
    /// </summary>
    protected bool attackTrigger;
    protected GameObject sfxPlayer;
    protected GameObject sfxPlayerLimitedDistance;

    protected bool defeatable = true;
    protected bool gravitySimulated = true;
    protected bool moveSimulated = true;

    protected bool clothed = true;
    protected Renderer[] meshes;
    protected Material[] originalMaterials;
    /// <summary>
    /// Flying enemies pass through floors tagged Platform and are damped on both axes instead of
    /// only horizontally.
    /// </summary>
    protected bool flying;

    protected int money;
    protected GameObject moneyObject;

    /// <summary>
    /// Counts down each LateUpdate; the eyes aim open while it is above 0 and closed from 0 down to
    /// -0.3, then it resets.
    /// </summary>
    protected float blinkClock;
    protected float eyeValue;
    protected float eyeTarget;
    protected float eyeVelocity;
    protected float eyeValuePrevUsed;
    protected bool eyeValueControlledByAnimator = false;

    /// <summary>
    /// Seven prefab handles in fixed slots, filled by LoadAddressables.
    /// </summary>
    protected AsyncOperationHandle<GameObject>[] handlesObject;
    protected GameObject beatenEffect;
    protected GameObject redWarning1;
    protected GameObject redWarning2;
    protected float visibilityRange = 7f;
    protected bool preventFallFromLedge;
    protected AudioClip redWarningSound;
    protected AsyncOperationHandle<AudioClip> handleRedWarningSound;
    protected GameObject stripEffect;
    /// <summary>
    /// Lets HideModelForAFrame make a later call wait until an earlier one has restored its object.
    /// </summary>
    protected bool hiddenForAFrame = false;
    /// <summary>
    /// When true, LateUpdate leaves model parameter 4 alone except when TitleScreenSystem.sfw
    /// forces it.
    /// </summary>
    protected bool clothesControlOverridden = false;
    protected bool allowOverlap = false;
    protected bool eyeClosed = false;
    protected PlayerAttackType playerAttackTypePreviouslyHit;

    /// <summary>
    /// Floor object from the most recent floor hit; it is read only while onFloor is true.
    /// </summary>
    protected GameObject currentFloor = null;

    /// <summary>
    /// When set, GetHit rejects SoulSurge attacks and reports no hit.
    /// </summary>
    protected bool ignoreSoulSurge = false;

    // Start is called before the first frame update
    protected void Start()
    {
        // Each asset is awaited with WaitForCompletion, so every loaded field is ready before
        // Start continues and before the first Update.
        LoadAddressables();
        // Records each child renderer's material so the white flash can be undone.
        meshes = gameObject.GetComponentsInChildren<Renderer>();
        originalMaterials = new Material[meshes.Length];
        for (int i = 0; i < meshes.Length; i++)
        {
            originalMaterials[i] = meshes[i].material;
        }
        originalLocalScale = transform.localScale;

        boxCollider2D = GetComponent<BoxCollider2D>();
        // Collider sizes are converted to world units; for example, size 1 x 2 at lossy scale 0.5
        // gives 0.5 x 1.
        colliderWidth = boxCollider2D.size.x * boxCollider2D.transform.lossyScale.x;
        colliderHeight = boxCollider2D.size.y * boxCollider2D.transform.lossyScale.y;
        colliderOffset = boxCollider2D.offset * boxCollider2D.transform.lossyScale;

        model = GetComponentInChildren<CubismModel>();

        // healthMax has to be set before this base Start runs, as FairyMovement does.
        health = healthMax;
    }

    // Update is called once per frame
    protected void Update()
    {
        // Defeat is checked at the start of each frame; Defeated clears active, so it runs once.
        if (active && health <= 0 && defeatable) Defeated();

        if (moveSimulated)
        {
            // Conveyors only change this frame's desired x speed: they add 3 * deltaTime when it
            // points with the belt or is zero, and halve it when it points against the belt. This
            // has to happen before Accelerate, which clears wishSpeed.
            if (onFloor && currentFloor != null)
            {
                if (currentFloor.CompareTag("ConveyorRight"))
                {
                    if (wishSpeed.x >= 0f) wishSpeed.x += Time.deltaTime * 3f;
                    else wishSpeed.x *= 0.5f;
                }
                else if (currentFloor.CompareTag("ConveyorLeft"))
                {
                    if (wishSpeed.x <= 0f) wishSpeed.x -= Time.deltaTime * 3f;
                    else wishSpeed.x *= 0.5f;
                }
            }

            Accelerate();

            // Check floor
            RaycastHit2D floorHit = Physics2D.BoxCast((Vector2)transform.position - (Vector2)transform.up * colliderHeight * 0.5f + (Vector2)colliderOffset,
                new Vector2(colliderWidth * colliderCornerRounding, 0.01f), 0f, Vector2.down, Mathf.Max(-moveVelocity.y, 0f) * Time.deltaTime + 0.01f, 1 << 3);
            // The floor probe is a thin box at the collider's bottom, swept down by this frame's
            // fall distance plus 0.01, so a fast fall still finds the floor. Flying enemies count
            // only floors not tagged Platform.
            if (floorHit && (!flying || (flying && !floorHit.transform.CompareTag("Platform"))))
            {
                onFloor = true;
                currentFloor = floorHit.transform.gameObject;
                // Snaps the collider bottom to 0.01 above the hit point.
                transform.position = new Vector3(transform.position.x, floorHit.point.y + colliderHeight * 0.5f - colliderOffset.y + 0.01f, transform.position.z);
                RaycastHit2D floorEscape;
                // Pushes the enemy up in 0.01 steps until an upward probe from its bottom finds
                // nothing; a 0.05 overlap takes about five steps.
                do
                {
                    floorEscape = Physics2D.BoxCast((Vector2)transform.position - (Vector2)transform.up * colliderHeight * 0.5f + (Vector2)colliderOffset,
                    new Vector2(colliderWidth * colliderCornerRounding, 0.01f), 0f, Vector2.up, 0.01f, 1 << 3);

                    if (floorEscape) transform.position += Vector3.up * 0.01f;
                } while (floorEscape);
            }
            else
            {
                onFloor = false;
            }

            if (onFloor)
            {
                // Landing removes only downward speed, so an upward launch from the floor is kept.
                if (moveVelocity.y < 0f) moveVelocity.y = 0f;
            }
            else if (gravitySimulated)
            {
                moveVelocity.y -= gravity * Time.deltaTime;
                if (moveVelocity.y < -maxFallVelocity) moveVelocity.y = -maxFallVelocity;
                // Gives an early fall a floor speed: for example, -0.3 becomes -2. Zero and upward
                // speeds are left alone.
                if (moveVelocity.y > -minFallVelocity && moveVelocity.y < 0f) moveVelocity.y = -minFallVelocity;
            }

            // Check if ceiling is hit
            Collider2D ceilingHit = Physics2D.OverlapBox((Vector2)transform.position + (Vector2)transform.up * colliderHeight * 0.5f + (Vector2)colliderOffset,
                    new Vector2(colliderWidth * colliderCornerRounding, 0f), 0f, 1 << 3);
            // A zero-height box at the head stops upward motion unless the ceiling is tagged
            // Platform.
            if (moveVelocity.y > 0f && ceilingHit && !ceilingHit.gameObject.CompareTag("Platform")) moveVelocity.y = 0f;

            // Mathf.Max keeps the factor from going negative on a long frame, which would reverse
            // velocity. Grounded walkers lose only x speed; airborne walkers keep theirs.
            if (flying) moveVelocity *= Mathf.Max(0f, 1f - friction * Time.deltaTime);
            else if (onFloor) moveVelocity.x *= Mathf.Max(0f, 1f - friction * Time.deltaTime);

            // Check if wall is hit
            var wallHits = Physics2D.OverlapBoxAll((Vector2)transform.position + (Vector2)transform.right *
                ((colliderWidth * 0.5f * Mathf.Sign(moveVelocity.x)) + (moveVelocity.x * Time.deltaTime) + colliderOffset.x),
                new Vector2(0f, colliderHeight * colliderCornerRounding), 0f, 1 << 3);
            // The side probe is a zero-width line at the leading edge plus this frame's step.
            // Mathf.Sign(0) is 1, so a stationary enemy probes its right side. Any hit not tagged
            // Platform stops horizontal motion.
            foreach (var wall in wallHits)
            {
                if (wall && !wall.transform.CompareTag("Platform")) moveVelocity.x = 0f;
            }

            // Disable overlapping with other Enemy/Player
            if (!allowOverlap)
            {
                var enemyHits = Physics2D.OverlapBoxAll((Vector2)transform.position + (Vector2)transform.right *
                    ((colliderWidth * 0.5f * Mathf.Sign(moveVelocity.x)) + (moveVelocity.x * Time.deltaTime) + colliderOffset.x),
                    new Vector2(0f, colliderHeight * colliderCornerRounding), 0f, 1 << 6);
                foreach (var enemy in enemyHits)
                {
                    // The layer-6 probe skips this enemy's own collider, so only another body
                    // blocks it.
                    if (enemy && enemy.transform != transform) moveVelocity.x = 0f;
                }
            }

            // Cleared by the ledge check, which casts a ray down from the leading edge for 0.6 of
            // the height minus the y offset; no layer-3 hit means a drop, so horizontal motion
            // stops.
            bool canMove = true;

            // Prevent falling from ledge
            if (preventFallFromLedge && moveVelocity.x != 0f && !Physics2D.Raycast((Vector2)(transform.position + Vector3.right * colliderWidth * 0.5f * Mathf.Sign(moveVelocity.x)),
                Vector2.down, colliderHeight * 0.6f - colliderOffset.y, 1 << 3))
            {
                canMove = false;
                moveVelocity.x = 0f;
            }

            if (canMove) transform.position += Vector3.right * moveVelocity.x * Time.deltaTime;                 
            // Vertical motion applies even when the ledge check blocks horizontal motion.
            transform.position += Vector3.up * moveVelocity.y * Time.deltaTime;
        }

        // Facing right is shown by negating the stored x scale.
        if (facingRight)
        {
            transform.localScale = new Vector3(-originalLocalScale.x, originalLocalScale.y, originalLocalScale.z);
        }
        else
        {
            transform.localScale = new Vector3(originalLocalScale.x, originalLocalScale.y, originalLocalScale.z);
        }

        // The flash timer runs even when moveSimulated is off.
        HandleWhiteEffect();
    }

    // Handle additional effect in LateUpdate to prevent base animation from overriding the effect
    protected void LateUpdate()
    {
        // Parameter 4 follows clothed unless overridden; sfw mode then forces parameters 4 and 5
        // to 1 in every case.
        if (!clothesControlOverridden)
        {
            if (clothed) model.Parameters[4].Value = 1f;
            else model.Parameters[4].Value = 0f;
        }

        if (TitleScreenSystem.sfw)
        {
            model.Parameters[4].Value = 1f;
            model.Parameters[5].Value = 1f;
        }
        else
        {
            model.Parameters[5].Value = 0f;
        }

        // The blink cycle resets to a random 1 to 4.5 s. For example, a 2 s reset keeps the eyes
        // aiming open for 2 s, then closed for 0.3 s.
        if (blinkClock > -0.3f)
        {
            blinkClock -= Time.deltaTime;
            if (blinkClock > 0f)
            {
                eyeTarget = 1f;
            }
            else eyeTarget = 0f;
        }
        else
        {
            blinkClock = Random.Range(1f, 4.5f);
        }

        if (eyeClosed) eyeTarget = 0f; 
        // The smoothed value is blended with Multiply, so it scales the animator's value: 0 closes
        // the eyes whatever the animation sets.
        eyeValue = Mathf.SmoothDamp(eyeValue, eyeTarget, ref eyeVelocity, 0.2f);
        model.Parameters[3].BlendToValue(CubismParameterBlendMode.Multiply, eyeValue);
    }

    /// <summary>
    /// Adds speed only along the wish direction, up to the shortfall and capped at moveAcceleration
    /// * deltaTime * |wish|. Speed across that direction is untouched. For example, wish (10,0),
    /// velocity (4,0) and deltaTime 0.02 give a shortfall of 6 and a cap of 1, so velocity becomes
    /// (5,0).
    /// </summary>
    private void Accelerate()
    {
        if (wishSpeed != Vector2.zero)
        {
            float currentSpeed = Vector2.Dot(moveVelocity, wishSpeed.normalized);
            float addSpeed = wishSpeed.magnitude - currentSpeed;

            if (addSpeed <= 0f) return;

            float accelerationSpeed = moveAcceleration * Time.deltaTime * wishSpeed.magnitude;

            if (accelerationSpeed > addSpeed) accelerationSpeed = addSpeed;

            moveVelocity += wishSpeed.normalized * accelerationSpeed;
        }

        wishSpeed = Vector2.zero;
    }

    protected void TakeDamage(int damage)
    {
        // Health is not clamped and may go negative; Update's <= 0 check handles that.
        health -= damage;
    }

    /// <summary>
    /// Spawns the knocked body, moving 5 to 7 units/s in the last hit's direction and 3 to 4 up,
    /// then the beaten effect and the coins, then removes this enemy. Overrides can replace the
    /// whole sequence.
    /// </summary>
    public virtual void Defeated()
    {
        active = false;

        if (knockedObject != null)
        {
            var knocked = Instantiate(knockedObject, transform.position, Quaternion.identity).GetComponent<EnemyKnockedMovement>();

            if (knocked != null)
            {
                knocked.SetVelocity(new Vector2(Random.Range(5f, 7f) * (lastAttackToRight ? 1 : -1), Random.Range(3f, 4f)));
            }
        }

        Instantiate(beatenEffect, transform.position, Quaternion.identity);
        GenerateMoney();

        Destroy(gameObject);
    }

    /// <summary>
    /// Spawns coins until their total reaches or passes money: 50-value coins while more than 50
    /// remains, 10-value coins while more than 10 remains, otherwise 3-value coins. For 27 that is
    /// 10, 10, 3, 3, 3 for a total of 29. With money 0 nothing spawns.
    /// </summary>
    protected void GenerateMoney()
    {
        int generated = 0;

        while (generated < money)
        {
            var moneyToGenerate = Instantiate(moneyObject, transform.position, Quaternion.identity);

            if (money - generated > 50)
            {
                moneyToGenerate.transform.localScale = Vector3.one * 1.5f;
                moneyToGenerate.GetComponent<MoneyMovement>().SetValue(50);
                generated += 50;
            }
            else if (money - generated > 10)
            {
                moneyToGenerate.transform.localScale = Vector3.one * 1f;
                moneyToGenerate.GetComponent<MoneyMovement>().SetValue(10);
                generated += 10;
            }
            else
            {
                moneyToGenerate.transform.localScale = Vector3.one * 0.5f;
                moneyToGenerate.GetComponent<MoneyMovement>().SetValue(3);
                generated += 3;
            }
        }
    }

    /// <summary>
    /// Returns false when inactive or when ignoring SoulSurge. Otherwise it records the attack
    /// type, runs the subclass hook, then applies 2 units/s knockback, damage and the flash. Defeat
    /// is resolved in the next Update.
    /// </summary>
    public bool GetHit(int damage, bool toRight, PlayerAttackType playerAttackType)
    {
        if (ignoreSoulSurge && playerAttackType == PlayerAttackType.SoulSurge) return false;

        if (active)
        {
            playerAttackTypePreviouslyHit = playerAttackType;
            GetHitAdditional();
            if (toRight)
            {
                moveVelocity.x += 2f;
                lastAttackToRight = true;
            }
            else
            {
                moveVelocity.x -= 2f;
                lastAttackToRight = false;
            }

            TakeDamage(damage);
            SetWhiteEffect();

            return true;
        }
        else return false;
    }

    public virtual void GetHitAdditional()
    {

    }

    /// <summary>
    /// Parry knockback and flash with no damage and no active check.
    /// </summary>
    public void GetParried(bool toRight)
    {
        if (toRight)
        {
            moveVelocity.x += 2f;
        }
        else
        {
            moveVelocity.x -= 2f;
        }

        SetWhiteEffect();
    }

    // Nothing in a melee hit restricts the camera, so restrictCam (only ever passed false) changes
    // nothing; noFlinch reaches GetHit like knockdown.
    public IEnumerator MeleeAttack(BoxCollider2D hitbox, int damage, Vector2 direction, bool knockdown = false, bool parriable = true, bool restrictCam = false, bool noFlinch = false)
    {
        // Each frame for 0.2 s it checks the hitbox against layer 7, and hits only the stored
        // player, at most once per call. player must already be set, since every overlap is
        // compared with it.
        float clock = 0f;
        bool alreadyHit = false;

        while (clock < 0.2f)
        {
            foreach (var hit in Util.OverlapBoxColliderAll(hitbox, 1 << 7))
            {
                if (hit.gameObject == player.gameObject && !alreadyHit)
                {
                    player.GetHit(damage, knockdown || noFlinch, direction, this, parriable);
                    alreadyHit = true;
                }
            }

            clock += Time.deltaTime;

            yield return null;
        }
    }

    protected void SeePlayer()
    {
        // The circle query uses all layers; a layer-3 linecast then requires a clear line to a
        // Player-tagged collider.
        var visiblePlayers = Physics2D.OverlapCircleAll(transform.position, visibilityRange);

        for (int i = 0; i < visiblePlayers.Length; i++)
        {
            if (visiblePlayers[i].transform.CompareTag("Player"))
            {
                RaycastHit2D hitInfo = Physics2D.Linecast(transform.position, visiblePlayers[i].transform.position, 1 << 3);
                if (!hitInfo) DetectPlayer(visiblePlayers[i].transform.GetComponent<PlayerMovement>());
            }
        }
    }

    /// <summary>
    /// Only the first player seen is kept; later calls change nothing, including state.
    /// </summary>
    public void DetectPlayer(PlayerMovement player)
    {
        if (this.player == null)
        {
            this.player = player;
            state = State.Fighting;
        }
    }

    public void SetIdle()
    {
        state = State.Idle;
    }

    public void SetAllowOverlap()
    {
        allowOverlap = true;
    }

    /// <summary>
    /// Only the first hit of a flash swaps the materials and records the current ones. Every hit
    /// adds 0.05 s, so three hits in one frame give 0.15 s.
    /// </summary>
    private void SetWhiteEffect()
    {
        if (whiteMaterialRecovered)
        {
            for (int i = 0; i < meshes.Length; i++)
            {
                originalMaterials[i] = meshes[i].material;
                meshes[i].material = whiteMaterial;
            }
            whiteMaterialRecovered = false;
        }

        whiteMaterialClock += 0.05f;
    }

    private void HandleWhiteEffect()
    {
        // Restores the recorded materials once the timer is spent, a single time per flash.
        if (whiteMaterialClock > 0f)
        {
            whiteMaterialClock -= Time.deltaTime;
        }
        else
        {
            if (!whiteMaterialRecovered)
            {
                for (int i = 0; i < meshes.Length; i++)
                {
                    meshes[i].material = originalMaterials[i];
                }
                whiteMaterialClock = 0f;
                whiteMaterialRecovered = true;
            }
        }
    }

    /// <summary>
    /// Restores the recorded materials without touching the timer or the recovered flag.
    /// </summary>
    private void DisableWhiteEffect()
    {
        for (int i = 0; i < meshes.Length; i++)
        {
            meshes[i].material = originalMaterials[i];
        }
    }

    public void SpawnRedWarningEffect(Vector3 position)
    {
        // Plays the warning sound at the point and spawns both warning prefabs there, unparented.
        SetSfxPlayer(redWarningSound, position, true);
        Instantiate(redWarning1, position, Quaternion.identity);
        Instantiate(redWarning2, position, Quaternion.identity);
    }

    public void SpawnRedWarningEffect(Transform warningSource)
    {
        // This overload parents both warnings to the source, so they follow it.
        SetSfxPlayer(redWarningSound, warningSource.position, true);
        Instantiate(redWarning1, warningSource.position, Quaternion.identity, warningSource);
        Instantiate(redWarning2, warningSource.position, Quaternion.identity, warningSource);
    }

    /// <summary>
    /// Returns the speaker so a caller can destroy it early, as PrepareAttack does.
    /// </summary>
    public GameObject SetSfxPlayer(AudioClip audioClip, Vector3 pos, bool randomPitch = true, bool limitedDistance = false)
    {
        GameObject sfxSpeaker;
        if (limitedDistance) sfxSpeaker = Instantiate(sfxPlayerLimitedDistance, pos, Quaternion.identity);
        else sfxSpeaker = Instantiate(sfxPlayer, pos, Quaternion.identity);
        sfxSpeaker.GetComponent<SfxAudioPlayer>().SetAudioClip(audioClip, randomPitch);
        return sfxSpeaker;
    }

    public void SetTrigger()
    {
        attackTrigger = true;
    }

    public virtual void Activate() { }

    /// <summary>
    /// Waits until SetTrigger, then clears the flag so the next wait needs a new trigger.
    /// </summary>
    protected IEnumerator WaitForTrigger()
    {
        while (!attackTrigger)
        {
            yield return null;
        }

        attackTrigger = false;
    }

    /// <summary>
    /// Runs action each frame before yielding; if the trigger is already set, action never runs.
    /// </summary>
    protected IEnumerator WaitForTrigger(Behavior action)
    {
        while (!attackTrigger)
        {
            action();

            yield return null;
        }

        attackTrigger = false;
    }

    /// <summary>
    /// Waits for any earlier hide, moves obj 100 units above the main camera for two frames, then
    /// restores its saved local position.
    /// </summary>
    protected IEnumerator HideModelForAFrame(GameObject obj)
    {

        if (hiddenForAFrame) yield return new WaitWhile(() => { return hiddenForAFrame; });

        Vector3 originalPos = obj.transform.localPosition;
        obj.transform.position = Camera.main.transform.position + Vector3.up * 100f;

        hiddenForAFrame = true;

        yield return null;
        yield return null;

        hiddenForAFrame = false;

        obj.transform.localPosition = originalPos;
    }

    // Release assets from addressable
    private void OnDestroy()
    {
        // Each loaded handle is released once here.
        if (handleWhiteMaterial.IsValid()) Addressables.Release(handleWhiteMaterial);
        if (handleRedWarningSound.IsValid()) Addressables.Release(handleRedWarningSound);
        if (handlesObject != null)
        {
            for (int i = 0; i < handlesObject.Length; i++)
            {
                if (handlesObject[i].IsValid()) Addressables.Release(handlesObject[i]);
            }
        }
    }

    // Load assets using addressables method
    private void LoadAddressables()
    {
        // Loads each asset synchronously, blocking until it finishes.
        handleWhiteMaterial = Addressables.LoadAssetAsync<Material>("Assets/Shaders/WhiteShaderGraph.shadergraph");
        whiteMaterial = handleWhiteMaterial.WaitForCompletion();

        handleRedWarningSound = Addressables.LoadAssetAsync<AudioClip>("Assets/Audio/RedAttack.wav");
        redWarningSound = handleRedWarningSound.WaitForCompletion();

        // Slots 0 to 6 map to fixed prefabs; OnDestroy walks the same array.
        handlesObject = new AsyncOperationHandle<GameObject>[7];
        handlesObject[0] = Addressables.LoadAssetAsync<GameObject>("Assets/Prefabs/SfxPlayer.prefab");
        sfxPlayer = handlesObject[0].WaitForCompletion();
        handlesObject[1] = Addressables.LoadAssetAsync<GameObject>("Assets/Prefabs/Money.prefab");
        moneyObject = handlesObject[1].WaitForCompletion();
        handlesObject[2] = Addressables.LoadAssetAsync<GameObject>("Assets/Prefabs/BeatenEffect.prefab");
        beatenEffect = handlesObject[2].WaitForCompletion();
        handlesObject[3] = Addressables.LoadAssetAsync<GameObject>("Assets/Prefabs/RedWarning1.prefab");
        redWarning1 = handlesObject[3].WaitForCompletion();
        handlesObject[4] = Addressables.LoadAssetAsync<GameObject>("Assets/Prefabs/RedWarning2.prefab");
        redWarning2 = handlesObject[4].WaitForCompletion();
        handlesObject[5] = Addressables.LoadAssetAsync<GameObject>("Assets/Prefabs/SfxPlayerDistanceLimit.prefab");
        sfxPlayerLimitedDistance = handlesObject[5].WaitForCompletion();
        handlesObject[6] = Addressables.LoadAssetAsync<GameObject>("Assets/Prefabs/StripEffect.prefab");
        stripEffect = handlesObject[6].WaitForCompletion();
    }
}
