/*
 * Moves a bomb that falls under gravity, spins, and bounces off layer-3 surfaces until 1.5 seconds
 * after its first contact, then replaces itself with an explosion. Each frame it also checks for a
 * layer-7 collider that carries PlayerMovement. If that player's GetHit returns true, the bomb
 * counts as parried: it is knocked away from the player and its later explosion is marked as a
 * player attack. Otherwise it explodes at once.
 */
using UnityEngine;

public class BombMovement : MonoBehaviour
{

    [SerializeField]
    private GameObject explosion;

    private Vector3 velocity = Vector3.zero;

    private float gravity = 12.0f;

    /// <summary>
    /// Fuse in seconds; it only counts down once landed is true.
    /// </summary>
    private float clock = 1.5f;

    private bool landed = false;

    private float rotationVelocity;

    private bool parried;

    // Start is called before the first frame update
    void Start()
    {
        rotationVelocity = Random.Range(-100.0f, 100.0f);
    }

    // Update is called once per frame
    private void Update()
    {
        if (landed)
        {
            clock -= Time.deltaTime;

            if (clock <= 0.0f)
            {
                ExplosionMovement instance = Instantiate(explosion, transform.position, Quaternion.identity).GetComponent<ExplosionMovement>();

                if (parried)
                {
                    instance.SetPlayerAttack();
                }

                Destroy(gameObject);
                // Destroy takes effect at the end of the frame, so the touch check below must not
                // explode the bomb a second time.
                return;
            }
        }

        // Casts along this frame's travel, so a fast bomb finds the surface before moving past it.
        RaycastHit2D hitBelow = Physics2D.CircleCast(transform.position, 0.2f, velocity.normalized, velocity.magnitude * Time.deltaTime, 1 << 3);
        
        if (hitBelow)
        {
            landed = true;

            // Bounces with half the speed, for example (0, -4) against flat ground with normal (0,
            // 1) becomes (0, 2).
            velocity = Vector3.Reflect(velocity, hitBelow.normal) * 0.5f;
        }

        if (!parried)
        {
            Collider2D collider = Physics2D.OverlapCircle(transform.position, 0.2f, 1 << 7);

            if (collider)
            {
                PlayerMovement player = collider.GetComponent<PlayerMovement>();

                if (!player.IsKnocked())
                {
                    // A true result is treated as a parry; a false one detonates the bomb
                    // immediately.
                    if (player.GetHit(5, false, Vector2.zero, null, true))
                    {
                        parried = true;
                        // Marking it landed starts the fuse, so a parried bomb explodes 1.5
                        // seconds after the parry unless it was already counting.
                        landed = true;

                        // Knocks the bomb away from the player, for example left and upward when
                        // it is left of the player.
                        if (transform.position.x < player.transform.position.x)
                        {
                            velocity = new Vector3(-5.0f, 3.0f);
                        }
                        else
                        {
                            velocity = new Vector3(5.0f, 3.0f);
                        }
                    }
                    else
                    {
                        Instantiate(explosion, transform.position, Quaternion.identity);

                        Destroy(gameObject);
                    }
                }
            }
        }

        // Velocity is updated before position, so after 0.5 seconds of free fall the bomb moves
        // down at about 6 units per second.
        velocity += Vector3.down * gravity * Time.deltaTime;

        transform.position += velocity * Time.deltaTime;

        transform.eulerAngles += new Vector3(0.0f, 0.0f, rotationVelocity * Time.deltaTime);
    }

    /// <summary>
    /// The Vector2 becomes a Vector3 with z set to 0, and the result replaces the current velocity.
    /// </summary>
    public void SetVelocity(Vector2 velocity)
    {
        this.velocity = velocity;
    }
}
