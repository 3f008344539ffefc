using UnityEngine;

/// <summary>
/// Animates a spawned slash effect by scaling its transform each frame according to effectType,
/// then destroys the object once its clock passes 1. The clock speed sets each effect's lifetime.
/// </summary>
public class SlashEffect : MonoBehaviour
{
    [SerializeField] private int effectType;
    private float clock;

    private void Start()
    {
        // Starting at -1 gives type 4 a two-phase life: clock climbs from -1 to 1 at 7 per second,
        // lasting about 0.29 s.
        if(effectType == 4)
        {
            clock = -1f;
        }
    }

    private void Update()
    {
        if (effectType == 0)
        {
            clock += Time.deltaTime * 10f;
            // Clock reaches 1 in 0.1 s, so x shrinks from 1 to 0.75 and y from 1 to 0.5.
            transform.localScale = new Vector3(1f - clock * 0.25f, 1f - clock * 0.5f, 1f);
            if (clock > 1f)
            {
                Destroy(gameObject);
            }
        }
        else if (effectType == 1)
        {
            clock += Time.deltaTime * 8f;
            transform.localScale = new Vector3(0.5f + clock, 2f + clock * 2f, 1f);
            if (clock > 1f)
            {
                Destroy(gameObject);
            }
        }
        else if (effectType == 2)
        {
            clock += Time.deltaTime * 3f;
            transform.localScale = new Vector3(3.5f - clock * 2f, 3.5f - clock * 2f, 1f);
            if (clock > 1f)
            {
                Destroy(gameObject);
            }
        }
        else if (effectType == 3)
        {
            clock += Time.deltaTime * 7f;
            transform.localScale = new Vector3(2.5f + clock * 2f, 2.5f + clock * 2f, 1f);
            if (clock > 1f)
            {
                Destroy(gameObject);
            }
        }
        else if (effectType == 4)
        {
            clock += Time.deltaTime * 7f;
            if (clock < 0f)
            {
                // Subtracting a negative clock shrinks the scale from 4.5 at clock -1 to 2.5 at 0,
                // and the else branch then grows it back to 4.5 at clock 1.
                transform.localScale = new Vector3(2.5f - clock * 2f, 2.5f - clock * 2f, 1f);
            }
            else
            {
                transform.localScale = new Vector3(2.5f + clock * 2f, 2.5f + clock * 2f, 1f);
            }
            if (clock > 1f)
            {
                Destroy(gameObject);
            }
        }
        else if (effectType == 5)
        {
            // Type 5 only times out, about 0.05 s, without touching the scale.
            clock += Time.deltaTime * 20f;
            if (clock > 1f)
            {
                Destroy(gameObject);
            }
        }
    }
}
