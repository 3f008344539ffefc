/*
 * Drives each later enemy through one fight on a fresh level: TestGame.Fresh and Level reset the
 * scene and answer the player, TestGame.Enemy places the enemy and runs an optional setup on it,
 * and StandInHost advances frames or seconds. Attacks start when ClipEvent raises the named
 * animation event, so no test waits for a clip to reach it, and the Damage helper then measures
 * what reached the player. Each fight ends in TestGame.Beat. The last three tests pin single
 * rules: the spear thrower's blocked line of sight, the male Pyroclast's bullet spread and the
 * strip at half health.
 */
using System.Collections.Generic;
using Live2D.Cubism.Core;
using UnityEngine;
using Xunit;

/// <summary>
/// The later enemies: each one beside the player on a plain level sees the player, moves, attacks
/// on its animation event and is beaten into its knocked body and coins.
/// </summary>
public partial class EnemyTests
{
    /// <summary>Runs frames until an object carrying T is in the scene.</summary>
    private static bool Appears<T>() where T : Component => TestGame.RunUntil(() => TestGame.ObjectsOf<T>().Count > 0, 0.5f);

    /// <summary>Runs frames until the player has lost health; answers how much.</summary>
    private static int Damage(PlayerMovement player, int health, float seconds = 1f)
    {
        // RunUntil stops at the first frame the health drops or when the seconds run out, so a
        // later second hit is not counted, and if nothing lands the answer is zero.
        TestGame.RunUntil(() => TestGame.Health(player) < health, seconds);
        // Example: starting at 100 and read at 80 answers 20, the figure each test compares with
        // its attack's damage.
        return health - TestGame.Health(player);
    }

    /// <summary>
    /// Reads the enemy's private state field by name, so renaming that field in EnemyMovementBase
    /// breaks every assert that uses this.
    /// </summary>
    private static State StateOf(EnemyMovementBase enemy) => Field.Get<State>(enemy, "state");

    [Fact]
    public void IlluvianFemale_ApproachesWindsUpStrikesAndIsBeaten()
    {
        TestGame.Fresh();
        PlayerMovement player = TestGame.Level();
        IlluvianFemale enemy = TestGame.Enemy<IlluvianFemale>(new Vector3(3.5f, 1f, 0f));
        int health = TestGame.Health(player);

        // Ten frames give SeePlayer time to find the player on the left and switch the state to
        // Fighting, and the walk toward it takes the enemy below x 3.4 from its start at 3.5.
        StandInHost.Frames(10);
        Assert.Equal(State.Fighting, StateOf(enemy));
        Assert.True(enemy.transform.position.x < 3.4f);
        // AttackReady comes first, then either Attack or RapidAttack, whichever the clip raises;
        // both are expected to cost the player 20 health.
        TestGame.ClipEvent(enemy, "AttackReady");
        TestGame.ClipEvent(enemy, "Attack", "RapidAttack");
        Assert.Equal(20, Damage(player, health));
        TestGame.Beat(enemy);
    }

    [Fact]
    public void IlluvianHammer_SendsAShockwaveThatHurtsThePlayer()
    {
        TestGame.Fresh();
        PlayerMovement player = TestGame.Level();
        // The shockwave prefab is put into the enemy's shockwave field during setup, because the
        // attack event spawns from it.
        IlluvianHammer enemy = TestGame.Enemy<IlluvianHammer>(new Vector3(3.5f, 1f, 0f), e => Field.Set(e, "shockwave", TestGame.Prefab<ShockwaveMovemnet>("Shockwave")));
        int health = TestGame.Health(player);

        StandInHost.Frames(10);
        Assert.True(enemy.transform.position.x < 3.4f);
        TestGame.ClipEvent(enemy, "Attack");
        // The shockwave must exist within half a second of the Attack event, and it then carries
        // the 25 damage to the player.
        Assert.True(Appears<ShockwaveMovemnet>());
        Assert.Equal(25, Damage(player, health));
        TestGame.Beat(enemy);
    }

