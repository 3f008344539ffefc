/*
 * Turns a damageable enemy into a wall that breaks once and stays broken. When defeated, it
 * records its name with the player, and on a later start a recorded wall removes itself. Some
 * walls take damage from only one attack type.
 */
using UnityEngine;

/// <summary>
/// Movement class for walls that can be broken such as the Cave Spider's in LevelArachnidCave.
/// </summary>
public class BreakableWallMovement : EnemyMovementBase
{
    [SerializeField] private GameObject wallBreakEffect;
    [SerializeField] private BreakableObjectName breakableObjectName;
    [SerializeField] private WallType wallType;
    [SerializeField] private AudioClip immuneSound;

    private enum WallType
    {
        Normal,
        KineticBlast, 
        PowerStrike
    }

    // Start is called before the first frame update
    void Start()
    {
        // Health and reward are set before base.Start() runs.
        healthMax = 50;
        money = 0;
        base.Start();
        player = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerMovement>();
        
        if (player.IsBreakableObjectBroken(breakableObjectName))
            Destroy(gameObject);

        moveSimulated = false;
        gravitySimulated = false;

        ignoreSoulSurge = true;

    }

    // Update is called once per frame
    void Update()
    {
        // Damage from any other attack type is undone. For example, a KineticBlast wall knocked
        // down to 40 by another attack is reset to 50 and plays the immune sound, before
        // base.Update runs.
        if (wallType == WallType.KineticBlast && health < healthMax && playerAttackTypePreviouslyHit != PlayerAttackType.KineticBlast)
        {
            health = healthMax;
            SetSfxPlayer(immuneSound, transform.position);
        }

        if (wallType == WallType.PowerStrike && health < healthMax && playerAttackTypePreviouslyHit != PlayerAttackType.PowerStrike)
        {
            health = healthMax;
            SetSfxPlayer(immuneSound, transform.position);
        }

        base.Update();
    }

    private void LateUpdate()
    {
    }

    public override void Defeated()
    {
        active = false;
        Instantiate(wallBreakEffect, transform.position, Quaternion.identity);
        Destroy(gameObject);
        // Recording the name lets Start remove this wall the next time it loads.
        player.RegisterBreakableObject(breakableObjectName);
    }

}
