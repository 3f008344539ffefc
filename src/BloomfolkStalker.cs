/*
 * Boss that fights inside a rectangle marked by two corner transforms, striking with vine prefabs
 * that give a warning at the arena edges before they strike. After Activate, Update passes the
 * name and health to the player each frame and runs ControlMove to relocate the boss now and then.
 * When neither an attack nor a phase change is running, Update starts the coroutine for subState
 * and may then re-roll it. Reaching zero health in the first phase starts ChangePhase, which
 * refills health, shortens the cooldown, sets defeatable and unlocks the two cross attacks.
 * Defeated stops any move under way and lifts the boss out of the arena.
 */
using System.Collections;
using UnityEngine;

public class BloomfolkStalker : EnemyMovementBase
{
    [SerializeField]
    private GameObject vine;
    [SerializeField]
    private AudioClip attackReadySound;
    [SerializeField]
    private AudioClip swingSound;
    [SerializeField]
    private AudioClip grassSound;
    [SerializeField]
    private AudioClip strikeSound;
    [SerializeField]
    private Transform areaTopLeft;
    [SerializeField]
    private Transform areaBottomRight;
    [SerializeField]
    private BoxCollider2D slapperRightHitbox;
    [SerializeField]
    private BoxCollider2D slapperLeftHitbox;
    /// <summary>
    /// Stays 1 until ChangePhase finishes, then becomes 2; ChangeAttack picks from 3 attacks in
    /// phase 1 and from 5 in phase 2.
    /// </summary>
    private int phase = 1;
    /// <summary>
    /// The first attack after activation is always AttackRandom.
    /// </summary>
    private SubState subState = SubState.AttackRandom;
    private float attackCooldown = 1.5f;
    /// <summary>
    /// True during ChangePhase's 4-second pause; it blocks new attacks and a second ChangePhase.
    /// </summary>
    private bool changingPhase;
    /// <summary>
    /// Counts down in ControlMove; a relocation starts when it drops below zero.
    /// </summary>
    private float moveClock;
    // The Hide or MoveTo that ChangePosition is waiting on, so that Defeated can stop it.
    private Coroutine move;

    private void Start()
    {
        healthMax = 600;
        base.Start();
        player = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerMovement>();
        // Kept false through phase 1; ChangePhase sets it.
        defeatable = false;
        // The boss stays inactive, with its model hidden, until Activate is called.
        active = false;
        moveSimulated = false;
        model.gameObject.SetActive(false);
    }

    private void Update()
    {
        base.Update();
        if (active)
        {
            // Zero health in phase 1 starts the phase change; changingPhase keeps it from starting
            // again on every frame of the pause.
            if (health <= 0 && phase == 1 && !changingPhase)
            {
                StartCoroutine(ChangePhase());
            }
            player.SetBossName("BLOOMFOLK STALKER");
            player.SetBossHealth(health, healthMax);
            ControlMove();
            // Each attack coroutine sets inAction before its first yield, so the subState chosen
            // by ChangeAttack here runs only after the current attack and its cooldown end.
            if (!changingPhase && !inAction)
            {
                switch (subState)
                {
                    case SubState.AttackTargeted:
                        StartCoroutine(AttackTargeted());
                        break;
                    case SubState.AttackRandom:
                        StartCoroutine(AttackRandom());
                        break;
                    case SubState.AttackWide:
                        StartCoroutine(AttackWide());
                        break;
                    case SubState.AttackCrossWide:
                        StartCoroutine(AttackCrossWide());
                        break;
                    case SubState.AttackCrossTargeted:
                        StartCoroutine(AttackCrossTargeted());
                        break;
                    default:
                        break;
                }
                ChangeAttack();
            }
        }
    }

    /// <summary>
    /// Keeps the current attack 35% of the time. Otherwise Random.Range(0, maxRange) picks evenly
    /// among the first 3 states in phase 1 or all 5 in phase 2, so a re-roll can land on the same
    /// attack. In phase 1 each of the three has 0.65/3 ≈ 21.7%, and the current one gets the 35% on
    /// top of that.
    /// </summary>
    private void ChangeAttack()
    {
        if (Random.Range(0f, 1f) >= 0.35f)
        {
            int maxRange;
            if (phase == 1)
            {
                maxRange = 3;
            }
            else
            {
                maxRange = 5;
            }

            switch (Random.Range(0, maxRange))
            {
                default:
                    break;
                case 0:
                    subState = SubState.AttackRandom;
                    break;
                case 1:
                    subState = SubState.AttackTargeted;
                    break;
                case 2:
                    subState = SubState.AttackWide;
                    break;
                case 3:
                    subState = SubState.AttackCrossWide;
                    break;
                case 4:
                    subState = SubState.AttackCrossTargeted;
                    break;
            }

        }
    }