    [Fact]
    public void NoctideMale_AimsThenThrowsASpear()
    {
        TestGame.Fresh();
        PlayerMovement player = TestGame.Level();
        NoctideMale enemy = TestGame.Enemy<NoctideMale>(new Vector3(-4f, 1f, 0f), e => Field.Set(e, "spear", TestGame.Prefab<ProjectileMovement>("Spear")));
        int health = TestGame.Health(player);

        // Placed at x -4, left of the player, so after three frames it must face right and show
        // its aiming line before any throw.
        StandInHost.Frames(3);
        Assert.True(Field.Get<bool>(enemy, "facingRight"));
        Assert.True(Field.Get<LineRenderer>(enemy, "lineRenderer").gameObject.activeSelf);
        TestGame.ClipEvent(enemy, "Attack");
        Assert.True(Appears<ProjectileMovement>());
        // The spear built from the Spear prefab is expected to take 15 health.
        Assert.Equal(15, Damage(player, health));
        TestGame.Beat(enemy);
    }

    [Fact]
    public void NoctideFemale_ApproachesAndSlashes()
    {
        TestGame.Fresh();
        PlayerMovement player = TestGame.Level();
        NoctideFemale enemy = TestGame.Enemy<NoctideFemale>(new Vector3(3.5f, 1f, 0f), e =>
        {
            // The slash box is shifted one unit left and enlarged to 2 by 2, so the player
            // standing left of the enemy falls inside it.
            BoxCollider2D hitbox = Field.Get<BoxCollider2D>(e, "attackHitbox");
            hitbox.offset = new Vector2(-1f, 0f);
            hitbox.size = new Vector2(2f, 2f);
        });
        int health = TestGame.Health(player);

        StandInHost.Frames(10);
        Assert.True(enemy.transform.position.x < 3.4f);
        TestGame.ClipEvent(enemy, "Attack", "SlideAttack");
        Assert.Equal(20, Damage(player, health));
        TestGame.Beat(enemy);
    }

    [Fact]
    public void NoctideFemale_TheSlideHitsWithItsOwnHitbox()
    {
        TestGame.Fresh();
        PlayerMovement player = TestGame.Level();
        // The standing slash's box is out of reach above; the slide's box reaches ahead of it.
        NoctideFemale enemy = TestGame.Enemy<NoctideFemale>(new Vector3(2f, 1f, 0f), e =>
        {
            Field.Get<BoxCollider2D>(e, "attackHitbox").offset = new Vector2(0f, 5f);
            BoxCollider2D hitbox = Field.Get<BoxCollider2D>(e, "slideAttackHitbox");
            hitbox.offset = new Vector2(-1f, 0f);
            hitbox.size = new Vector2(2f, 2f);
            // Setting subState to SlideAttack directly lets the SlideAttack event hit without
            // waiting for the enemy to choose the slide.
            Field.Set(e, "subState", TestGame.SubState<NoctideFemale>("SlideAttack"));
        });
        int health = TestGame.Health(player);

        // No frames are run first: the event alone must hit, and 20 damage can only come from the
        // slide box because the slash box was lifted 5 units up.
        TestGame.ClipEvent(enemy, "SlideAttack");
        Assert.Equal(20, Damage(player, health));
    }

    [Fact]
    public void GolemBlade_GlidesInAndHops()
    {
        TestGame.Fresh();
        PlayerMovement player = TestGame.Level();
        GolemBlade enemy = TestGame.Enemy<GolemBlade>(new Vector3(4f, 1f, 0f));
        int health = TestGame.Health(player);

        // With no frames run, the Attack event alone must carry the golem from x 4 to within half
        // a unit of x 0, and the hop is then expected to take 25 health.
        TestGame.ClipEvent(enemy, "Attack");
        Assert.True(Mathf.Abs(enemy.transform.position.x) < 0.5f);
        Assert.Equal(25, Damage(player, health));
        TestGame.Beat(enemy);
    }

    [Fact]
    public void GolemBomber_HoversAboveAndDropsABomb()
    {
        TestGame.Fresh();
        PlayerMovement player = TestGame.Level();
        // Starts at x -1, six units up, with the bomb prefab from TestGame.Bomb in its bomb field.
        GolemBomber enemy = TestGame.Enemy<GolemBomber>(new Vector3(-1f, 6f, 0f), e => Field.Set(e, "bomb", TestGame.Bomb()));
        int health = TestGame.Health(player);

        TestGame.ClipEvent(enemy, "Attack");
        Assert.True(Appears<BombMovement>());
        // Two seconds are allowed because the bomb must fall before exploding; the 5 damage comes
        // with an explosion object left in the scene while the bomber stays above y 5.
        Assert.Equal(5, Damage(player, health, 2f));
        Assert.True(enemy.transform.position.y > 5f);
        Assert.NotEmpty(TestGame.ObjectsOf<ExplosionMovement>());

        // Beaten without a knocked body, the bomber only sets its animator's Knocked flag and must
        // be destroyed within 5.1 seconds.
        TestGame.Beat(enemy, knockedBody: false);
        Assert.True(TestGame.AnimatorOf(enemy).GetBool("Knocked"));
        Assert.True(TestGame.RunUntil(() => enemy == null, 5.1f));
    }

