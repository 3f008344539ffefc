using UnityEngine;

public class DistortionEffect : MonoBehaviour
{
    [SerializeField] private float strength; // The intensity of the distortion/visual effect
    [SerializeField] private float decay; // How fast the distortion/visual effect will fade away
    [SerializeField] private float tilt; // How much counter-clockwise rotation there should be at the end

    private SpriteRenderer _renderer;
    private MaterialPropertyBlock _materialPropertyBlock;
    private float timeElapsed; // For the water wave distortion effect

    private Vector2 direction = Vector2.zero; // Only used for distortion effect
    private float value = 1;

    private void Start()
    {
        _renderer = GetComponent<SpriteRenderer>();
        _materialPropertyBlock = new MaterialPropertyBlock();
    }

    private void Update()
    {
        // Grows at the same rate that value shrinks, so both follow decay.
        timeElapsed += Time.deltaTime * decay; // For the water wave distortion effect

        _renderer.GetPropertyBlock(_materialPropertyBlock);
        // Opacity fades from strength down to zero. For example, strength 0.5 gives 0.5, then 0.25
        // at half life.
        _materialPropertyBlock.SetFloat("_Opacity", value * strength);
        _materialPropertyBlock.SetFloat("_Density", value);
        _materialPropertyBlock.SetVector("_Direction", direction);
        _materialPropertyBlock.SetFloat("_TimeElapsed", timeElapsed); // For the water wave distortion effect
        _renderer.SetPropertyBlock(_materialPropertyBlock);

        // Apply a slight tilt to get more opportunity to create this effect
        transform.eulerAngles = new Vector3(0, 0, tilt);

        // value starts at 1 and falls by decay per second, so decay 2 lasts about 0.5 s. With
        // decay 0 the object is never destroyed.
        if (value > 0)
        {
            value -= Time.deltaTime * decay;
        }
        else
            Destroy(gameObject);
    }

    public void SetDirection(Vector2 direction)
    {
        this.direction = direction;
    }

    /// <summary>
    /// Also speeds up the wave time, so calling it mid-effect changes both.
    /// </summary>
    public void SetDecay(float decay)
    {
        this.decay = decay;
    }

    /// <summary>
    /// Sets the strength or intensity at the start of the distortion/visual effect.
    /// </summary>
    public void SetStrength(float strength)
    {
        this.strength = strength;
    }


}
