using UnityEngine;

/// <summary>
/// Forwards an animation event to the assigned enemy's SetTrigger, so it needs enemyMovementBase
/// set in the inspector.
/// </summary>
public class AnimationEventInterface : MonoBehaviour{
    [SerializeField] private EnemyMovementBase enemyMovementBase;

    /// <summary>
    /// This is to be used on the animation for the Gust Hornit so that the wind sprite is shown on the first
    /// frame of the boss' Super Gust.
    /// </summary>
    private void SetTrigger()
    {
        enemyMovementBase.SetTrigger();
    }
}
