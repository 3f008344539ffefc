using UnityEngine;

/// <summary>
/// A wave sent along the ground from a hammer blow. It moves sideways in its direction, its hit
/// area reaching its height above the spawn point, hurts the player it touches once, and ends at a
/// wall or when its life time runs out.
/// </summary>
public class ShockwaveMovemnet : MonoBehaviour
{
    [SerializeField]
    private LayerMask blockLayerMask = 1 << 3;

    [SerializeField]
    private LayerMask playerLayerMask = 1 << 7;

    [SerializeField]
    private float speed = 10.0f;

    [SerializeField]
    private float width = 0.5f;

    [SerializeField]
    private float lifeTime = 2.0f;

    // Left unless SetToRight(true) is called.
    private bool toRight;

    private int damage = 25;

    private float height = 1.0f;

    private bool hitAlready;

    // Update is called once per frame
    void Update()
    {
        Vector2 direction = toRight ? Vector2.right : Vector2.left;

        Vector2 center = (Vector2)transform.position + Vector2.up * height * 0.5f;

        if (Physics2D.Raycast(center, direction, width * 0.5f + speed * Time.deltaTime, blockLayerMask))
        {
            Destroy(gameObject);

            return;
        }

        if (!hitAlready)
        {
            Collider2D collider = Physics2D.OverlapBox(center, new Vector2(width, height), 0.0f, playerLayerMask);

            if (collider)
            {
                PlayerMovement player = collider.GetComponent<PlayerMovement>();

                if (!player.IsKnocked())
                {
                    player.GetHit(damage, false, direction);

                    hitAlready = true;
                }
            }
        }

        lifeTime -= Time.deltaTime;

        if (lifeTime <= 0.0f)
        {
            Destroy(gameObject);
        }

        transform.position += (Vector3)direction * speed * Time.deltaTime;
    }

    public void SetToRight(bool toRight)
    {
        this.toRight = toRight;
    }

    public void SetDamage(int damage)
    {
        this.damage = damage;
    }

    public void SetHeight(float height)
    {
        this.height = height;
    }
}
