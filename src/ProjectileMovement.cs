using UnityEngine;

/// <summary>
/// A thrown or fired shot (bullet, stone, knife, spear, dynamite). It flies at its velocity, pulled
/// down by its gravity (0 for straight shots), hurts the first player it touches and ends there or
/// on ground. A shot given an activation time turns toward the player at its speed once that time
/// has passed.
/// </summary>
public class ProjectileMovement : MonoBehaviour
{
    [SerializeField]
    private LayerMask blockLayerMask = 1 << 3;

    [SerializeField]
    private LayerMask playerLayerMask = 1 << 7;

    [SerializeField]
    private float hitRadius = 0.2f;

    // Thrown objects need the thrower's gravity: GoblinMaleMovement, IlluvianMale and RockPiercer aim
    // their throws with it.
    [SerializeField]
    private float gravity = 0.0f;

    private Vector2 velocity = Vector2.zero;

    private int damage = 10;

    private float speed;

    private float activationTime;

    private bool waitingForActivation;

    // Update is called once per frame
    void Update()
    {
        if (waitingForActivation)
        {
            activationTime -= Time.deltaTime;

            // Aims once at where the player is now, at the speed set by SetSpeed, then flies
            // straight.
            if (activationTime <= 0.0f)
            {
                waitingForActivation = false;

                Transform target = GameObject.FindGameObjectWithTag("Player").transform;

                velocity = (target.position - transform.position).normalized * speed;
            }
        }

        Collider2D collider = Physics2D.OverlapCircle(transform.position, hitRadius, playerLayerMask);

        if (collider)
        {
            PlayerMovement player = collider.GetComponent<PlayerMovement>();

            // A knocked player is skipped, as bombs do, so the shot flies on.
            if (!player.IsKnocked())
            {
                player.GetHit(damage, false, velocity.normalized);

                Destroy(gameObject);

                return;
            }
        }

        // Casts along this frame's travel before moving, so a fast shot cannot pass through ground
        // between frames.
        if (Physics2D.CircleCast(transform.position, hitRadius, velocity.normalized, velocity.magnitude * Time.deltaTime, blockLayerMask))
        {
            Destroy(gameObject);

            return;
        }

        velocity += Vector2.down * gravity * Time.deltaTime;

        transform.position += (Vector3)velocity * Time.deltaTime;
    }

    public void SetVelocity(Vector2 velocity)
    {
        this.velocity = velocity;
    }

    public void SetDamage(int damage)
    {
        this.damage = damage;
    }

    public void SetSpeed(float speed)
    {
        this.speed = speed;
    }

    public void SetActivationTime(float activationTime)
    {
        this.activationTime = activationTime;

        waitingForActivation = true;
    }
}
