using UnityEngine;

/// <summary>
/// Stacks ten unparented copies of this sprite behind it, each 1.5 further along z, from 0 to 13.5.
/// </summary>
public class BackgroundSpriteDuplicator : MonoBehaviour
{
    // Declare variables
    private SpriteRenderer originalSpriteRenderer;

    // Start is called before the first frame update
    void Start()
    {
        // Get the original sprite renderer
        originalSpriteRenderer = GetComponent<SpriteRenderer>();

        // Repeat 10 times
        for (int i = 0; i < 10; i++)
        {
            // Create a new game object with the same sprite renderer as the original game object
            GameObject newSpriteObject = new GameObject
            {
                transform =
                {
                    position = transform.position,
                    rotation = transform.rotation,
                    localScale = transform.localScale,
                }
            };

            SpriteRenderer spriteRenderer = newSpriteObject.AddComponent<SpriteRenderer>();
            spriteRenderer.sprite = originalSpriteRenderer.sprite;

            // Set the sorting layer and order for the new sprite object
            spriteRenderer.sortingLayerName = "Character";
            // Drawn at order -100 on the Character layer, behind anything on that layer with a
            // higher order.
            spriteRenderer.sortingOrder = -100;

            // Set the materials of the new sprite renderer to be the same as the original sprite renderer
            spriteRenderer.drawMode = originalSpriteRenderer.drawMode;
            // Size only has an effect when drawMode is Sliced or Tiled, so drawMode is copied
            // first.
            spriteRenderer.size = originalSpriteRenderer.size;
            spriteRenderer.material = originalSpriteRenderer.material;

            // Increase the the z value of the sprite renderer each sprite
            newSpriteObject.transform.position += new Vector3(0, 0, i * 1.5f);
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
