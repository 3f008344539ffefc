/*
 * Moves the player to another scene when they walk into a transition zone, after handing the
 * camera to a fixed target as they approach. Each frame, Update checks the camera box for an
 * overlap; while it overlaps, the player steers the camera toward cameraTarget, and a second check
 * against the transition box starts the scene change. Leaving the camera box gives the camera
 * back. The alreadyTransitioned flag lets the change fire at most once per instance.
 */
using UnityEngine;

/// <summary>
/// Class to handle area transitions in Explorer mode.
/// ONLY WORKS IN EXPLORER MODE
/// </summary>
public class AreaTransition : MonoBehaviour
{
    [SerializeField] private string destination;
    [SerializeField] private Vector2 destinationPosition;
    [SerializeField] private BoxCollider2D cameraTakeOverBox;
    [SerializeField] private BoxCollider2D transitionBox;
    [SerializeField] private Transform cameraTarget;
    [SerializeField] private bool mineToPitTransition = false;

    private float cameraTakeOverBoxWidth;
    private float cameraTakeOverBoxHeight;
    private Vector3 cameraTakeOverBoxOffset;
    private float transitionBoxWidth;
    private float transitionBoxHeight;
    private Vector3 transitionBoxOffset;
    private PlayerMovement player;

    private bool alreadyTransitioned = false;

    /// <summary>
    /// Box sizes and offsets are read only once here, so Update never sees later edits to either
    /// collider.
    /// </summary>
    private void Start()
    {
        cameraTakeOverBoxWidth = cameraTakeOverBox.size.x;
        cameraTakeOverBoxHeight = cameraTakeOverBox.size.y;
        cameraTakeOverBoxOffset = cameraTakeOverBox.offset;

        transitionBoxWidth = transitionBox.size.x;
        transitionBoxHeight = transitionBox.size.y;
        transitionBoxOffset = transitionBox.offset;
    }

    private void Update()
    {
        if (alreadyTransitioned) return;

        // The box is centred on the collider's transform position plus its offset, with no
        // rotation and no scaling.
        Collider2D collider = Physics2D.OverlapBox(cameraTakeOverBox.transform.position + cameraTakeOverBoxOffset, 
            new Vector2(cameraTakeOverBoxWidth * 1, cameraTakeOverBoxHeight * 1), 0.0f, 128);

        if (collider != null)
        {
            SetPlayer(collider.GetComponent<PlayerMovement>());

            player.TakeOverCamera(cameraTarget.position);

            Collider2D collider2 = Physics2D.OverlapBox(transitionBox.transform.position + transitionBoxOffset,
            new Vector2(transitionBoxWidth * 1, transitionBoxHeight * 1), 0.0f, 128);

            if (collider2 != null)
            {
                alreadyTransitioned = true;

                // The scene comes from a saved flag instead of destination, and the return skips
                // the general change below.
                if (mineToPitTransition)
                {
                    if (SaveDataManager.Load(PlayerMovement.saveSlot).enemyRooms[10])
                        player.ChangeScene("LevelPit", new Vector2(0, 30));
                    else
                        player.ChangeScene("LevelMineBoss", new Vector2(-17.03f, 6.73f));
                    return;
                }

                player.ChangeScene(destination, destinationPosition);
            }
        }
        else if(player != null)
        {
            player.ReleaseCamera();
            player = null;
        }


    }

    private void SetPlayer(PlayerMovement player)
    {
        if (this.player == null)
        {
            this.player = player;
        }
    }
}
