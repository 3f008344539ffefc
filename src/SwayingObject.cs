/*
 * Swings the object about Z as a damped spring pushed by Perlin-noise wind, and touchable ones get
 * kicked when the player passes. Each frame updates velocity, then angle, then rotation.
 */
using UnityEngine;

public class SwayingObject : MonoBehaviour
{
    float damping = 2;
    float stiffness = 35;

    [SerializeField]
    bool touchable;

    float windStrength = 250;
    float windFrequency = 1;


    float angle;
    float angleVelocity;

    float cooldown = 0;
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Noise is sampled with a position offset so neighbouring objects sway out of phase, and
        // subtracting 0.5 centres the push around zero.
        angleVelocity += (Mathf.PerlinNoise(Time.time * windFrequency + transform.position.x * 0.08f, transform.position.y * 0.08f) - 0.5f)  * windStrength * Time.deltaTime;
        // With angle 1 and velocity 0, acceleration is -35 per second, pulling back toward rest.
        angleVelocity -= (angle * stiffness + angleVelocity * damping) * Time.deltaTime;
        angle += angleVelocity * Time.deltaTime;
        transform.eulerAngles = new Vector3(0, 0, angle);

        if (touchable)
        {
            if (cooldown <= 0)
            {
                // Mask 1 << 7 checks only layer 7.
                Collider2D playerCollider = Physics2D.OverlapCircle(transform.position, .5f, 1 << 7);

                if (playerCollider != null)
                {
                    Vector2 velocity = playerCollider.GetComponent<PlayerMovement>().GetVelocity();

                    // Speeds between -1 and 1 cause no kick and start no cooldown.
                    if (velocity.x > 1)
                    {
                        angleVelocity -= Random.Range(70f, 80);
                        cooldown = 1;
                    }

                    if (velocity.x < -1)
                    {
                        angleVelocity += Random.Range(70f, 80);
                        cooldown = 1;
                    }
                }
            }
            else
            {
                cooldown -= Time.deltaTime;
            }
        }
    }

   public void SetVelocity(float angleVelocity)
    {
        this.angleVelocity = angleVelocity;
    }
}
