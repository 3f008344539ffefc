using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A room of enemies: when the player enters its box and the room is not cleared in the save, its
/// enemies are activated; when they are all beaten the room is saved as cleared. A cleared room
/// switches its enemies off on load.
/// </summary>
public class EnemyRoomSystem : MonoBehaviour
{
    /// <summary>
    /// Set when a room holding a boss starts; every boss clears it in its Defeated.
    /// </summary>
    public static bool currentlyPlayerIsInABossFight = false;

    [SerializeField] private EnemyRoomName enemyRoomName;
    [SerializeField] private BoxCollider2D roomBox;
    // Enemies may start switched off in the scene; they are switched on when the room starts.
    // A boss's own parts that it activates itself (GolemAdmin's coolants) are not listed.
    [SerializeField] private List<EnemyMovementBase> enemies;

    private PlayerMovement player;
    private bool cleared;
    private bool fighting;
    private bool bossRoom;

    private void Start()
    {
        player = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerMovement>();
        cleared = player.IsEnemyRoomCleared(enemyRoomName);

        if (cleared)
        {
            foreach (EnemyMovementBase enemy in enemies)
            {
                if (enemy != null) enemy.gameObject.SetActive(false);
            }
        }
    }

    private void Update()
    {
        if (cleared) return;

        if (!fighting)
        {
            // Same box test as CameraTakeOverer: the offset is not scaled, layer 128 is the player's.
            Collider2D collider = Physics2D.OverlapBox(roomBox.transform.position + (Vector3)roomBox.offset, roomBox.size, 0.0f, 128);

            if (collider != null)
            {
                fighting = true;
                foreach (EnemyMovementBase enemy in enemies)
                {
                    if (IsBoss(enemy)) bossRoom = true;
                }
                if (bossRoom) currentlyPlayerIsInABossFight = true;

                foreach (EnemyMovementBase enemy in enemies)
                {
                    enemy.gameObject.SetActive(true);
                    enemy.Activate();
                }
            }
            return;
        }

        // Beaten enemies are destroyed; a beaten boss stays and ends the boss fight instead.
        bool allBeaten = !(bossRoom && currentlyPlayerIsInABossFight);
        foreach (EnemyMovementBase enemy in enemies)
        {
            if (enemy != null && !IsBoss(enemy)) allBeaten = false;
        }

        if (allBeaten)
        {
            cleared = true;
            fighting = false;
            player.ClearEnemyRoom(enemyRoomName);
        }
    }

    /// <summary>
    /// The bosses are the enemies whose Defeated ends the boss fight; they are not destroyed.
    /// </summary>
    private bool IsBoss(EnemyMovementBase enemy)
    {
        return enemy is AnimatedArmorMovement || enemy is AlrauneQueen || enemy is NoctideEliteMovement || enemy is GolemAdmin
            || enemy is RockPiercer || enemy is Batholith || enemy is BloomfolkStalker || enemy is Bandersnatch || enemy is Deluge;
    }
}
