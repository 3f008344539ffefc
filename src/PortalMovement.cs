using UnityEngine;

/// <summary>
/// A portal opened by a SpellEvent: it starts hidden and is shown again by Activate.
/// </summary>
public class PortalMovement : MonoBehaviour
{
    [SerializeField]
    private GameObject appearEffect;

    public void Deactivate()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the portal. The appear effect is spawned only when the event fires for the first time,
    /// not when a finished event reopens the portal on load.
    /// </summary>
    public void Activate(bool effect)
    {
        gameObject.SetActive(true);

        if (effect)
        {
            Instantiate(appearEffect, transform.position, Quaternion.identity);
        }
    }
}
