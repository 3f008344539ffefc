/*
 * On GetBroken, removes the collider, may switch to a random broken sprite, and spawns a break
 * effect.
 */
using UnityEngine;

public class BreakableBackgroundObjectMovement : MonoBehaviour
{
    [SerializeField] private Sprite[] brokenSprite;
    [SerializeField] private GameObject breakEffect;

    SpriteRenderer spriteRenderer;
    Collider2D col;

    // Start is called before the first frame update
    void Start()
    {

        spriteRenderer = gameObject.GetComponentInChildren<SpriteRenderer>();
        col = gameObject.GetComponent<Collider2D>();

    }

    public void GetBroken()
    {
        Destroy(col);

        // An empty array keeps the current sprite, and the exclusive upper bound keeps the index
        // in range.
        if(brokenSprite.Length > 0)
            spriteRenderer.sprite = brokenSprite[Random.Range(0, brokenSprite.Length)];
        
        Instantiate(breakEffect, col.transform.position, Quaternion.identity);
    }
}
