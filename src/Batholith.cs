/*
 * Runs a two-phase boss. Activate drops it to the ground; after that, whenever it is idle, Update
 * picks a weighted-random attack and starts it as a coroutine, and inAction stays set until that
 * attack's own wait ends. Each attack first waits for an animation trigger through WaitForTrigger,
 * then moves, strikes, or spawns fire and bullets. The arena bounds and the ground height come
 * from two marker transforms and are shared by jumping, lunging and fire placement. When health
 * first reaches zero, the tracked attack is stopped, and phase 2 starts with full health, a
 * shorter cooldown and defeatable switched on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Batholith : EnemyMovementBase {
    [SerializeField] private BoxCollider2D attackHitbox;
    [SerializeField] private BoxCollider2D stompHitbox;
    [SerializeField] private GameObject bullet;
    [SerializeField] private GameObject fireSurge;
    [SerializeField] private GameObject fireMarker;
    [SerializeField] private GameObject landEffect;
    [SerializeField] private GameObject whiteWarning;
    [SerializeField] private Transform spawnPosition;
    [SerializeField] private AudioClip swingSound;
    [SerializeField] private AudioClip shootSound;
    [SerializeField] private AudioClip fireSound;
    [SerializeField] private AudioClip landSound;
    [SerializeField] private AudioClip whiteWarningSound;
    [SerializeField] private Transform positionLimitRightTransform;
    [SerializeField] private Transform positionLimitLeftTransform;
    /// <summary>
    /// ChangeAttacks never picks Start; it is only the default value until the first pick.
    /// </summary>
    private enum SubState {
        Start, Jump, Attack, DoubleAttack, RedGroundFire, HomingBullet, RedGroundFireAll
    }
    private SubState subState;

    /// <summary>
    /// Stays 1 until ChangePhase sets it to 2. ChangeAttacks and GroundFire read it.
    /// </summary>
    private int phase = 1;
    /// <summary>
    /// Set for the whole 4-second phase change, so Update neither starts ChangePhase again nor
    /// starts attacks.
    /// </summary>
    private bool changingPhase;
    // The attack running and the WaitForTrigger it waits on, so that StopActions can stop them.
    private Coroutine action;
    private Coroutine actionTrigger;

    /// <summary>
    /// Pause after an attack before inAction clears. ChangePhase lowers it to 0.4 for phase 2.
    /// </summary>
    private float attackCooldown = 0.5f;
    /// <summary>
    /// Horizontal distance to the player that splits close-range choices from long-range ones, both
    /// in ChangeAttacks and in Jump.
    /// </summary>
    private float attackDistance = 3f;

    private float groundHeight;
    private float positionLimitRight;
    private float positionLimitLeft;

    /// <summary>
    /// healthMax is set before base.Start runs. The boss stays hidden and inactive, with move and
    /// gravity simulation off, until Activate. groundHeight is taken from the right limit marker's
    /// y.
    /// </summary>
    void Start() {
        healthMax = 800;
        base.Start();
        player = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerMovement>();
        defeatable = false;
        active = false;
        animator.gameObject.SetActive(false);
        moveSimulated = false;
        gravitySimulated = false;
        gravity = 50f;
        maxFallVelocity = 30f;
        positionLimitRight = positionLimitRightTransform.position.x;
        positionLimitLeft = positionLimitLeftTransform.position.x;
        groundHeight = positionLimitRightTransform.position.y;
    }

    void Update() {
        base.Update();
        if (active) {
            player.SetBossName("BATHOLITH");
            player.SetBossHealth(health, healthMax);
            // The changingPhase check keeps a zero health that lasts several frames from starting
            // ChangePhase more than once.
            if (health <= 0 && phase == 1 && !changingPhase) {
                StartCoroutine(ChangePhase());
            }

            // Within 0.5 units of either wall, velocity pointing further out is zeroed, while
            // velocity back into the arena is kept.
            if (transform.position.x < positionLimitLeft + 0.5f) {
                moveVelocity.x = Mathf.Max(0f, moveVelocity.x);
            }
            if (transform.position.x > positionLimitRight - 0.5f) {
                moveVelocity.x = Mathf.Min(0f, moveVelocity.x);
            }

            // A new attack is chosen only after the previous coroutine has cleared inAction at its
            // end.
            if (!changingPhase && !inAction) {
                ChangeAttacks();
                switch (subState) {
                    case SubState.Jump:
                        action = StartCoroutine(Jump());
                        break;
                    case SubState.Attack:
                        action = StartCoroutine(Attack());
                        break;
                    case SubState.DoubleAttack:
                        action = StartCoroutine(DoubleAttack());
                        break;
                    case SubState.RedGroundFire:
                        action = StartCoroutine(GroundFire());
                        break;
                    case SubState.HomingBullet:
                        action = StartCoroutine(HomingBullets());
                        break;
                    case SubState.RedGroundFireAll:
                        action = StartCoroutine(GroundFireAll());
                        break;
                }
            }
        }
    }
    void LateUpdate() {
        base.LateUpdate();
    }

    private void ChangeAttacks() {
        // Facing right mirrors the original x scale; facing left restores it.
        if (player.transform.position.x > transform.position.x) {
            facingRight = true;
            transform.localScale = new Vector3(-originalLocalScale.x, originalLocalScale.y, originalLocalScale.z);
        } else {
            facingRight = false;
            transform.localScale = new Vector3(originalLocalScale.x, originalLocalScale.y, originalLocalScale.z);
        }

        // Cumulative thresholds set the weights. Far in phase 1: Jump 60%, RedGroundFire 20%,
        // HomingBullet 20%. Far in phase 2: Jump 50%, and one sixth each for the other three.
        // Close in phase 1: DoubleAttack one third, the other four one sixth each. Close in phase
        // 2: DoubleAttack two sevenths, the others one seventh each. For example, random 0.7 at
        // close range in phase 1 lies between 2/3 and 5/6 and picks RedGroundFire.
        float random = Random.Range(0f, 1f);
        if (Mathf.Abs(transform.position.x - player.transform.position.x) > attackDistance) {
            if (phase == 1) {
                if (random < 0.6f) {
                    subState = SubState.Jump;
                } else if (random < 0.8f) {
                    subState = SubState.RedGroundFire;
                } else {
                    subState = SubState.HomingBullet;
                }
            } else {
                if (random < 0.5f) {
                    subState = SubState.Jump;
                } else if (random < 2/3f) {
                    subState = SubState.RedGroundFire;
                } else if (random < 5/6f) {
                    subState = SubState.HomingBullet;
                } else {
                    subState = SubState.RedGroundFireAll;
                }
            }
        } else {
            if (phase == 1) {
                if (random < 1/6f) {
                    subState = SubState.Jump;
                } else if (random < 1/3f) {
                    subState = SubState.Attack;
                } else if (random < 2/3f) {
                    subState = SubState.DoubleAttack;
                } else if (random < 5/6f) {
                    subState = SubState.RedGroundFire;
                } else {
                    subState = SubState.HomingBullet;
                }
            } else {
                if (random < 1/7f) {
                    subState = SubState.Jump;
                } else if (random < 2/7f) {
                    subState = SubState.Attack;
                } else if (random < 4/7f) {
                    subState = SubState.DoubleAttack;
                } else if (random < 5/7f) {
                    subState = SubState.RedGroundFire;
                } else if (random < 6/7f) {
                    subState = SubState.HomingBullet;
                } else {
                    subState = SubState.RedGroundFireAll;
                }
            }
        }
    }
    private IEnumerator Jump() {
        inAction = true;

        animator.SetTrigger("JumpStart");
        yield return actionTrigger = StartCoroutine(WaitForTrigger());

        float duration = 0.45f;
        float height = 7f;
        Vector3 targetPosition = player.transform.position;

        // Near the player, the landing x is random anywhere between the limits. Otherwise the boss
        // lands 0 to 1 unit short of the player, on its own side.
        if (Mathf.Abs(this.transform.position.x - player.transform.position.x) < attackDistance) {
            targetPosition = new Vector3(Random.Range(positionLimitLeft, positionLimitRight), player.transform.position.y);
        } else if (facingRight) {
            targetPosition -= Vector3.right * Random.Range(0f, 1f);
        } else {
            targetPosition += Vector3.right * Random.Range(0f, 1f);
        }
        // The landing y is always the ground, whatever height the player is at.
        targetPosition = new Vector3(targetPosition.x, groundHeight);

        Vector3 startPosition = this.transform.position;
        float clock = 0;
        while (clock < duration) {
            float factor = clock / duration;
            Vector3 interpolatedPosition = Vector3.Lerp(startPosition, targetPosition, factor);
            // The arc 4f(1-f) is 0 at both ends and 1 at f = 0.5, so the peak is 7 units above the
            // start at 0.225 s. The last loop frame has f below 1, which is why the position snaps
            // to targetPosition after the loop.
            float parabola = height * (-4 * factor * factor + 4 * factor);
            this.transform.position = new Vector3(interpolatedPosition.x, startPosition.y + parabola, interpolatedPosition.z);
            clock += Time.deltaTime;
            yield return null;
        }
        this.transform.position = targetPosition;
        animator.SetTrigger("JumpEnd");
        // The stomp hitbox deals 20 damage on landing.
        StartCoroutine(MeleeAttack(stompHitbox, 20, Vector2.zero, true, true));
        LandEffect();
        yield return new WaitForSeconds(attackCooldown);
        inAction = false;
    }
    private void LandEffect() {
        // Shared by Jump and Emerge; the dust spawns 2.5 units below the boss's pivot.
        Instantiate(landEffect, transform.position + new Vector3(0f, -2.5f), Quaternion.identity);
        SetSfxPlayer(landSound, transform.position);
    }
    private IEnumerator Attack() {
        inAction = true;

        animator.SetTrigger("Attack1");
        yield return actionTrigger = StartCoroutine(WaitForTrigger());
        // MoveForward runs alongside the strike and is not stored in action, so StopActions does
        // not stop it.
        StartCoroutine(MoveForward(facingRight));
        SetSfxPlayer(swingSound, attackHitbox.transform.position);
        StartCoroutine(MeleeAttack(attackHitbox, 20, facingRight ? Vector2.right : -Vector2.right, true, true));
        yield return new WaitForSeconds(attackCooldown);
        inAction = false;
    }
    private IEnumerator DoubleAttack() {
        inAction = true;

        animator.SetTrigger("Attack1");
        yield return actionTrigger = StartCoroutine(WaitForTrigger());
        // Adds a 10-unit push to moveVelocity on top of the MoveForward lunge. The second hit, on
        // Attack2's trigger, adds no movement of its own.
        if (facingRight) {
            moveVelocity += Vector2.right * 10f;
        } else {
            moveVelocity -= Vector2.right * 10f;
        }
        StartCoroutine(MoveForward(facingRight));
        SetSfxPlayer(swingSound, attackHitbox.transform.position);
        StartCoroutine(MeleeAttack(attackHitbox, 20, facingRight ? Vector2.right : -Vector2.right, true, true));
        animator.SetTrigger("Attack2");
        yield return actionTrigger = StartCoroutine(WaitForTrigger());
        StartCoroutine(MeleeAttack(attackHitbox, 20, facingRight ? Vector2.right : -Vector2.right, true, true));

        yield return new WaitForSeconds(attackCooldown);
        inAction = false;
    }
    /// <summary>
    /// speed falls from 1 to 0 at 3 per second, so about 1/3 s. Each frame's step also scales with
    /// 0.2 times the horizontal distance to the player, so the lunge covers more ground the farther
    /// away the player is: at 5 units, the first frames move at 30 units per second. The step is
    /// skipped once the boss is at or beyond the limit on that side.
    /// </summary>
    private IEnumerator MoveForward(bool toRight) {
        float speed = 1f;
        while (speed > 0f) {
            speed -= Time.deltaTime * 3f;
            if (toRight) {
                if (this.transform.position.x < positionLimitRight) {
                    this.transform.position += Time.deltaTime * Vector3.right * speed * 30f * (Mathf.Abs(this.transform.position.x - player.transform.position.x) * 0.2f);
                }
            } else {
                if (this.transform.position.x > positionLimitLeft) {
                    this.transform.position -= Time.deltaTime * Vector3.right * speed * 30f * (Mathf.Abs(this.transform.position.x - player.transform.position.x) * 0.2f);
                }
            }
            yield return null;
        }
    }
    protected IEnumerator HomingBullets() {
        inAction = true;

        animator.SetTrigger("ChargeShort");
        SetSfxPlayer(whiteWarningSound, spawnPosition.position);
        Instantiate(whiteWarning, spawnPosition.position, Quaternion.identity);
        yield return actionTrigger = StartCoroutine(WaitForTrigger());
        SetSfxPlayer(shootSound, transform.position);
        // For i = -1, 0 and 1, the bullets leave along the boss's up direction rotated by -25, 0
        // and +25 degrees about z, with activation times of 0.75, 1 and 1.25 s.
        for (int i = -1; i <= 1; ++i) {
            ProjectileMovement projectile = Instantiate(bullet, spawnPosition.position, Quaternion.identity).GetComponent<ProjectileMovement>();
            Vector3 rotationVector = this.transform.up * 40f;
            projectile.SetVelocity(Quaternion.AngleAxis(25f * i, Vector3.forward) * rotationVector);
            projectile.SetSpeed(40f);
            projectile.SetActivationTime(1f + 0.25f * i);
            projectile.SetDamage(15);
        }

        // This fixed 1.55 s wait replaces attackCooldown, so phase 2 does not shorten it.
        yield return new WaitForSeconds(1.55f);
        inAction = false;
    }
    protected IEnumerator GroundFire() {
        inAction = true;

        animator.SetTrigger("ChargeLong");
        SpawnRedWarningEffect(spawnPosition);
        yield return actionTrigger = StartCoroutine(WaitForTrigger());
        // Phase 2 launches three markers 0.2 s apart, each aimed using the player's position at
        // its own launch. The markers are not stored in action, so they keep running after this
        // coroutine ends or is stopped.
        if (phase == 1) {
            StartCoroutine(GroundFireEach());
        } else {
            StartCoroutine(GroundFireEach());
            yield return new WaitForSeconds(0.2f);
            StartCoroutine(GroundFireEach());
            yield return new WaitForSeconds(0.2f);
            StartCoroutine(GroundFireEach());
        }

        yield return new WaitForSeconds(attackCooldown);
        inAction = false;
    }
    private IEnumerator GroundFireEach() {
        SetSfxPlayer(shootSound, transform.position);
        // The marker heads toward the player and gets a random stopping limit between the spawn x
        // and the wall on that side.
        bool toRight = player.transform.position.x > spawnPosition.position.x;
        Vector3 firePosition = spawnPosition.position;
        float limitPosition;
        if (toRight) {
            limitPosition = Random.Range(firePosition.x, positionLimitRight);
        } else {
            limitPosition = Random.Range(positionLimitLeft, firePosition.x);
        }
        GameObject fireTargeting = Instantiate(fireMarker, firePosition, Quaternion.identity);
        float fireMovingSpeed = 10f;
        bool loop = true;
        while (fireMovingSpeed > 0) {
            if (toRight) {
                firePosition += Vector3.right * fireMovingSpeed * Time.deltaTime;
                // Once the marker passes the player or its limit, loop stays false and speed falls
                // by 15 per second each second. From 10, it takes about 0.67 s to stop and slides
                // about 3.3 units further.
                if (player.transform.position.x < firePosition.x || limitPosition < firePosition.x) {
                    loop = false;
                }
            } else {
                firePosition -= Vector3.right * fireMovingSpeed * Time.deltaTime;
                if (player.transform.position.x > firePosition.x || limitPosition > firePosition.x) {
                    loop = false;
                }
            }
            if (!loop) {
                fireMovingSpeed -= Time.deltaTime * 15f;
            }
            fireTargeting.transform.position = firePosition;
            // Within 1.75 units of the player, a hit from a 3-unit upward raycast on layer mask
            // 128 ends the chase, and the surge fires at once.
            if (Vector3.Distance(player.transform.position, firePosition) < 1.75f) {
                if (Physics2D.Raycast(firePosition, Vector2.up, 3f, 128)) {
                    break;
                }
            }
            yield return null;
        }
        Destroy(fireTargeting);
        StartCoroutine(Surge(firePosition));
        SetSfxPlayer(fireSound, spawnPosition.position);
    }

    /// <summary>
    /// Two markers start at the spawn point and travel right and left at 8.5 units per second.
    /// clock runs at twice real time, so about every 0.5 s, roughly 4.25 units apart, each live
    /// marker leaves a surge; the fire sound then plays once and clock resets.
    /// </summary>
    private IEnumerator GroundFireAll() {
        inAction = true;

        animator.SetTrigger("ChargeLong");
        SpawnRedWarningEffect(spawnPosition);
        yield return actionTrigger = StartCoroutine(WaitForTrigger());
        SetSfxPlayer(shootSound, transform.position);
        Vector3 firePosition1 = spawnPosition.position;
        Vector3 firePosition2 = spawnPosition.position;
        GameObject fireTargeting1 = Instantiate(fireMarker, firePosition1, Quaternion.identity);
        GameObject fireTargeting2 = Instantiate(fireMarker, firePosition2, Quaternion.identity);
        float fireMovingSpeed = 8.5f;
        float clock = 0;
        while (fireTargeting1 != null || fireTargeting2 != null) {
            clock += Time.deltaTime * 2f;
            if (fireTargeting1 != null) {
                firePosition1 += Vector3.right * fireMovingSpeed * Time.deltaTime;
                fireTargeting1.transform.position = firePosition1;
                if (clock > 1f) {
                    StartCoroutine(Surge(firePosition1));
                }
                // Each marker is destroyed past its wall. The loop ends when both references
                // compare equal to null, which Unity objects do after Destroy.
                if (firePosition1.x > positionLimitRight) {
                    Destroy(fireTargeting1);
                }
            }
            if (fireTargeting2 != null) {
                firePosition2 -= Vector3.right * fireMovingSpeed * Time.deltaTime;
                fireTargeting2.transform.position = firePosition2;
                if (clock > 1f) {
                    StartCoroutine(Surge(firePosition2));
                }
                if (firePosition2.x < positionLimitLeft) {
                    Destroy(fireTargeting2);
                }
            }
            if (clock > 1f) {
                SetSfxPlayer(fireSound, spawnPosition.position);
                clock = 0f;
            }
            yield return null;
        }
        yield return new WaitForSeconds(attackCooldown);
        inAction = false;
    }
    /// <summary>
    /// For 0.15 s after the effect spawns, a 1.25 by 10 box standing on the position checks layer
    /// mask 128 each frame. The first overlap calls player.GetHit with 30 damage and ends the
    /// check, so one surge hits at most once.
    /// </summary>
    private IEnumerator Surge(Vector3 position) {
        Instantiate(fireSurge, position, Quaternion.identity);
        float clock = 0f;
        while (clock < 0.15f) {
            float fireSurgeHeight = 10f;
            if (Physics2D.OverlapBox(position + Vector3.up * (fireSurgeHeight / 2), new Vector2(1.25f, fireSurgeHeight), 0f, 128)) {
                player.GetHit(30, true, Vector2.zero, null, false);
                break;
            }
            clock += Time.deltaTime;
            yield return null;
        }
    }

    public override void Activate() {
        player.SetFixedCameraDistance(12f);
        animator.gameObject.SetActive(true);
        active = true;
        // inAction is set here so Update picks no attack until Emerge has landed the boss.
        inAction = true;
        StartCoroutine(Emerge());
    }
    /// <summary>
    /// Falls under gravity from its placed height until it reaches groundHeight, then snaps exactly
    /// onto it. The ChangeAttacks call turns the boss to face the player; Update calls
    /// ChangeAttacks again before its first attack, so that pick is replaced.
    /// </summary>
    private IEnumerator Emerge() {
        while (transform.position.y > groundHeight) {
            moveVelocity.y -= gravity * Time.deltaTime;
            transform.position += Vector3.up * moveVelocity.y * Time.deltaTime;
            yield return null;
        }
        LandEffect();
        moveVelocity.y = 0;
        transform.position = new Vector3(transform.position.x, groundHeight);
        ChangeAttacks();
        inAction = false;
    }
    private IEnumerator ChangePhase() {
        // Only the tracked attack and its trigger wait are stopped; lunges, melee hitboxes and
        // fire markers already started still finish. With active false, Update neither refreshes
        // the boss bar nor starts attacks.
        StopActions();
        active = false;
        changingPhase = true;
        gravity = 18f;
        Instantiate(stripEffect, transform.position, Quaternion.identity).transform.localScale = Vector3.one * 2;
        clothed = false;
        animator.SetTrigger("Knocked");

        // After 4 s, phase becomes 2, so the zero-health check in Update no longer matches and
        // this runs only once.
        yield return new WaitForSeconds(4f);
        phase = 2;
        health = healthMax;
        attackCooldown = 0.4f;
        defeatable = true;
        changingPhase = false;
        inAction = false;
        active = true;
    }
    /// <summary>
    /// Either handle may still be null if no attack has started yet.
    /// </summary>
    private void StopActions() {
        if (action != null) StopCoroutine(action);
        if (actionTrigger != null) StopCoroutine(actionTrigger);
    }
    public override void Defeated() {
        // Stops the current attack, clears the boss UI, the camera lock and the boss-fight flag,
        // then runs EndSequence.
        StopActions();
        active = false;
        animator.SetTrigger("Knocked");
        player.HideBossHealth();
        player.UnsetFixedCameraDistance();
        EnemyRoomSystem.currentlyPlayerIsInABossFight = false;
        StartCoroutine(EndSequence());
    }
    private IEnumerator EndSequence() {
        // After 2.5 s and the JumpStart trigger, the boss rises at 90 units per second for 5 s,
        // about 450 units.
        yield return new WaitForSeconds(2.5f);
        animator.SetTrigger("JumpStart");
        yield return StartCoroutine(WaitForTrigger());
        float clock = 0f;
        while (clock < 5f) {
            clock += Time.deltaTime;
            this.transform.position += Vector3.up * Time.deltaTime * 90f;
            yield return null;
        }
    }
}