    private IEnumerator AttackTargeted()
    {
        inAction = true;
        // The cast maps 0 to 3 onto Up, Down, Left and Right, so each edge is equally likely.
        Direction direction = (Direction)Random.Range(0, 4);
        // Three vines 0.3 s apart from one edge, each aimed at the player's coordinate across that
        // lane at spawn time, moved off it by up to half a unit.
        for (int i = 0; i < 3; i++)
        {
            if (direction == Direction.Up || direction == Direction.Down)
            {
                StartCoroutine(VineAttack(player.transform.position.x + Random.Range(-0.5f, 0.5f), direction));
            }
            else
            {
                StartCoroutine(VineAttack(player.transform.position.y + Random.Range(-0.5f, 0.5f), direction));
            }
            yield return new WaitForSeconds(0.3f);
        }
        yield return new WaitForSeconds(attackCooldown);
        inAction = false;
    }

    private IEnumerator AttackRandom()
    {
        inAction = true;
        Direction direction = (Direction)Random.Range(0, 4);
        // Five vines 0.2 s apart at random positions spread evenly across the arena span.
        for (int i = 0; i < 5; i++)
        {
            if (direction == Direction.Up || direction == Direction.Down)
            {
                StartCoroutine(VineAttack(Random.Range(areaTopLeft.position.x, areaBottomRight.position.x), direction));
            }
            else
            {
                StartCoroutine(VineAttack(Random.Range(areaBottomRight.position.y, areaTopLeft.position.y), direction));
            }
            yield return new WaitForSeconds(0.2f);
        }
        yield return new WaitForSeconds(attackCooldown);
        inAction = false;
    }

    private IEnumerator AttackWide()
    {
        inAction = true;
        yield return StartCoroutine(AttackWideOneWay((Direction)Random.Range(0, 4)));
        yield return new WaitForSeconds(attackCooldown + 0.5f);
        inAction = false;
    }
    
    private IEnumerator AttackCrossWide()
    {
        // The second sweep starts only after the first has spawned all its vines; those vines go
        // on striking on their own timers.
        inAction = true;
        yield return StartCoroutine(AttackWideOneWay((Direction)Random.Range(0, 4)));
        yield return StartCoroutine(AttackWideOneWay((Direction)Random.Range(0, 4)));
        yield return new WaitForSeconds(attackCooldown + 0.5f);
        inAction = false;
    }

    /// <summary>
    /// Sweeps lanes 3 units apart across the whole arena from one side, starting up to 3 units
    /// beyond the edge. For an area with x from 0 to 10 and a random offset of 1, lanes fall at −1,
    /// 2, 5 and 8, spawned 0.2 s apart; horizontal lanes are spawned 0.3 s apart.
    /// </summary>
    private IEnumerator AttackWideOneWay(Direction direction)
    {
        bool positive = (Random.Range(0f, 1f) < 0.5f);
        float interval = 3f;
        float pos;
        if (direction == Direction.Up || direction == Direction.Down)
        {
            if (positive)
            {
                pos = areaTopLeft.position.x - Random.Range(0f, interval);
                while (pos < areaBottomRight.position.x)
                {
                    StartCoroutine(VineAttack(pos, direction));
                    pos += interval;
                    yield return new WaitForSeconds(0.2f);
                }
            }
            else
            {
                pos = areaBottomRight.position.x + Random.Range(0f, interval);
                while (pos > areaTopLeft.position.x)
                {
                    StartCoroutine(VineAttack(pos, direction));
                    pos -= interval;
                    yield return new WaitForSeconds(0.2f);
                }
            }
        }
        else
        {
            if (positive)
            {
                pos = areaBottomRight.position.y + Random.Range(0f, interval);
                while (pos < areaTopLeft.position.y)
                {
                    StartCoroutine(VineAttack(pos, direction));
                    pos += interval;
                    yield return new WaitForSeconds(0.3f);
                }
            }
            else
            {
                pos = areaTopLeft.position.y - Random.Range(0f, interval);
                while (pos > areaBottomRight.position.y)
                {
                    StartCoroutine(VineAttack(pos, direction));
                    pos -= interval;
                    yield return new WaitForSeconds(0.3f);
                }
            }
        }
    }

