/*
 * Stationary part of a GolemAdmin fight that starts inactive and never moves. It drops its plate
 * once health falls below half. When defeated, it shows a broken pipe, starts leaking particles
 * and reports to golemAdmin through DestroyCoolant.
 */
using UnityEngine;

public class GolemAdminCoolant : EnemyMovementBase {
    [SerializeField] private GolemAdmin golemAdmin;

    [SerializeField] private SpriteRenderer plate;
    [SerializeField] private SpriteRenderer pipe;

    [SerializeField] private GameObject plateDropped;
    [SerializeField] private Sprite pipeDestroyed;

    [SerializeField] private ParticleSystem liquidParticleSystem;
    private bool plateDestroyed;
    private ParticleSystem.EmissionModule liquidParticleSystemEmmission;

    // Start is called before the first frame update
    void Start() {
        healthMax = 400;
        base.Start();

        moveSimulated = false;
        active = false;

        // The emission module is kept so Defeated can switch the leak on later; until then
        // emission stays off.
        liquidParticleSystemEmmission = liquidParticleSystem.emission;
        liquidParticleSystemEmmission.enabled = false;
    }

    // Update is called once per frame
    void Update() {
        base.Update();

        // plateDestroyed limits the drop to a single time; with healthMax 400 it fires once health
        // goes under 200.
        if(!plateDestroyed && health < healthMax * 0.5f) {
            plateDestroyed = true;
            plate.enabled = false;
            Instantiate(plateDropped, transform.position, Quaternion.identity);
            Instantiate(beatenEffect, transform.position, Quaternion.identity);
        }
    }

    void LateUpdate() { }

    public void SetHealth(int health) {
        healthMax = health;
        this.health = healthMax;
    }

    public override void Activate() {
        active = true;
    }

    public override void Defeated() {
        active = false;

        pipe.sprite = pipeDestroyed;
        Instantiate(beatenEffect, transform.position, Quaternion.identity);
        liquidParticleSystemEmmission.enabled = true;

        golemAdmin.DestroyCoolant();
    }
}
