/*
 * Animates an explosion that grows in, flickers its spark and flame transforms, and damages
 * whatever is in its radius. It sounds repeatedly for 2 seconds, then shrinks away and destroys
 * itself. The size field links the coroutines to Update: Appear and Disappear change it, and the
 * flicker step applies it to the transform scale, which also sets the hit radius. SetPlayerAttack
 * switches the target from the player on layer 7 to enemies on layer 6, at half damage.
 */
using System.Collections;
using UnityEngine;

public class ExplosionMovement : MonoBehaviour
{
    [SerializeField]
    private Transform[] sparkPivots;

    [SerializeField]
    private Transform explosion1;

    [SerializeField]
    private Transform explosion2;

    [SerializeField]
    private AudioClip explosionSound;

    [SerializeField]
    private GameObject sfxPlayer;

    private float sparkClock;

    private float explosionClock;

    private float size = 0.3f;

    private int damage = 30;

    private float sizeTarget;

    private float clock = 2.0f;

    private float hitClock;

    private bool destroyed = false;

    private float soundClock;

    private bool playerAttack;

    // Start is called before the first frame update
    void Start()
    {
        // The serialized starting size becomes the goal and the explosion starts from zero; Appear
        // raises size by 2 per second, so 0.3 is reached in about 0.15 seconds and may slightly
        // overshoot.
        sizeTarget = size;
        size = 0.0f;

        StartCoroutine(Appear());
    }

    // Update is called once per frame
    void Update()
    {
        sparkClock -= Time.deltaTime;

        if (sparkClock <= 0.0f)
        {
            sparkClock = Random.Range(0.01f, 0.02f);

            // Only one randomly chosen pivot changes on each tick, every 0.01 to 0.02 seconds.
            int index = Random.Range(0, sparkPivots.Length);

            sparkPivots[index].localScale = Vector3.one * Random.Range(0.9f, 1.1f);

            sparkPivots[index].rotation = Quaternion.Euler(0.0f, 0.0f, Random.Range(0.0f, 360.0f));
        }

        explosionClock -= Time.deltaTime;

        if (explosionClock <= 0.0f)
        {
            explosionClock = Random.Range(0.01f, 0.02f);

            // This is the only place size reaches the transform, so the hit radius changes only on
            // these ticks.
            transform.localScale = Vector3.one * size * Random.Range(0.95f, 1.05f);

            explosion1.localScale = Vector3.one * Random.Range(0.95f, 1.05f);

            explosion2.localScale = Vector3.one * Random.Range(0.95f, 1.05f);
        }

        hitClock -= Time.deltaTime;

        if (hitClock <= 0.0f)
        {
            if (playerAttack)
            {
                // At full size 0.3 the radius is about 6.4 × 0.3 = 1.92 units; only one
                // overlapping collider is used.
                Collider2D collider = Physics2D.OverlapCircle(transform.position, 6.4f * transform.localScale.x, 1 << 6);

                if (collider != null)
                {
                    // The timer resets only after a hit, so the check runs every frame until it
                    // finds a target, then waits 1 second.
                    hitClock = 1.0f;

                    // Integer division gives 15 from 30; the bool is true when the explosion is
                    // left of the enemy.
                    collider.GetComponent<EnemyMovementBase>().GetHit(damage / 2, (transform.position.x < collider.transform.position.x), PlayerAttackType.NormalAttack);
                }
            }
            else
            {
                Collider2D collider = Physics2D.OverlapCircle(transform.position, 6.4f * transform.localScale.x, 1 << 7);

                if (collider != null)
                {
                    hitClock = 1.0f;

                    PlayerMovement player = collider.GetComponent<PlayerMovement>();

                    if (!player.IsKnocked())
                    {
                        // A knocked-down player takes no damage, but the 1-second wait above still
                        // applies.
                        player.GetHit(damage, true, Vector2.zero, null, false);
                    }
                }
            }
        }

        if (!destroyed)
        {
            clock -= Time.deltaTime;

            if (clock <= 0.0f)
            {
                // Set so the fade coroutine starts once; it also stops the sound loop while the
                // explosion shrinks.
                destroyed = true;

                StartCoroutine(Disappear());
            }

            // soundClock starts at 0, so the first sound plays right away, then about every 0.15
            // seconds, roughly 13 times in 2 seconds.
            if (soundClock <= 0.0f)
            {
                soundClock = 0.15f;

                SfxAudioPlayer sound = Instantiate(sfxPlayer, transform.position, Quaternion.identity).GetComponent<SfxAudioPlayer>();

                sound.SetAudioClip(explosionSound, true);
            }
            else
            {
                soundClock -= Time.deltaTime;
            }
        }
    }

    private IEnumerator Appear()
    {
        while (size < sizeTarget)
        {
            size += Time.deltaTime * 2f;

            yield return null;
        }
    }

    private IEnumerator Disappear()
    {
        while (size > 0.0f)
        {
            // Shrinks by 1 per second, so a 0.3 explosion takes about 0.3 seconds, keeping a
            // shrinking hit radius meanwhile.
            size -= Time.deltaTime;

            yield return null;
        }
        
        Destroy(gameObject);

    }

    /// <summary>
    /// The flag is read only in Update, so setting it right after Instantiate, before the first
    /// frame, takes effect for every hit.
    /// </summary>
    public void SetPlayerAttack()
    {
        playerAttack = true;
    }
}
