/*
 * A side-scrolling boss fight. Activate slides the body into place, and then Update drives
 * everything while active is true: it scrolls the boss left, deals contact damage and runs timers
 * that spawn falling rocks, platforms and floor segments ahead of it. Whenever no attack coroutine
 * holds inAction and no phase change is underway, Update starts the coroutine for subState and at
 * once rolls the next one with ChangeAttacks. Health reaching zero in phase 1 starts ChangePhase,
 * which refills health and only then allows defeat. Defeated ends the fight through
 * FightEndSequence, which clears the arena and changes scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class RockPiercer : EnemyMovementBase
{
  [SerializeField] GameObject dynamite;
  [SerializeField] BoxCollider2D attackHitbox;
  [SerializeField] Transform spawnPositionDynamite;
  [SerializeField] GameObject[] platforms;
  [SerializeField] GameObject laserPivot;
  [SerializeField] Animator laserAnimator;
  [SerializeField] GameObject[] rocks;
  [SerializeField] GameObject rockAnticipation;
  [Header("Sounds")]
  [SerializeField] AudioClip dynamiteShootSound;
  [SerializeField] AudioClip moveReadySound;
  [SerializeField] AudioClip laserSound;
  [SerializeField] AudioClip swingSound;
  [SerializeField] AudioClip whiteWarningSound;
  [SerializeField] AudioClip emergeSound;
  [SerializeField] GameObject whiteWarning;
  [SerializeField] GameObject floor, spikes;
  [SerializeField] GameObject bodyPivot;
  [SerializeField] GameObject glassBreakEffect;
  [SerializeField] GameObject destroyPlatformEffect;
  [SerializeField] GameObject emergeEffect;

  /// <summary>
  /// 1 until ChangePhase sets it to 2; it picks the rock interval, the attack table and whether
  /// hits play the Hurt animation.
  /// </summary>
  int phase = 1;
  enum SubState { DynamiteAimed, DynamiteWide, ArmForward, ArmBack, ArmForwardToBack, ArmBackToForward, Laser };
  /// <summary>
  /// Holds the attack that Update starts the next time the boss is idle, so the first attack of the
  /// fight is aimed dynamite.
  /// </summary>
  SubState subState = SubState.DynamiteAimed;
  bool changingPhase = false;
  /// <summary>
  /// Pause after each attack before inAction clears; ChangePhase lowers it to 0.85 seconds.
  /// </summary>
  float attackCooldown = 1f;
  float rockClock;
  /// <summary>
  /// Both platformClock and floorClock count down by deltaTime*scrollSpeed, so they measure
  /// scrolled distance, not seconds.
  /// </summary>
  float platformClock;
  float floorClock;
  /// <summary>
  /// When true, SpawnPlatform limits platforms to a lower band of heights.
  /// </summary>
  bool platformLow = false;
  GameObject newestPlatform;
  GameObject secondNewestPlatform;
  float scrollSpeed = 1.5f;
  /// <summary>
  /// allPlatforms is pruned as the boss passes each platform; allBlocks is only emptied in
  /// FightEndSequence.
  /// </summary>
  System.Collections.Generic.List<GameObject> allPlatforms = new();
  System.Collections.Generic.List<GameObject> allBlocks = new();
  /// <summary>
  /// Contact-damage cooldown in seconds, so touching the boss costs at most one hit per second.
  /// </summary>
  float collisionClock;
  /// <summary>
  /// Arm attacks set this true and the dynamite and laser attacks set it false; Update slides the
  /// body and collider toward or away from the player to match.
  /// </summary>
  bool moveForward = false;
  /// <summary>
  /// Set once, when health first drops below half, and never reset, so it stays true in phase 2.
  /// </summary>
  bool glassBroken = false;
  
  void Start() {
    healthMax = 800;
    base.Start();
    player = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerMovement>();

    // The boss starts inert: not defeatable, not active and with its animator hidden, until
    // Activate and ActivationSequenceMove bring it in.
    defeatable = false;
    active = false;
    animator.gameObject.SetActive(false);

    moveSimulated = false;
    player.SetRespawnPosition(player.transform.position);
    // i from -1 to 2 gives four floor and spike pairs at x offsets 4, -1, -6 and -11 from the boss
    // (i*-5-1).
    for (int i = -1; i < 3; i ++) {
      allBlocks.Add(Instantiate(floor, transform.position+new Vector3(i*-5-1,-4.75f), Quaternion.identity));
      allBlocks.Add(Instantiate(spikes, transform.position+new Vector3(i*-5-1,-4), Quaternion.identity));
    }
    // Pushes the body 10 units right so ActivationSequenceMove can slide it back to local x 0.
    bodyPivot.transform.localPosition += Vector3.right*10;
  }

  void Update() {
    base.Update();

    if (active) {
      player.SetBossName("ROCK PIERCER");
      player.SetBossHealth(health,healthMax);

      player.TakeOverCamera(transform.position+new Vector3(-3,0,0), true);
      if (secondNewestPlatform != null) {
        // The player respawns 1.2 units above the second-newest platform, not the newest one.
        player.SetRespawnPosition(secondNewestPlatform.transform.position+new Vector3(0,1.2f));
      }

      // The boss moves left at scrollSpeed, 1.5 units per second, taking the camera target with
      // it.
      transform.position -= Vector3.right*Time.deltaTime*scrollSpeed;

      if (collisionClock <= 0) {
        // The player counts as touching once they are more than 1 unit right of the boss origin;
        // the hit knocks them left.
        if (transform.position.x+1 < player.transform.position.x) {
          // Touching Player
          player.GetHit(30, true, Vector2.left);
          collisionClock = 1;
        }
      } else {
        collisionClock-=Time.deltaTime;
      }

      if (rockClock <= 0) {
        StartCoroutine(FallRock());
        // Rocks fall every 2 to 6 seconds in phase 1 and every 1 to 5 seconds in phase 2, in real
        // time.
        if (phase == 1) {
          rockClock = Random.Range(2f, 6f);
        } else {
          rockClock = Random.Range(1f, 5f);
        }
      } else {
        rockClock-=Time.deltaTime;
      }

      if (platformClock <= 0) {
        SpawnPlatform();
        // 2 to 4 units of scroll at scrollSpeed 1.5 gives a platform roughly every 1.3 to 2.7
        // seconds.
        platformClock = Random.Range(2f,4f);
      } else {
        platformClock-=Time.deltaTime*scrollSpeed;
      }

      // Break glass
      if (!glassBroken) {
        // healthMax/2 is integer division, 400, so the glass breaks when health drops below 400.
        if (health < healthMax/2) {
          glassBroken = true;
          Instantiate(glassBreakEffect, transform.position, Quaternion.identity).transform.localScale = Vector3.one*2;
        }
      }

      if (moveForward) {
        // While moving forward, the body moves left at 3 units per second until its local x passes
        // -2.5, and the collider offset moves with it down to 0; otherwise both return to 0 and
        // 2.88.
        if (bodyPivot.transform.localPosition.x > -2.5f) {
          bodyPivot.transform.position -= Vector3.right*Time.deltaTime*3;
        }
        if (boxCollider2D.offset.x > 0) {
          boxCollider2D.offset -= Vector2.right*Time.deltaTime*3;
        }
      } else {
        if (bodyPivot.transform.localPosition.x < 0) {
          bodyPivot.transform.position += Vector3.right*Time.deltaTime*3;
        }
        if (boxCollider2D.offset.x < 2.88f) {
          boxCollider2D.offset += Vector2.right*Time.deltaTime*3;
        }
      }

      // changingPhase keeps this from starting ChangePhase again on each frame of its 4-second
      // wait.
      if (health <= 0 && phase == 1 && !changingPhase) StartCoroutine(ChangePhase());


      if (floorClock <= 0) {
        // Every 5 units of scroll, about 3.3 seconds, adds a floor, spikes and a ceiling (floor
        // rotated 180°) 16 units left of the boss.
        floorClock = 5;
        allBlocks.Add(Instantiate(floor, transform.position+new Vector3(-16,-4.75f), Quaternion.identity));
        allBlocks.Add(Instantiate(spikes, transform.position+new Vector3(-16,-4), Quaternion.identity));
        allBlocks.Add(Instantiate(floor, transform.position+new Vector3(-16,4.75f), Quaternion.Euler(0,0,180)));
      } else {
        floorClock-=Time.deltaTime*scrollSpeed;
      }

      for (int i = 0; i < allPlatforms.Count; i ++) {
        // A platform is destroyed once it is more than 1 unit right of the boss; a single child is
        // detached first so Destroy does not take it along.
        if (transform.position.x+1 < allPlatforms[i].transform.position.x) {
          if (allPlatforms[i].transform.childCount == 1) {
            allPlatforms[i].transform.GetChild(0).parent = null;
          }
          Instantiate(destroyPlatformEffect, allPlatforms[i].transform.position, Quaternion.identity);
          Destroy(allPlatforms[i]);
          allPlatforms.RemoveAt(i);
        }
      }


      // Each branch starts its attack and then rolls the next subState right away, so the choice
      // made here is used on the following idle frame.
      if (!changingPhase && !inAction) {
        switch (subState) {
          case SubState.DynamiteAimed:
            StartCoroutine(DynamiteAimed());
            ChangeAttacks();
            break;
          case SubState.DynamiteWide:
            StartCoroutine(DynamiteWide());
            ChangeAttacks();
            break;
          case SubState.ArmForward:
            StartCoroutine(ArmForward());
            ChangeAttacks();
            break;
          case SubState.ArmBack:
            StartCoroutine(ArmBack());
            ChangeAttacks();
            break;
          case SubState.ArmForwardToBack:
            StartCoroutine(ArmForwardToBack());
            ChangeAttacks();
            break;
          case SubState.ArmBackToForward:
            StartCoroutine(ArmBackToForward());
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

  void LateUpdate() {
    base.LateUpdate();
    if (glassBroken) {
      // Parameter 6 of model is written after base.LateUpdate every frame: 0 once the glass is
      // broken, otherwise 1.
      model.Parameters[6].Value = 0;
    } else {
      model.Parameters[6].Value = 1;
    }
  }

  protected System.Collections.IEnumerator FallRock()
  {
    // Rocks appear 5 units above the boss, at a random x up to 10 units to its left; the warning
    // shows there for 1 second before a random rock prefab spawns.
    Vector3 rockSpawnPosition = new(Random.Range(transform.position.x-10, transform.position.x), transform.position.y+5, 0);
    Instantiate(rockAnticipation, rockSpawnPosition, Quaternion.identity);
    yield return new WaitForSeconds(1.0f);
    Instantiate(rocks[Random.Range(0,rocks.Length)], rockSpawnPosition, Quaternion.identity);
  }

  protected void SpawnPlatform()
  {
    Vector3 platformSpawnPosition;
    if (platformLow) {
      // Platforms spawn 12.5 units left of the boss, 3.5 below to 2 above its y, or 3.5 to 2 below
      // when platformLow is set.
      platformSpawnPosition = new(transform.position.x-12.5f, Random.Range(transform.position.y-3.5f, transform.position.y-2f), 0);
    } else {
      platformSpawnPosition = new(transform.position.x-12.5f, Random.Range(transform.position.y-3.5f, transform.position.y+2f), 0);
    }
    GameObject newPlatform = Instantiate(platforms[Random.Range(0,platforms.Length)], platformSpawnPosition, Quaternion.identity);
    allPlatforms.Add(newPlatform);
    // secondNewestPlatform lags one spawn behind; it stays null until the second platform exists.
    if (newestPlatform != null) {
      secondNewestPlatform = newestPlatform;
    }
    newestPlatform = newPlatform;
  }

  protected System.Collections.IEnumerator DynamiteAimed()
  {
    inAction = true;
    moveForward = false;

    // The warning effect gives the player 0.5 seconds before the throw.
    SetSfxPlayer(whiteWarningSound, spawnPositionDynamite.position);
    Instantiate(whiteWarning, spawnPositionDynamite.position, Quaternion.identity);

    yield return new WaitForSeconds(0.5f);
    SetSfxPlayer(dynamiteShootSound, transform.position);
    // Aims at the player's position at the moment of the throw, with a 1-second flight.
    ShootDynamite(player.transform.position, 30, 1);
    yield return new WaitForSeconds(attackCooldown);
    inAction = false;
  }
  protected System.Collections.IEnumerator DynamiteWide()
  {
    inAction = true;
    moveForward = false;

    SetSfxPlayer(whiteWarningSound, spawnPositionDynamite.position);
    Instantiate(whiteWarning, spawnPositionDynamite.position, Quaternion.identity);

    yield return new WaitForSeconds(0.5f);
    for (int i = 0; i < 3; i ++) {
      SetSfxPlayer(dynamiteShootSound, transform.position);
      // Three throws 0.2 seconds apart land at x offsets -10, -7 and -4 and 3 below the boss, each
      // with a 1.2-second flight.
      ShootDynamite(transform.position+new Vector3(3*i-10,-3,0), 30, 1.2f);
      yield return new WaitForSeconds(0.2f);
    }
    yield return new WaitForSeconds(attackCooldown);
    inAction = false;
  }
  protected void ShootDynamite(Vector3 target, int damage, float timeToReach)
  {
    // Solves the ballistic launch: vx = dx/t, and vy comes from dy = vy*t - ½*gravity*t². For
    // example, dx = -8 with t = 1 gives vx = -8, and with dy = 0, vy = gravity/2.
    float vx = (target.x-spawnPositionDynamite.position.x)/timeToReach;
    float vy = (target.y-spawnPositionDynamite.position.y+0.5f*gravity*timeToReach*timeToReach)/timeToReach;
      
    ProjectileMovement thrownObject = Instantiate(dynamite, spawnPositionDynamite.position, Quaternion.identity).GetComponent<ProjectileMovement>();
    thrownObject.SetVelocity(new(vx,vy));
    thrownObject.SetDamage(damage);
  }
  System.Collections.IEnumerator ArmForward()
  {
    inAction = true;

    // Sets the body sliding forward for the swing.
    moveForward = true;

    SetSfxPlayer(moveReadySound, attackHitbox.transform.position);

    animator.SetTrigger("ArmForward");
    yield return StartCoroutine(WaitForTrigger());
    SetSfxPlayer(swingSound, attackHitbox.transform.position);
    // The knockback points in the facing direction; ArmBack uses the opposite one.
    yield return StartCoroutine(MeleeAttack(attackHitbox, 20, facingRight ? Vector2.right : -Vector2.right, false, true));

    yield return new WaitForSeconds(attackCooldown);

    inAction = false;
  }
  System.Collections.IEnumerator ArmBack()
  {
    inAction = true;
    
    moveForward = true;

    SetSfxPlayer(moveReadySound, attackHitbox.transform.position);

    animator.SetTrigger("ArmBack");
    yield return StartCoroutine(WaitForTrigger());
    SetSfxPlayer(swingSound, attackHitbox.transform.position);
    // The back swing reverses the knockback direction compared with ArmForward.
    yield return StartCoroutine(MeleeAttack(attackHitbox, 20, !facingRight ? Vector2.right : -Vector2.right, false, true));

    yield return new WaitForSeconds(attackCooldown);

    inAction = false;
  }
  System.Collections.IEnumerator ArmForwardToBack()
  {
    inAction = true;
    
    moveForward = true;

    SetSfxPlayer(moveReadySound, attackHitbox.transform.position);

    animator.SetTrigger("ArmForwardToBack");
    // A two-swing combo: each swing waits for its own trigger, forward knockback first and then
    // back; ArmBackToForward uses the reverse order.
    yield return StartCoroutine(WaitForTrigger());
    SetSfxPlayer(swingSound, attackHitbox.transform.position);
    yield return StartCoroutine(MeleeAttack(attackHitbox, 20, facingRight ? Vector2.right : -Vector2.right, false, true));
    yield return StartCoroutine(WaitForTrigger());
    SetSfxPlayer(swingSound, attackHitbox.transform.position);
    yield return StartCoroutine(MeleeAttack(attackHitbox, 20, !facingRight ? Vector2.right : -Vector2.right, false, true));

    yield return new WaitForSeconds(attackCooldown);

    inAction = false;
  }
  System.Collections.IEnumerator ArmBackToForward()
  {
    inAction = true;
    
    moveForward = true;

    SetSfxPlayer(moveReadySound, attackHitbox.transform.position);

    animator.SetTrigger("ArmBackToForward");
    yield return StartCoroutine(WaitForTrigger());
    SetSfxPlayer(swingSound, attackHitbox.transform.position);
    yield return StartCoroutine(MeleeAttack(attackHitbox, 20, !facingRight ? Vector2.right : -Vector2.right, false, true));
    yield return StartCoroutine(WaitForTrigger());
    SetSfxPlayer(swingSound, attackHitbox.transform.position);
    yield return StartCoroutine(MeleeAttack(attackHitbox, 20, facingRight ? Vector2.right : -Vector2.right, false, true));

    yield return new WaitForSeconds(attackCooldown);

    inAction = false;
  }

  void ChangeAttacks()
  {
    // In phase 1, each dynamite and arm attack has a 21% chance and Laser has 16%. In phase 2 all
    // seven attacks get 1/7 each. For example, r = 0.5 picks ArmForward in phase 1 and ArmBack in
    // phase 2 (3/7 ≈ 0.43 ≤ 0.5 < 4/7).
    float r = Random.Range(0f,1f);
    if (phase == 1) {
      if (r < 0.21f) {
        subState = SubState.DynamiteAimed;
      } else if (r < 0.42f) {
        subState = SubState.DynamiteWide;
      } else if (r < 0.63f) {
        subState = SubState.ArmForward;
      } else if (r < 0.84f) {
        subState = SubState.ArmBack;
      } else {
        subState = SubState.Laser;
      }
    } else {
      if (r < 1/7f) {
        subState = SubState.DynamiteAimed;
      } else if (r < 2/7f) {
        subState = SubState.DynamiteWide;
      } else if (r < 3/7f) {
        subState = SubState.ArmForward;
      } else if (r < 4/7f) {
        subState = SubState.ArmBack;
      } else if (r < 5/7f) {
        subState = SubState.ArmForwardToBack;
      } else if (r < 6/7f) {
        subState = SubState.ArmBackToForward;
      } else {
        subState = SubState.Laser;
      }
    }
  }

  System.Collections.IEnumerator Laser()
  {
    inAction = true;

    moveForward = false;

    laserAnimator.SetTrigger("Attack");
    SpawnRedWarningEffect(laserPivot.transform);
    // LaserFollow is passed to the first trigger wait; the player position is taken after that
    // wait, so the beam aims at where the player stood then.
    yield return StartCoroutine(WaitForTrigger(LaserFollow));
    Vector3 playerFixedPosition = player.transform.position;
    yield return StartCoroutine(WaitForTrigger());
    SetSfxPlayer(laserSound, attackHitbox.transform.position);

    float clock = 0;
    bool hitAlready = false;
    // For 0.2 seconds, a ray from the pivot toward the fixed point against layer mask 128 (layer
    // 7) can deal at most one 30-damage hit.
    while (clock < 0.2f) {
      if (Physics2D.Raycast(laserPivot.transform.position, (playerFixedPosition-laserPivot.transform.position).normalized, 100, 128)) {
        if (!hitAlready) {
          player.GetHit(30, true, Vector2.zero);
          hitAlready = true;
        }
      }

      clock += Time.deltaTime;
      yield return (null);
    }

    yield return new WaitForSeconds(attackCooldown);

    inAction = false;
  }

  void LaserFollow()
  {
    // The vector points from the player to the pivot, and Atan2 turns it into a z rotation; a
    // player level with the pivot and to its left gives 0°.
    Vector2 lookDirection = (laserPivot.transform.position-player.transform.position).normalized;
    laserPivot.transform.rotation = Quaternion.Euler(0,0,Mathf.Atan2(lookDirection.y, lookDirection.x)*Mathf.Rad2Deg);
  }

  public override void Activate()
  {
    player.SetFixedCameraDistance(10);
    animator.gameObject.SetActive(true);
    // Both coroutines wait 1 second and then run side by side: one moves the body, the other plays
    // the emerge effect and sounds.
    StartCoroutine(ActivationSequenceMove());
    StartCoroutine(ActivationSequence());
  }

  System.Collections.IEnumerator ActivationSequence()
  {
    yield return new WaitForSeconds(1);
    
    Instantiate(emergeEffect, transform.position, Quaternion.identity);
    SetSfxPlayer(emergeSound, transform.position);

    yield return new WaitForSeconds(0.1f);

    SetSfxPlayer(emergeSound, transform.position);

    yield return new WaitForSeconds(0.1f);

    // The emerge sound plays three times, 0.1 seconds apart.
    SetSfxPlayer(emergeSound, transform.position);
  }

  System.Collections.IEnumerator ActivationSequenceMove()
  {
    yield return new WaitForSeconds(1);

    // Slides the body left at 7 units per second from local x 10 to 0, about 1.4 seconds, holding
    // the camera; only then does active turn on the fight logic in Update.
    while (bodyPivot.transform.localPosition.x > 0) {
      player.TakeOverCamera(transform.position+new Vector3(-3,0,0), false);
      bodyPivot.transform.position -= Vector3.right*Time.deltaTime*7;
      yield return null;
    }
    active = true;
  }

  public override void GetHitAdditional()
  {
    if (phase == 2) {
      // Hurt plays only in phase 2.
      animator.SetTrigger("Hurt");
    }
  }

  System.Collections.IEnumerator ChangePhase()
  {
    changingPhase = true;

    // Remove Clothes
    Instantiate(stripEffect, transform.position, Quaternion.identity).transform.localScale = Vector3.one*2;
    clothed = false;

    // During this 4-second pause changingPhase stops new attacks. Phase 1 ends at zero health
    // without a defeat, and defeat becomes possible only after health is refilled to 800.
    yield return new WaitForSeconds(4);
    phase = 2;
    health = healthMax;
    attackCooldown = 0.85f;
    defeatable = true;
    changingPhase = false;
  }

  public override void Defeated()
  {
    // Clearing active stops all of Update's fight logic, including scrolling and spawning.
    active = false;

    animator.SetBool("Knocked", true);
    eyeClosed = true;
    player.HideBossHealth();
    EnemyRoomSystem.currentlyPlayerIsInABossFight = false;
    StartCoroutine(FightEndSequence());
  }

  System.Collections.IEnumerator FightEndSequence()
  {
    yield return new WaitForSeconds(1);

    // Platforms break one every 0.2 seconds, each with a lone child detached first; then all floor
    // blocks go at once, and 1 second later the scene changes.
    for (int i = 0; i < allPlatforms.Count; i ++) {
      if (allPlatforms[i].transform.childCount == 1) {
        allPlatforms[i].transform.GetChild(0).parent = null;
      }
      Instantiate(destroyPlatformEffect, allPlatforms[i].transform.position, Quaternion.identity);
      Destroy(allPlatforms[i]);

      yield return new WaitForSeconds(0.2f);
    }
    for (int i = 0; i < allBlocks.Count; i ++) {
      if (allBlocks[i].transform.childCount == 1) {
        allBlocks[i].transform.GetChild(0).parent = null;
      }
      Destroy(allBlocks[i]);
    }

    yield return new WaitForSeconds(1);
    player.ChangeScene("LevelPit", new(0,30));
  }
}