    /// <summary>
    /// Sends a vine along the player's lane, then 0.1 s later one across it at the player's
    /// position read again, so the two cross near where the player stood.
    /// </summary>
    private IEnumerator AttackCrossTargeted()
    {
        inAction = true;
        Direction direction = (Direction)Random.Range(0, 4);
        if (direction == Direction.Up || direction == Direction.Down)
        {
            StartCoroutine(VineAttack(player.transform.position.x, direction));
            yield return new WaitForSeconds(0.1f);
            if (Random.Range(0f, 1f) < 0.5f)
            {
                StartCoroutine(VineAttack(player.transform.position.y, Direction.Right));
            }
            else
            {
                StartCoroutine(VineAttack(player.transform.position.y, Direction.Left));
            }
        }
        else
        {
            StartCoroutine(VineAttack(player.transform.position.y, direction));
            yield return new WaitForSeconds(0.1f);
            if (Random.Range(0f, 1f) < 0.5f)
            {
                StartCoroutine(VineAttack(player.transform.position.x, Direction.Up));
            }
            else
            {
                StartCoroutine(VineAttack(player.transform.position.x, Direction.Down));
            }
        }
        yield return new WaitForSeconds(attackCooldown);
        inAction = false;
    }

    /// <summary>
    /// Direction names the edge the vine comes from, with the vine turned toward the opposite side.
    /// Up sits on the top edge turned 180° to point down, Down on the bottom edge pointing up, Left
    /// on the left edge pointing right and Right on the right edge pointing left.
    /// </summary>
    private IEnumerator VineAttack(float position, Direction direction)
    {
        GameObject obj = Instantiate(vine, Vector3.zero, Quaternion.identity);
        GameObject vineActual = obj.transform.GetChild(0).gameObject;
        switch (direction)
        {
            case Direction.Up:
                obj.transform.position = new Vector3(position, areaTopLeft.position.y);
                obj.transform.eulerAngles = new Vector3(0f, 0f, 180f);
                break;
            case Direction.Down:
                obj.transform.position = new Vector3(position, areaBottomRight.position.y);
                obj.transform.eulerAngles = new Vector3(0f, 0f, 0f);
                break;
            case Direction.Left:
                obj.transform.position = new Vector3(areaTopLeft.position.x, position);
                obj.transform.eulerAngles = new Vector3(0f, 0f, 270f);
                break;
            case Direction.Right:
                obj.transform.position = new Vector3(areaBottomRight.position.x, position);
                obj.transform.eulerAngles = new Vector3(0f, 0f, 90f);
                break;
            default:
                break;
        }
        // One second of warning with the grass sound before the strike.
        SetSfxPlayer(grassSound, obj.transform.position, true);
        yield return new WaitForSeconds(1f);
        SetSfxPlayer(strikeSound, obj.transform.position, true);
        Vector3 startPosition = obj.transform.position;
        float clock = 0f;
        // clock advances by 30·deltaTime, so the vine shoots out in about 1/30 s, roughly two
        // frames at 60 fps.
        while (clock < 1f)
        {
            clock += 30f * Time.deltaTime;
            vineActual.transform.localPosition = Vector3.Lerp(new Vector3(0f, -15f), new Vector3(0f, 13.5f), clock);
            yield return null;
        }
        vineActual.transform.localPosition = new Vector3(0f, 13.5f);
        Vector2 raycastDirection = Vector2.zero;
        switch (direction)
        {
            case Direction.Up:
                raycastDirection = Vector2.down;
                break;
            case Direction.Down:
                raycastDirection = Vector2.up;
                break;
            case Direction.Left:
                raycastDirection = Vector2.right;
                break;
            case Direction.Right:
                raycastDirection = Vector2.left;
                break;
            default:
                break;
        }
        // A single hit check at full extension: a circle of radius 0.5 is swept 100 units from the
        // edge across the arena against layer 7 only. A player still in the lane on this frame
        // takes 20 damage; one who has left it takes none.
        if (Physics2D.CircleCast(startPosition, 0.5f, raycastDirection, 100f, 1 << 7))
        {
            player.GetHit(20, true, raycastDirection);
        }
        // The vine stays out for 2 seconds, then pulls back over about 0.1 s and is destroyed.
        yield return new WaitForSeconds(2f);
        clock = 0f;
        while (clock < 1f)
        {
            clock += 10f * Time.deltaTime;
            vineActual.transform.localPosition = Vector3.Lerp(new Vector3(0f, 13.5f), new Vector3(0f, -15f), clock);
            yield return null;
        }
        vineActual.transform.localPosition = new Vector3(0f, -15f);
        Destroy(obj);
    }

