/*
 * Moves a knocked-down body with hand-written physics. Each frame it lifts the body out of floor
 * colliders, stops horizontal motion at non-Platform walls, and applies friction on the floor or
 * gravity in the air. It then moves the body by its velocity. With falloff set, the body skips
 * floors and walls, spins, and is destroyed after five seconds.
 */
using UnityEngine;

public class EnemyKnockedMovement : MonoBehaviour
{
    /// <summary>
    /// Recomputed every Update. While true, downward velocity is zeroed and friction applies
    /// instead of gravity.
    /// </summary>
    protected bool onFloor;
    protected Vector2 velocity = Vector2.zero;
    private float colliderWidth;
    private float colliderHeight;
    /// <summary>
    /// Probes span 70% of the collider's width or height, keeping floor and wall probes off the
    /// corners.
    /// </summary>
    private float colliderCornerRounding = 0.7f;
    [SerializeField] private bool falloff;
    private Vector3 colliderOffset;
    /// <summary>
    /// Friction is 5 per second on the floor; gravity is 18 units per second squared in the air.
    /// </summary>
    private float friction = 5;
    private float gravity = 18;
    private Vector3 originalLocalScale;

    void Start()
    {
        // Facing is set once from velocity here. SetVelocity has to be called right after
        // Instantiate, before Start runs, for the body to face the launch direction; zero or
        // negative x flips it.
        originalLocalScale = transform.localScale;
        BoxCollider2D collider = GetComponent<BoxCollider2D>();
        colliderWidth = collider.size.x;
        colliderHeight = collider.size.y;
        colliderOffset = collider.offset;

        if (velocity.x > 0)
        {
            transform.localScale = new Vector3(originalLocalScale.x, originalLocalScale.y, originalLocalScale.z);
        } else
        {
            transform.localScale = new Vector3(-originalLocalScale.x, originalLocalScale.y, originalLocalScale.z);
        }

        if (falloff)
        {
            Destroy(gameObject, 5.0f);
        }
    }

    void Update()
    {
        if (falloff)
        {
            onFloor = false;
            transform.eulerAngles += new Vector3(0, 0, Time.deltaTime * 300);
        }
        else
        {

            // Zero-height box along the bottom edge with mask 8. On a hit, the body is lifted in
            // 0.002 steps until the same box at 0.49 of the height clears, pushing it out of the
            // floor it sank into.
            if (Physics2D.OverlapBox(transform.position - transform.up * colliderHeight * 0.5f + colliderOffset, new Vector2(colliderWidth * colliderCornerRounding, 0), 0, 8) != null)
            {
                onFloor = true;
                while (Physics2D.OverlapBox(transform.position - transform.up * colliderHeight * 0.49f + colliderOffset, new Vector2(colliderWidth * colliderCornerRounding, 0), 0, 8))
                {
                    transform.position += transform.up * 0.002f;
                }
            }
            else
            {
                onFloor = false;
            }
        }

        Collider2D wall;
        // A falloff body passes through walls as well.
        if (velocity.x > 0 && !falloff)
        {
            // Zero-width box just past the leading edge by this frame's movement. Anything not
            // tagged Platform stops horizontal motion, so Platform colliders can be passed
            // sideways.
            wall = Physics2D.OverlapBox(transform.position + transform.right * (colliderWidth * 0.5f + velocity.x * Time.deltaTime + colliderOffset.x), new Vector2(0, colliderHeight * colliderCornerRounding), 0, 8);
            if (wall && !wall.transform.CompareTag("Platform"))
            {
                velocity.x = 0;
            }
        } else if (velocity.x < 0 && !falloff)
        {
            wall = Physics2D.OverlapBox(transform.position - transform.right * (colliderWidth * 0.5f - velocity.x * Time.deltaTime - colliderOffset.x), new Vector2(0, colliderHeight * colliderCornerRounding), 0, 8);
            if (wall && !wall.transform.CompareTag("Platform"))
            {
                velocity.x = 0;
            }
        }

        if (onFloor)
        {
            if (velocity.y < 0)
            {
                velocity.y = 0;
            }

            // Mathf.Max keeps the factor from going negative when a frame is longer than 0.2 s. At
            // 60 fps, velocity.x is multiplied by about 0.917 each frame.
            velocity.x *= Mathf.Max(0, 1 - friction * Time.deltaTime);
        }
        else
        {
            velocity.y -= gravity * Time.deltaTime;
        }

        transform.position += (Vector3)velocity * Time.deltaTime;
    }

    public void SetVelocity(Vector2 velocity)
    {
        this.velocity = velocity;
    }
}
