/*
 * A crawling enemy that falls until a box cast finds ground on layer 3, then walks along the
 * surface and turns 90 degrees when the ground runs out, so it wraps around edges. The sprite's
 * angle eases toward the body's angle. Speed is recomputed every frame: it is random while
 * off-screen and scaled on conveyor floors. Contact damage hits only a player in front of it, at
 * most once per second.
 */
using UnityEngine;

public class SlimeMovement : EnemyMovementBase
{
  [SerializeField] bool facingRightStart;
  float moveSpeed;
  float hitRange = 0.5f;
  float hitCooldown;
  /// <summary>
  /// moveSpeedActual is the base speed; moveSpeed is rebuilt from it each frame.
  /// </summary>
  float moveSpeedActual = 1.5f;
  bool falling = true;
  float graphicAngle;
  float graphicAngleTarget;
  /// <summary>
  /// A turn is allowed only after ground has been found again, so one gap gives one 90-degree turn,
  /// not one per frame.
  /// </summary>
  bool turnReady = false;

  void Start()
  {
    healthMax = 50;
    money = Random.Range(5,10);

    base.Start();
    moveSpeed = moveSpeedActual;
    facingRight = facingRightStart;
  }

  void Update()
  {
    base.Update();
    HitPlayer();

    if (falling) {
      gravitySimulated = true;
      animator.transform.eulerAngles = new(0,0,0);

      RaycastHit2D raycast = Physics2D.BoxCast(transform.position+transform.up*0.1f, Vector2.one*0.5f, 0, -transform.up, 0.1f, 1<<3);
      if (raycast) {
        currentFloor = raycast.transform.gameObject;
        falling = false;
      }
    } else {
      gravitySimulated = false;
      // Once grounded, physics movement is turned off and the position moves directly along
      // transform.right.
      moveSimulated = false;
      moveVelocity = Vector2.zero;

      if (facingRight) {
        transform.position += transform.right*moveSpeed*Time.deltaTime;

        if (!Physics2D.BoxCast(transform.position, Vector2.one*0.5f, 0, -transform.up, 0.2f, 1<<3)) {
          if (turnReady) {
            // Losing ground while facing right turns the slime -90° to wrap down around the edge;
            // facing left turns it +90°.
            transform.eulerAngles -= new Vector3(0,0,90);
            graphicAngleTarget -= 90;
            turnReady = false;
          }
        } else {
          turnReady = true;
        }
      } else {
        transform.position -= transform.right*moveSpeed*Time.deltaTime;

        if (!Physics2D.BoxCast(transform.position, Vector2.one*0.5f, 0, -transform.up, 0.2f, 1<<3)) {
          if (turnReady) {
            transform.eulerAngles += new Vector3(0,0,90);
            graphicAngleTarget += 90;
            turnReady = false;
          }
        } else {
          turnReady = true;
        }
      }

      // With t = deltaTime*30, SmoothStep eases the sprite angle toward the target over several
      // frames.
      graphicAngle = Mathf.SmoothStep(graphicAngle, graphicAngleTarget, Time.deltaTime*30);
      animator.transform.eulerAngles = new(0,0,graphicAngle);
    }


    Vector2 viewportPoint = Camera.main.WorldToViewportPoint(transform.position);
    // More than 20% outside the viewport, speed is rerolled each frame between 0.5 and 3 times the
    // base.
    if (viewportPoint.x < -0.2f || viewportPoint.x > 1.2f || viewportPoint.y < -0.2f || viewportPoint.y > 1.2f) {
      moveSpeed = moveSpeedActual * Random.Range(0.5f,3);
    } else {
      moveSpeed = moveSpeedActual;
    }

    if (currentFloor != null) {
      if (currentFloor.CompareTag("ConveyorRight")) {
        // Upside down means 170° to 190° and upright means below 10° or above 350°. For example,
        // an upright slime facing right on ConveyorLeft moves at double speed, while one facing
        // left moves at 0.75 times.
        if (170 < transform.eulerAngles.z && transform.eulerAngles.z < 190) {
          if (facingRight) moveSpeed *= 2;
          else moveSpeed *= 0.75f;
        } else if (transform.eulerAngles.z < 10 || 350 < transform.eulerAngles.z) {
          if (facingRight) moveSpeed *= 0.75f;
          else moveSpeed *= 2;
        }
      } else if (currentFloor.CompareTag("ConveyorLeft")) {
        if (170 < transform.eulerAngles.z && transform.eulerAngles.z < 190) {
          if (facingRight) moveSpeed *= 0.75f;
          else moveSpeed *= 2;
        } else if (transform.eulerAngles.z < 10 || 350 < transform.eulerAngles.z) {
          if (facingRight) moveSpeed *= 2;
          else moveSpeed *= 0.75f;
        }
      }
    }
    
    if (hitCooldown > 0) hitCooldown -= Time.deltaTime;
  }

  void LateUpdate()
  {
    base.LateUpdate();
  }

  public override void GetHitAdditional()
  {
    animator.SetTrigger("Hurt");
  }

  void HitPlayer()
  {
    if (hitCooldown <= 0) {
      Collider2D[] hit = Physics2D.OverlapCircleAll(transform.position,hitRange);
      foreach (Collider2D victim in hit)
      {
        // Only a player on the side the slime faces is hit.
        if (victim.transform.CompareTag("Player") && ((facingRight && transform.position.x < victim.transform.position.x) || (!facingRight && transform.position.x > victim.transform.position.x))) {
          DetectPlayer(victim.transform.GetComponent<PlayerMovement>());
          player.GetHit(10, false, Vector2.zero, null, true);
          hitCooldown = 1f;
        }
      }
    }
  }
}