    /// <summary>
    /// Each relocation waits 3 to 10 s, while Hide and MoveTo take about a second each, so a
    /// relocation ends before the next can start. Attacks keep running while the boss moves.
    /// Targets are kept 3 units from the sides, 4 from the bottom and 3 from the top.
    /// </summary>
    private void ControlMove()
    {
        moveClock -= Time.deltaTime;
        if(moveClock < 0)
        {
            moveClock = Random.Range(3f, 10f);
            StartCoroutine(ChangePosition(new Vector3(Random.Range(areaTopLeft.position.x + 3f, areaBottomRight.position.x - 3f), Random.Range(areaBottomRight.position.y + 4f, areaTopLeft.position.y - 3f))));
        }
    }

    private IEnumerator ChangePosition(Vector3 targetPosition)
    {
        yield return move = StartCoroutine(Hide());
        // Beaten while hiding, it stays hidden rather than dropping back into the arena.
        if (active) yield return move = StartCoroutine(MoveTo(targetPosition));
    }

    /// <summary>
    /// Teleports 30 units above the target and eases down by 3·deltaTime of the gap per frame for
    /// one second. The gap shrinks to about e^(−3) of 30, so the boss stops roughly 1.5 units above
    /// the target. Facing is set toward the arena's middle: a target left of centre faces right.
    /// </summary>
    private IEnumerator MoveTo(Vector3 targetPosition)
    {
        transform.position = targetPosition + new Vector3(0f, 30f);
        if(targetPosition.x < (areaTopLeft.position.x + areaBottomRight.position.x) * 0.5f)
        {
            facingRight = true;
        }
        else
        {
            facingRight = false;
        }
        float clock = 0f;
        while (clock < 1f)
        {
            clock += Time.deltaTime;
            transform.position = Vector3.Lerp(transform.position, targetPosition, Time.deltaTime * 3f);
            yield return null;
        }
    }

    /// <summary>
    /// Rises by easing toward a point 30 units up for one second, covering about 95% of the
    /// distance.
    /// </summary>
    private IEnumerator Hide()
    {
        Vector3 targetPosition = transform.position + new Vector3(0f, 30f);
        float clock = 0f;
        while (clock < 1f)
        {
            clock += Time.deltaTime;
            transform.position = Vector3.Lerp(transform.position, targetPosition, Time.deltaTime * 3f);
            yield return null;
        }
    }

    /// <summary>
    /// For 4 s attacks pause while relocation goes on; then phase 2 begins with health back at 600,
    /// a 1-second cooldown and defeatable set.
    /// </summary>
    private IEnumerator ChangePhase()
    {
        changingPhase = true;
        Instantiate(stripEffect, transform.position, Quaternion.identity).transform.localScale = Vector3.one * 2f;
        clothed = false;
        yield return new WaitForSeconds(4f);
        phase = 2;
        health = healthMax;
        attackCooldown = 1f;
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
        player.SetFixedCameraDistance(10);
        // The corners are detached so they stay put in the world while the boss moves; every
        // attack and move reads them.
        areaBottomRight.transform.SetParent(null);
        areaTopLeft.transform.SetParent(null);
        // Drops into the arena centre, the midpoint of the two corners.
        StartCoroutine(MoveTo(new Vector3((areaTopLeft.position.x + areaBottomRight.position.x) * 0.5f, (areaBottomRight.position.y + areaTopLeft.position.y) * 0.5f)));
        // The first move waits like the later ones, so it does not cut off this drop to the centre.
        moveClock = Random.Range(3f, 10f);
    }

    /// <summary>
    /// active is set before the first yield, so Update's fight logic begins on the next frame.
    /// </summary>
    private IEnumerator ActivationAnimation()
    {
        active = true;
        animator.SetTrigger("Activate");
        model.gameObject.SetActive(true);
        StartCoroutine(HideModelForAFrame(model.gameObject));
        yield return new WaitForSeconds(2f);
    }

    public override void Defeated()
    {
        // Hides the boss health, releases the camera distance and clears the boss-fight flag, then
        // lifts the boss away with Hide.
        active = false;
        animator.SetBool("Knocked", true);
        player.HideBossHealth();
        player.UnsetFixedCameraDistance();
        EnemyRoomSystem.currentlyPlayerIsInABossFight = false;
        // The move under way stops, so it does not pull against the Hide below.
        if (move != null) StopCoroutine(move);
        StartCoroutine(Hide());
    }

    private enum SubState
    {
        AttackTargeted,
        AttackRandom,
        AttackWide,
        AttackCrossWide,
        AttackCrossTargeted,
        Slap
    }

    private enum Direction
    {
        Up,
        Down,
        Left,
        Right
    }
}
