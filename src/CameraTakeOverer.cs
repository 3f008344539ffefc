/*
 * While something on layer mask 128 overlaps the box, the player found on it steers the camera
 * toward cameraTarget. Once nothing overlaps, the camera is released and the player reference is
 * cleared.
 */
using UnityEngine;

public class CameraTakeOverer : MonoBehaviour
{
    [SerializeField] private BoxCollider2D box;
    [SerializeField] private Transform cameraTarget;

    private float boxWidth;
    private float boxHeight;
    private Vector3 boxOffset;
    private PlayerMovement player;

    private void Start()
    {
        boxWidth = box.size.x;
        boxHeight = box.size.y;
        boxOffset = box.offset;
    }

    private void Update()
    {
        Collider2D collider = Physics2D.OverlapBox(transform.position + boxOffset, new Vector2(boxWidth * 1, boxHeight * 1), 0.0f, 128);

        if (collider != null)
        {
            SetPlayer(collider.GetComponent<PlayerMovement>());

            player.TakeOverCamera(cameraTarget.position);
        }
        else if(player != null)
        {
            player.ReleaseCamera();
            player = null;
        }
        
        
    }

    /// <summary>
    /// Keeps the first player found until release, so a later overlap does not replace it.
    /// </summary>
    private void SetPlayer(PlayerMovement player)
    {
        if (this.player == null)
        {
            this.player = player;
        }
    }

}