    [Fact]
    public void GolemTank_FiresAtThePlayer()
    {
        TestGame.Fresh();
        PlayerMovement player = TestGame.Level();
        GolemTank enemy = TestGame.Enemy<GolemTank>(new Vector3(-4f, 1f, 0f), e =>
        {
            Field.Set(e, "bullet", TestGame.Prefab<ProjectileMovement>("Bullet"));
            Field.Set(e, "redBullet", TestGame.Prefab<ProjectileMovement>("RedBullet"));
        });
        int health = TestGame.Health(player);

        // AttackReady alone must turn the tank toward the player on its right and fire.
        TestGame.ClipEvent(enemy, "AttackReady");
        Assert.True(Field.Get<bool>(enemy, "facingRight"));
        Assert.True(Appears<ProjectileMovement>());
        // The shot is either the bullet or the red bullet, so either 10 or 30 damage passes.
        Assert.Contains(Damage(player, health), new[] { 10, 30 });
        TestGame.Beat(enemy);
    }

    [Fact]
    public void Pyroclast_FliesUpAndShootsOrDives()
    {
        TestGame.Fresh();
        PlayerMovement player = TestGame.Level();
        Pyroclast enemy = TestGame.Enemy<Pyroclast>(new Vector3(3f, 3f, 0f), e => Field.Set(e, "bullet", TestGame.Prefab<ProjectileMovement>("Bullet")));
        int health = TestGame.Health(player);

        // It must rise above its start at y 3 during the first ten frames.
        StandInHost.Frames(10);
        Assert.True(enemy.transform.position.y > 3f);
        // ClipEvent answers which of the two events fired; only the Attack1Ready branch shoots,
        // while Attack2 dives, and both are expected to cost 20.
        if (TestGame.ClipEvent(enemy, "Attack1Ready", "Attack2") == "Attack1Ready")
        {
            Assert.True(Appears<ProjectileMovement>());
        }
        Assert.Equal(20, Damage(player, health));
        TestGame.Beat(enemy);
    }

    [Fact]
    public void TargetMovement_FallsTakesHitsAndBreaks()
    {
        TestGame.Fresh();
        TestGame.Level();
        // Dropped from y 3 with 30 health, so after one 10-point hit the health read is 20.
        TargetMovement target = TestGame.Enemy<TargetMovement>(new Vector3(2f, 3f, 0f), e => e.SetHealth(30));

        // One second is enough to land, with the target's centre between 1 and 1.05 on the floor.
        StandInHost.Seconds(1f);
        Assert.InRange(target.transform.position.y, 1f, 1.05f);
        // GetHit answers true when the hit lands; the ten frames after it let the knockback push
        // the target right of its start at x 2.
        Assert.True(target.GetHit(10, true, PlayerAttackType.NormalAttack));
        StandInHost.Frames(10);
        Assert.Equal(20, TestGame.Health(target));
        Assert.True(target.transform.position.x > 2f);
        TestGame.Beat(target);
    }

    //====================================================================================
    // Rules these enemies rest on

    [Fact]
    public void NoctideMale_HoldsItsThrowAndHidesItsLineWhileABlockIsOnTheLine()
    {
        TestGame.Fresh();
        TestGame.Level();
        NoctideMale enemy = TestGame.Enemy<NoctideMale>(new Vector3(-4f, 1f, 0f), e => Field.Set(e, "spear", TestGame.Prefab<ProjectileMovement>("Spear")));
        StandInHost.Frames(3);
        // A thin, tall Block-tagged box at x -2 stands between the enemy at -4 and the player, on
        // the same layer as the walls the other tests build.
        GameObject block = StandInHost.Build(() =>
        {
            GameObject go = new GameObject("Block");
            go.layer = 3;
            go.tag = "Block";
            go.transform.position = new Vector3(-2f, 1f, 0f);
            go.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 4f);
            return go;
        });

