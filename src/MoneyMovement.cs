/*
 * Moves a dropped money pickup. It launches with a random velocity, then falls, bounces and slides
 * off surfaces found by point checks, and once Follow has bound a player it steers toward that
 * player instead. clock starts between -0.5 and 0, so steering and IsObtainable both wait 0.5 to 1
 * s after spawn. GetValue hands over the amount and hides and removes the object.
 */
using System;
using UnityEngine;

public class MoneyMovement : MonoBehaviour
{
    [SerializeField] TrailRenderer trailRenderer;
    [SerializeField] SpriteRenderer spriteRenderer;
    [SerializeField] ParticleSystem effectParticleSystem;
    private bool following = false;
    private PlayerMovement player;
    private Vector2 velocity = Vector2.zero;
    private Vector2 wishSpeed = Vector2.zero;
    private float gravity = 12f;
    private float friction = 3f;
    private int value = 1;
    private float clock;
    // Start is called before the first frame update
    void Start()
    {
        velocity = new Vector2(UnityEngine.Random.Range(-10f, 10f), UnityEngine.Random.Range(5f, 10f));
        clock = UnityEngine.Random.Range(-0.5f, 0f);
    }

    // Update is called once per frame
    void Update()
    {
        clock += Time.deltaTime;
        if (following && clock > 0.5f)
        {
            // Target velocity is 15 units per second toward the player; the zero check skips
            // steering when the coin sits exactly on the player.
            wishSpeed = (player.transform.position - transform.position).normalized * 15f;
            if (wishSpeed != Vector2.zero)
            {
                // Only the part of the velocity that is short of 15 along the target direction is
                // added, at most 150×deltaTime per frame (2.5 at 60 fps), so the speed toward the
                // player never goes above 15.
                float currentSpeed = Vector2.Dot(velocity, wishSpeed.normalized);
                float addSpeed = wishSpeed.magnitude - currentSpeed;
                if (addSpeed > 0f)
                {
                    float accelSpeed = 10f * Time.deltaTime * wishSpeed.magnitude;
                    if (accelSpeed > addSpeed)
                    {
                        accelSpeed = addSpeed;
                    }
                    velocity += wishSpeed.normalized * accelSpeed;
                }
            }
            // Damping of 3 per second keeps the coin from orbiting the player, and the clamp at
            // zero stops it reversing on a long frame.
            velocity *= Mathf.Max(0f, 1f - (3f * Time.deltaTime));
        }
        else
        {
            // Ground is found by testing a point 0.1 below the coin with 8 passed as the layer
            // mask; the side tests below work the same way.
            if (Physics2D.OverlapPoint(transform.position + (Vector3.down * 0.1f), 8))
            {
                // Bounce when falling faster than 0.1: -5 becomes 3.5 upward.
                if (velocity.y < -0.1f)
                {
                    velocity.y *= -0.7f;
                }
                else if (velocity.y <= 0f)
                {
                    // A slow fall settles the coin and raises friction from 3 to 10, so it stops
                    // sliding sooner.
                    velocity.y = 0f;
                    friction = 10f;
                }
            }
            else
            {
                velocity.y -= gravity * Time.deltaTime;
            }
            // A wall contact flips the horizontal velocity only when the coin is moving into that
            // wall, so it can't stick flipping back and forth.
            if (Physics2D.OverlapPoint(transform.position + (Vector3.right * 0.1f), 8))
            {
                if (velocity.x > 0f)
                {
                    velocity.x *= -1f;
                }
            }
            if (Physics2D.OverlapPoint(transform.position + (Vector3.left * 0.1f), 8))
            {
                if (velocity.x < 0f)
                {
                    velocity.x *= -1f;
                }
            }

            // Horizontal speed fades by friction per second, clamped so it can't turn negative on
            // a long frame.
            velocity.x *= Mathf.Max(0f, 1f - (friction * Time.deltaTime));
        }

        transform.position += (Vector3)velocity * Time.deltaTime;
    }

    public void SetValue(int value)
    {
        this.value = value;
    }

    public int GetValue()
    {
        // Collecting hides the coin and stops its effects at once, but the object is destroyed
        // only after a second.
        trailRenderer.emitting = false;
        spriteRenderer.enabled = false;
        effectParticleSystem.Stop();
        gameObject.layer = 1;
        Destroy(gameObject, 1f);
        return value;
    }

    public void Follow(PlayerMovement player)
    {
        // Only the first call binds a player; later calls are ignored.
        if (!following)
        {
            following = true;
            this.player = player;
        }
    }

    public bool IsObtainable()
    {
        return (following && clock > 0.5f);
    }
}
