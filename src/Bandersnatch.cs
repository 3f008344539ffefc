/*
 * Runs a two-phase boss fight. Start hides the model and shadows and detaches them from the boss.
 * Activate reveals the model and fades the shadows in. While active, Update sends name and health
 * to the player, makes the shadow overlay and hands follow the player, and starts the coroutine
 * for the current attack whenever none is running. Slash and Tail hold inAction until their
 * cooldown ends. At zero health in phase 1, ChangePhase refills health and shortens the cooldown.
 * Defeated ends the fight and fades the shadows out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Bandersnatch : EnemyMovementBase
{
  [SerializeField] private SpriteRenderer shadowOverlay;
  [SerializeField] private SpriteRenderer shadowBack;

  [SerializeField] private GameObject clawEffect;
  [SerializeField] private GameObject shineEffect;
  [SerializeField] private GameObject tailSlashEffect;

  [SerializeField] private GameObject handLeft;
  [SerializeField] private Animator handLeftAnimator;
  [SerializeField] private GameObject handRight;
  [SerializeField] private Animator handRightAnimator;
  [SerializeField] private GameObject tail;
  [SerializeField] private Animator tailAnimator;

  [SerializeField] private AudioClip attackReadySound;
  [SerializeField] private AudioClip swingSound;
  [SerializeField] private AudioClip anticipationSound;
  [SerializeField] private AudioClip strikeSound;

  [SerializeField] private Transform areaTopLeft;
  [SerializeField] private Transform areaBottomRight;

  /// <summary>
  /// subState starts at its default, Slash, so the first attack is always a slash.
  /// </summary>
  private enum SubState {Slash, Tail};
  private SubState subState;

  private int phase = 1;
  /// <summary>
  /// This is the wait after each attack's strike: 1.5 seconds in phase 1 and 1 second once
  /// ChangePhase runs.
  /// </summary>
  private float attackCooldown = 1.5f;

  private bool changingPhase = false;

  private float moveClock = 0f;

  private void Start()
  {
    healthMax = 600;
    base.Start();

    player = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerMovement>();

    defeatable = false;
    active = false;
    moveSimulated = false;

    // Unparented, the shadows and the two area markers keep their world positions instead of
    // moving with the boss.
    shadowOverlay.transform.parent = null;
    shadowBack.transform.parent = null;
    areaTopLeft.transform.parent = null;
    areaBottomRight.transform.parent = null;
    shadowOverlay.color = new Color(0, 0, 0, 0);
    shadowBack.color = new Color(0, 0, 0, 0);
    model.gameObject.SetActive(false);
  }

  private void Update()
  {
    base.Update();
    if (active) 
    {
        // The changingPhase check stops a new coroutine from starting each frame during the
        // 4-second wait. After that, phase is 2 and this branch never fires again.
        if (health <= 0 && phase == 1 && !changingPhase)
        {
            StartCoroutine(ChangePhase());
        }

        player.SetBossName("BANDERSNATCH");
        player.SetBossHealth(health, healthMax);
        MoveShadowOverlay();
        MoveHands();
        // inAction stays true through wind-up and cooldown, so only one attack runs at a time.
        // ChangeAttack picks the next attack as soon as this one starts.
        if (!changingPhase && !inAction)
        {
            switch (subState)
            {
            case SubState.Slash:
                StartCoroutine(Slash());
                break;
            case SubState.Tail:
                StartCoroutine(Tail());
                break;
            }
            ChangeAttack();
        }
    }
  }

  private void ChangeAttack()
  {
    // With a roll below 0.35, the current attack repeats. Otherwise the integer Range excludes its
    // maximum, so phase 1 picks from 0 to 2 and phase 2 from 0 to 4. Only 0 (Slash) and 1 (Tail)
    // change subState. For example, a roll of 0.6 followed by choice 3 in phase 2 keeps the same
    // attack.
    if (Random.Range(0f, 1f) >= 0.35f)
    {
        int choice;
        if (phase == 1)
        {
            choice = Random.Range(0, 3);
        } else {
            choice = Random.Range(0, 5);
        }
        switch (choice)
        {
            case 0:
            subState = SubState.Slash;
            break;
            case 1:
            subState = SubState.Tail;
            break;
        }
    }
  }

  private IEnumerator Slash()
  {
    inAction = true;
    // Each hand has an even chance. The left hand knocks the player right and the right hand
    // knocks them left. The claw and the 25 damage land wherever the player is after the
    // 0.5-second wind-up.
    if (Random.Range(0f, 1f) < 0.5f)
    {
        handLeftAnimator.SetTrigger("ArmAttack");
        Instantiate(shineEffect, handLeft.transform.position, Quaternion.Euler(0f, 0f, Random.Range(-30f, 30f)), handLeft.transform);
        SetSfxPlayer(anticipationSound, handLeft.transform.position);
        yield return new WaitForSeconds(0.5f);
        Instantiate(clawEffect, player.transform.position, Quaternion.identity);
        SetSfxPlayer(swingSound, player.transform.position);
        player.GetHit(25, true, Vector2.right);
    } else {
        handRightAnimator.SetTrigger("ArmAttack");
        Instantiate(shineEffect, handRight.transform.position, Quaternion.Euler(0f, 0f, Random.Range(-30f, 30f)), handRight.transform);
        SetSfxPlayer(anticipationSound, handRight.transform.position);
        yield return new WaitForSeconds(0.5f);
        GameObject clawObject = Instantiate(clawEffect, player.transform.position, Quaternion.identity);
        // Negating the x scale mirrors the claw so it faces the other way for the right hand.
        clawObject.transform.localScale = new Vector3(-clawObject.transform.localScale.x, clawObject.transform.localScale.y, clawObject.transform.localScale.z);
        SetSfxPlayer(swingSound, player.transform.position);
        player.GetHit(25, true, Vector2.left);
    }

    yield return new WaitForSeconds(attackCooldown);
    inAction = false;
  }

  private IEnumerator Tail()
  {
    inAction = true;
    animator.SetTrigger("Hide");
    yield return new WaitForSeconds(0.5f);

    // TailUp strikes 3 units above the bottom marker and TailDown strikes 1 unit above it. The
    // cast starts 2 units left of the player, has radius 0.5 and sweeps 5 units right. It hits
    // only if a collider in mask 128 lies in that band at the chosen height.
    if (Random.Range(0f, 1f) < 0.5f)
    {
        tailAnimator.SetTrigger("TailUp");
        Instantiate(shineEffect, tail.transform.position, Quaternion.Euler(0f, 0f, Random.Range(-30f, 30f)), tail.transform);
        SetSfxPlayer(anticipationSound, tail.transform.position);
        yield return new WaitForSeconds(0.75f);

        Instantiate(tailSlashEffect, new Vector3(player.transform.position.x, areaBottomRight.transform.position.y + 3), Quaternion.identity);
        SetSfxPlayer(swingSound, player.transform.position);
        if (Physics2D.CircleCast(new Vector3(player.transform.position.x - 2, areaBottomRight.transform.position.y + 3), 0.5f, Vector3.right, 5, 128))
        {
            player.GetHit(25, true, Vector2.right);
        }

    } else {

        tailAnimator.SetTrigger("TailDown");
        Instantiate(shineEffect, tail.transform.position, Quaternion.Euler(0f, 0f, Random.Range(-30f, 30f)), tail.transform);
        SetSfxPlayer(anticipationSound, tail.transform.position);
        yield return new WaitForSeconds(0.75f);

        Instantiate(tailSlashEffect, new Vector3(player.transform.position.x, areaBottomRight.transform.position.y + 1), Quaternion.identity);
        SetSfxPlayer(swingSound, player.transform.position);
        if (Physics2D.CircleCast(new Vector3(player.transform.position.x - 2, areaBottomRight.transform.position.y + 1), 0.5f, Vector3.right, 5, 128))
        {
            player.GetHit(25, true, Vector2.right);
        }
    }

    // Head undoes the Hide trigger set before the wind-up.
    animator.SetTrigger("Head");
    yield return new WaitForSeconds(attackCooldown);
    inAction = false;
  }

  private void MoveHands()
  {
    // The blend factor is deltaTime × 5, so at 60 fps each hand covers about 8% of the remaining
    // gap per frame. Lerp clamps the factor, so on frames longer than 0.2 s the hands snap to
    // their targets.
    handLeft.transform.position = Vector3.Lerp(handLeft.transform.position, player.transform.position + new Vector3(-5, 4, 0), Time.deltaTime * 5);
    handRight.transform.position = Vector3.Lerp(handRight.transform.position, player.transform.position + new Vector3(5, 4, 0), Time.deltaTime * 5);
  }

  private void MoveShadowOverlay()
  {
    shadowOverlay.transform.position = player.transform.position;
  }

  private IEnumerator ShowShadow()
  {
    // Opacity rises by deltaTime each frame, so the fade takes about one second. The final
    // assignment sets exactly 1, since the last step can overshoot.
    float opacity = 0f;
    while (opacity < 1)
    {
        opacity += Time.deltaTime;
        shadowOverlay.color = new Color(0, 0, 0, opacity);
        shadowBack.color = new Color(0, 0, 0, opacity);
        yield return null;
    }

    shadowOverlay.color = new Color(0, 0, 0, 1);
    shadowBack.color = new Color(0, 0, 0, 1);
  }

  private IEnumerator HideShadow()
  {
    // This mirrors ShowShadow: after about one second the final assignment sets alpha to exactly
    // 0.
    float opacity = 1;
    while (opacity > 0)
    {
        opacity -= Time.deltaTime;
        shadowOverlay.color = new Color(0, 0, 0, opacity);
        shadowBack.color = new Color(0, 0, 0, opacity);
        yield return null;
    }

    shadowOverlay.color = new Color(0, 0, 0, 0);
    shadowBack.color = new Color(0, 0, 0, 0);
  }

  private IEnumerator ChangePhase()
  {
    changingPhase = true;
    // The base strip effect is spawned at twice its normal size.
    Instantiate(stripEffect, transform.position, Quaternion.identity).transform.localScale = Vector3.one * 2;

    clothed = false;

    // Update skips attacks while changingPhase is true, so the boss stays idle for these 4
    // seconds.
    yield return new WaitForSeconds(4);

    phase = 2;
    health = healthMax;
    attackCooldown = 1;
    defeatable = true;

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
    // The camera distance stays fixed at 10 until Defeated unsets it.
    player.SetFixedCameraDistance(10);
    areaBottomRight.transform.SetParent(null);
    areaTopLeft.transform.SetParent(null);

    animator.SetTrigger("Head");
    StartCoroutine(ShowShadow());
  }

  private IEnumerator ActivationAnimation()
  {
    // active is set before the 2-second wait, so Update starts attacking without waiting for the
    // activation animation.
    active = true;
    animator.SetTrigger("Activate");
    model.gameObject.SetActive(true);
    StartCoroutine(HideModelForAFrame(model.gameObject));
    yield return new WaitForSeconds(2);
    // then Update will handle the boss stuff
  }

  public override void Defeated()
  {
    active = false;
    animator.SetBool("Knocked", true);
    player.HideBossHealth();
    player.UnsetFixedCameraDistance();
    // The static flag is cleared so the room system sees the boss fight as over.
    EnemyRoomSystem.currentlyPlayerIsInABossFight = false;
    StartCoroutine(HideShadow());
  }
}