        // Through three seconds with the block in place, no animator trigger may be set and the
        // aiming line stays hidden.
        StandInHost.Seconds(3f);
        Assert.Empty(TestGame.AnimatorOf(enemy).triggers);
        Assert.False(Field.Get<LineRenderer>(enemy, "lineRenderer").gameObject.activeSelf);
        Object.Destroy(block);
        // After the block goes, 0.9 seconds show the line again with no throw yet, and the Attack
        // trigger must follow within another 1.2, so aiming lasts between 0.9 and 2.1 seconds once
        // the view is clear.
        StandInHost.Seconds(0.9f);
        Assert.Empty(TestGame.AnimatorOf(enemy).triggers);
        Assert.True(Field.Get<LineRenderer>(enemy, "lineRenderer").gameObject.activeSelf);
        Assert.True(TestGame.RunUntil(() => TestGame.AnimatorOf(enemy).triggers.Contains("Attack"), 1.2f));
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void Pyroclast_MaleShootsTwoBulletsFifteenDegreesEitherSideOfTheAim()
    {
        TestGame.Fresh();
        // A seed whose first draw picks the shot: five dives in a row would beat the player first.
        Random.InitState(3);
        PlayerMovement player = TestGame.Level();
        Pyroclast enemy = TestGame.Enemy<Pyroclast>(new Vector3(3f, 3f, 0f), e =>
        {
            Field.Set(e, "male", true);
            Field.Set(e, "bullet", TestGame.Prefab<ProjectileMovement>("Bullet"));
        });

        // Repeats the event until the shot is chosen; each Attack2 dive raised in between is
        // discarded.
        while (TestGame.ClipEvent(enemy, "Attack1Ready", "Attack2") == "Attack2") { }
        Assert.True(Appears<ProjectileMovement>());
        List<ProjectileMovement> bullets = TestGame.ObjectsOf<ProjectileMovement>();
        Assert.Equal(2, bullets.Count);
        Vector2 first = Field.Get<Vector2>(bullets[0], "velocity"), second = Field.Get<Vector2>(bullets[1], "velocity");
        // Two bullets 15 degrees either side of the aim are 30 degrees apart, checked to one
        // decimal place; their summed velocity bisects them, so it must point from the first
        // bullet to the player within 2 degrees.
        Assert.Equal(30f, Vector2.Angle(first, second), 1);
        Assert.True(Vector2.Angle(first + second, player.transform.position - bullets[0].transform.position) < 2f);
        // Each bullet's private damage field must hold 10, and the male model must have parameter
        // 14 at 1.
        Assert.All(bullets, b => Assert.Equal(10, Field.Get<int>(b, "damage")));
        Assert.Equal(1f, Field.Get<CubismModel>(enemy, "model").Parameters[14].Value);
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void Strip_AtHalfHealthOnceWithClothesParameterOffUnlessSfw()
    {
        TestGame.Fresh();
        TestGame.Level();
        // Placed far left at x -6, so only the direct GetHit calls below change its health.
        IlluvianHammer enemy = TestGame.Enemy<IlluvianHammer>(new Vector3(-6f, 1f, 0f));
        StandInHost.Frame();
        CubismModel model = Field.Get<CubismModel>(enemy, "model");
        // A first hit of 124 is not yet enough: no StripEffect clone appears and parameter 4 stays
        // at 1.
        enemy.GetHit(124, true, PlayerAttackType.NormalAttack);
        StandInHost.Frame();
        Assert.Empty(TestGame.Named("StripEffect(Clone)"));
        Assert.Equal(1f, model.Parameters[4].Value);

        // Further hits of 1 and 50 must leave exactly one StripEffect clone, and parameter 4 falls
        // to 0.
        enemy.GetHit(1, true, PlayerAttackType.NormalAttack);
        StandInHost.Frames(2);
        enemy.GetHit(50, true, PlayerAttackType.NormalAttack);
        StandInHost.Frame();
        Assert.Single(TestGame.Named("StripEffect(Clone)"));
        Assert.Equal(0f, model.Parameters[4].Value);
        // With TitleScreenSystem.sfw on for a single frame, parameters 4 and 5 read 1 again; the
        // static flag is turned off straight after so later tests start without it.
        TitleScreenSystem.sfw = true;
        StandInHost.Frame();
        TitleScreenSystem.sfw = false;
        Assert.Equal(1f, model.Parameters[4].Value);
        Assert.Equal(1f, model.Parameters[5].Value);
        TestGame.AssertNoExceptions();
    }
}
