using UnityEngine; // Required namespace

[ExecuteAlways] // Allows the script to run in Edit Mode
[RequireComponent(typeof(Renderer))] // Ensures a Renderer component exists
public class TextureTiler : MonoBehaviour
{
    // Desired tile size in world units
    public Vector2 patternSize = new Vector2(1f, 1f);

    // Reference to the Renderer on this specific object
    private Renderer cachedRenderer;

    // Use OnEnable for initial setup and when enabled in editor
    void OnEnable()
    {
        cachedRenderer = GetComponent<Renderer>();
        // Tiling is only worked out when the component is enabled, so later scale changes apply
        // only after it is enabled again.
        UpdateTiling(); // Calculate tiling immediately on enable
    }

    // Recalculates and applies the tiling based on current scale and patternSize
    void UpdateTiling()
    {
        // Ensure we have a renderer and valid pattern size
        if (cachedRenderer == null || patternSize == Vector2.zero) return;

        // Get the object's current world scale
        Vector3 currentScale = transform.lossyScale;

        // Calculate the required texture scale (repetitions)
        // This uses the X and Z scale, assuming a plane that is flat on the XZ plane
        Vector2 newTextureScale = new Vector2(
            currentScale.x / patternSize.x,
            currentScale.z / patternSize.y); // Use Z scale for the plane's depth

        // Get the material instance (creates a copy in Play Mode)
        // This avoids modifying the shared asset while playing
        Material materialInstance = Application.isPlaying ? cachedRenderer.material : cachedRenderer.sharedMaterial;

        // Apply the calculated tiling scale
        if (materialInstance != null)
        {
            materialInstance.mainTextureScale = newTextureScale;
        }
    }
}
