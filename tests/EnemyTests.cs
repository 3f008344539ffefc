/*
 * Covers the first enemies, their shots, explosions and sounds, then the base rules every enemy
 * shares. PlainEnemy is the smallest subclass of EnemyMovementBase, running only the base's Start,
 * Update, SeePlayer and LateUpdate, so falling, flashing, knockback, melee, warnings and coins are
 * tested without any enemy's own logic. The private helpers start a fresh level, build projectile
 * prefabs with a set gravity and place wall boxes that stop walking and sight. Private fields are
 * read and written by name through Field, and attacks are started by ClipEvent or by calling the
 * trigger method directly.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>The plainest enemy: the base's own Start, Update (with SeePlayer) and LateUpdate.</summary>
public class PlainEnemy : EnemyMovementBase
{
    /// <summary>
    /// Gives the base a full health of 100, which the tests read back as 70 after a 30 hit, and
    /// money of 13, both set before base.Start runs.
    /// </summary>
    private void Start()
    {
        healthMax = 100;
        money = 13;
        base.Start();
    }

    private void Update()
    {
        base.Update();
        // SeePlayer runs after the base update on every frame; the sight tests rely on it looking
        // again each frame.
        SeePlayer();
    }

    private void LateUpdate()
    {
        base.LateUpdate();
    }
}

/// <summary>Each enemy beside the player on a plain level, the shots, explosions and sounds they make, then the rules they rest on.</summary>
public partial class EnemyTests
{
    private static PlayerMovement Start()
    {
        // Every test starts here: Fresh clears the previous test's scene and Level builds the
        // level and answers its player.
        TestGame.Fresh();
        return TestGame.Level();
    }

    /// <summary>
    /// Gravity defaults to 0, so a shot flies straight along its velocity; Stone and Dynamite pass
    /// 18 so they fall onto the player.
    /// </summary>
    private static GameObject Shot(string name, float gravity = 0f) => TestGame.Prefab<ProjectileMovement>(name, p => Field.Set(p, "gravity", gravity));

    /// <summary>
    /// Built through StandInHost.Build on layer 3 with no tag, as ground that stops walking and
    /// sight; the Block in the other file adds a tag.
    /// </summary>
    private static GameObject Box(Vector3 position, Vector2 size) => StandInHost.Build(() =>
    {
        GameObject go = new GameObject("Wall");
        go.layer = 3;
        go.transform.position = position;
        go.AddComponent<BoxCollider2D>().size = size;
        return go;
    });

    //====================================================================================
    // Each enemy, and the shots, explosions and sounds they make
    //====================================================================================
    [Fact]
    public void EnemyBase_FallsToTheFloorSeesThePlayerFlashesWhenHitAndIsBeaten()
    {
        PlayerMovement player = Start();
        // A MeshRenderer with a material named Skin on the first child gives the hit flash a
        // material to swap.
        PlainEnemy enemy = TestGame.Enemy<PlainEnemy>(new Vector3(3f, 4f, 0f),
            e => e.transform.GetChild(0).gameObject.AddComponent<MeshRenderer>().material = new Material { name = "Skin" });
        // Dropped from y 4, the enemy must report onFloor within two seconds, rest with its centre
        // between 1 and 1.05, and have stored the player through SeePlayer.
        Assert.True(TestGame.RunUntil(() => Field.Get<bool>(enemy, "onFloor"), 2f));
        Assert.InRange(enemy.transform.position.y, 1f, 1.05f);
        Assert.Same(player, Field.Get<PlayerMovement>(enemy, "player"));

        Renderer mesh = enemy.GetComponentInChildren<MeshRenderer>();
        Assert.True(enemy.GetHit(30, true, PlayerAttackType.NormalAttack));
        Assert.Equal(70, TestGame.Health(enemy));
        // The hit swaps in WhiteShaderGraph at once; after 0.2 seconds Skin is back, matched by
        // prefix because reading material answers an instance whose name Unity extends, and
        // knockback has pushed the enemy right of 3.05.
        Assert.Equal("WhiteShaderGraph", mesh.material.name);
        StandInHost.Seconds(0.2f);
        Assert.True(enemy.transform.position.x > 3.05f);
        Assert.StartsWith("Skin", mesh.material.name);

        TestGame.Beat(enemy);
    }

    [Fact]
    public void Slime_CrawlsIntoThePlayerAndHurtsIt()
    {
        PlayerMovement player = Start();
        // A slime is a low body: its box is 0.4 high, so its own floor cast (0.1 deep) reaches the ground.
        SlimeMovement slime = TestGame.Enemy<SlimeMovement>(new Vector3(3f, 1.5f, 0f), e => e.GetComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.4f));
        // Health reaching exactly 90 within three seconds, with the slime stopped between x 0.5
        // and 1, shows it crawled up to the player and hurt it once.
        Assert.True(TestGame.RunUntil(() => TestGame.Health(player) == 90, 3f));
        Assert.InRange(slime.transform.position.x, 0.5f, 1f);
        TestGame.Beat(slime);
    }

    [Fact]
    public void GoblinMale_ThrowsAStoneOntoThePlayer()
    {
        PlayerMovement player = Start();
        GoblinMaleMovement goblin = TestGame.Enemy<GoblinMaleMovement>(new Vector3(4f, 1f, 0f), e => Field.Set(e, "stone", Shot("Stone", 18f)));
        // The Attack event throws a single Stone clone, which must land for 15 damage, 100 to 85,
        // within 1.5 seconds.
        TestGame.ClipEvent(goblin, "Attack");
        Assert.Single(TestGame.Named("Stone(Clone)"));
        Assert.True(TestGame.RunUntil(() => TestGame.Health(player) == 85, 1.5f));
        TestGame.Beat(goblin);
    }

    [Fact]
    public void GoblinFemale_RunsUpAndSwings()
    {
        PlayerMovement player = Start();
        GoblinFemaleMovement goblin = TestGame.Enemy<GoblinFemaleMovement>(new Vector3(3f, 1f, 0f));
        // Raising Attack with no frames run must still find the goblin run up to between x 0.5 and
        // 1, and the swing lands for 20 within 0.3 seconds.
        TestGame.ClipEvent(goblin, "Attack");
        Assert.InRange(goblin.transform.position.x, 0.5f, 1f);
        Assert.True(TestGame.RunUntil(() => TestGame.Health(player) == 80, 0.3f));
        TestGame.Beat(goblin);
    }

    [Fact]
    public void BiteTrap_BitesThePlayerBelow()
    {
        PlayerMovement player = Start();
        BiteTrapMovement trap = TestGame.Enemy<BiteTrapMovement>(new Vector3(0.5f, 1.5f, 0f));
        TestGame.ClipEvent(trap, "Attack");
        Assert.True(TestGame.RunUntil(() => TestGame.Health(player) == 80, 0.3f));
        // The trap never moves from where it was placed, above the player.
        Assert.Equal(new Vector3(0.5f, 1.5f, 0f), trap.transform.position);
        TestGame.Beat(trap);
    }

    [Fact]
    public void Fairy_ClosesInAndShootsABullet()
    {
        PlayerMovement player = Start();
        FairyMovement fairy = TestGame.Enemy<FairyMovement>(new Vector3(4.5f, 3f, 0f), e => Field.Set(e, "bullet", Shot("Bullet")));
        // Nothing raises its attack here: within three seconds the fairy must close to under 4.5
        // units and fire one Bullet clone on its own, which takes 20.
        Assert.True(TestGame.RunUntil(() => TestGame.Named("Bullet(Clone)").Count == 1, 3f));
        Assert.True(Vector2.Distance(fairy.transform.position, player.transform.position) < 4.5f);
        Assert.True(TestGame.RunUntil(() => TestGame.Health(player) == 80, 1f));

        // Beaten without a knocked body, it sets Knocked and is gone after five seconds;
        // Assert.False rests on a destroyed Unity object comparing as false.
        TestGame.Beat(fairy, knockedBody: false);
        Assert.True(fairy.GetComponentInChildren<Animator>().GetBool("Knocked"));
        StandInHost.Seconds(5f);
        Assert.False(fairy);
    }

    [Fact]
    public void Imp_FiresASpreadThatHomesOnThePlayer()
    {
        PlayerMovement player = Start();
        Imp imp = TestGame.Enemy<Imp>(new Vector3(3f, 1f, 0f), e => Field.Set(e, "bullet", Shot("Bullet")));
        // Waits up to five seconds for the Attack trigger, then calls SetTrigger as the clip's
        // event would; one frame later three Bullet clones exist, and the player must come down to
        // 90.
        Assert.True(TestGame.RunUntil(() => TestGame.AnimatorOf(imp).triggers.Contains("Attack"), 5f));
        imp.SetTrigger();
        StandInHost.Frame();
        Assert.Equal(3, TestGame.Named("Bullet(Clone)").Count);
        Assert.True(TestGame.RunUntil(() => TestGame.Health(player) == 90, 2f));
        TestGame.Beat(imp, knockedBody: false);
    }

    [Fact]
    public void Bloomfolk_EmergesAndSwingsItsVineDown()
    {
        PlayerMovement player = Start();
        BloomfolkMovement bloomfolk = TestGame.Enemy<BloomfolkMovement>(new Vector3(3.5f, 1f, 0f), e =>
        {
            BoxCollider2D hitbox = Field.Get<BoxCollider2D>(e, "vineHitbox");
            // Reparenting the vine hitbox under the vine animator's object, keeping its local
            // placement, makes it follow the vine, and at 5 by 3 it reaches the player moved to x
            // 2.
            hitbox.transform.SetParent(TestGame.AnimatorOf(e, "vine").transform, false);
            hitbox.size = new Vector2(5f, 3f);
            Field.Set(e, "wallObject", null);
        });
        StandInHost.Frame();
        // After one frame the model is still hidden; the Swing event on the vine animator must set
        // Emerge on the main animator and show the model.
        CubismModelHidden(bloomfolk, true);
        player.transform.position = new Vector3(2f, 1f, 0f);
        TestGame.ClipEvent(bloomfolk, TestGame.AnimatorOf(bloomfolk, "vine"), "Swing");
        Assert.Contains("Emerge", TestGame.AnimatorOf(bloomfolk).triggers);
        CubismModelHidden(bloomfolk, false);
        // The swing costs 25 and leaves the player knocked, and the beaten body is removed within
        // five seconds.
        Assert.True(TestGame.RunUntil(() => TestGame.Health(player) == 75, 0.3f));
        Assert.True(player.IsKnocked());

        TestGame.Beat(bloomfolk, knockedBody: false);
        Assert.True(TestGame.RunUntil(() => !bloomfolk, 5f));
    }

    private static void CubismModelHidden(BloomfolkMovement bloomfolk, bool hidden)
    {
        // Asserts the model's GameObject is inactive exactly when hidden is true.
        Assert.Equal(hidden, !Field.Get<Live2D.Cubism.Core.CubismModel>(bloomfolk, "model").gameObject.activeSelf);
    }

    [Fact]
    public void IlluvianMale_ThrowsDynamiteOntoThePlayer()
    {
        PlayerMovement player = Start();
        IlluvianMale illuvian = TestGame.Enemy<IlluvianMale>(new Vector3(-4f, 1f, 0f), e => Field.Set(e, "dynamite", Shot("Dynamite", 18f)));
        // Thrown from x -4 on the player's left under gravity 18; it must take 30, 100 to 70.
        TestGame.ClipEvent(illuvian, "Attack");
        Assert.True(TestGame.RunUntil(() => TestGame.Health(player) == 70, 1.5f));
        TestGame.Beat(illuvian);
    }

    [Fact]
    public void Bomb_ExplodesAfterLandingOrAtOnceOnThePlayer()
    {
        PlayerMovement player = Start();
        GameObject prefab = TestGame.Bomb();
        // One bomb starts far right at x 4; the other, placed on the player, must explode in the
        // first frame for 5 damage, making one Explosion clone.
        GameObject away = Object.Instantiate(prefab, new Vector3(4f, 2f, 0f), Quaternion.identity);
        Object.Instantiate(prefab, new Vector3(0f, 1.5f, 0f), Quaternion.identity);
        StandInHost.Frame();
        Assert.Equal(95, TestGame.Health(player));
        Assert.Single(TestGame.Named("Explosion(Clone)"));

        // The far bomb is still there after 1.5 seconds and explodes within another second,
        // bringing the Explosion clones to two.
        StandInHost.Seconds(1.5f);
        Assert.True(away);
        Assert.True(TestGame.RunUntil(() => !away, 1f));
        Assert.Equal(2, TestGame.Named("Explosion(Clone)").Count);
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void Explosion_HitsThePlayerOnceASecondWithItsSoundThenShrinksAway()
    {
        PlayerMovement player = Start();
        GameObject explosion = Object.Instantiate(TestGame.Explosion(), new Vector3(0.5f, 1f, 0f), Quaternion.identity);
        // 30 damage lands in the first 0.3 seconds with a knock and the explosion sound; at 0.9
        // seconds there is no second hit, and by 1.1 the next one takes 70 to 40, one hit a
        // second.
        StandInHost.Seconds(0.3f);
        Assert.Equal(70, TestGame.Health(player));
        Assert.True(player.IsKnocked());
        Assert.Contains("sound: explosionSound", StandInHost.TakeReports());
        StandInHost.Seconds(0.6f);
        Assert.Equal(70, TestGame.Health(player));
        StandInHost.Seconds(0.2f);
        Assert.Equal(40, TestGame.Health(player));
        // It then shrinks and is destroyed within 1.5 more seconds.
        Assert.True(TestGame.RunUntil(() => !explosion, 1.5f));
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void Projectile_FliesHurtsThePlayerAndEndsOnGround()
    {
        PlayerMovement player = Start();
        GameObject prefab = Shot("Shot");
        ProjectileMovement hitting = Object.Instantiate(prefab, new Vector3(3f, 1f, 0f), Quaternion.identity).GetComponent<ProjectileMovement>();
        // The first shot flies left at 10 into the player for 12 damage; the second falls straight
        // down at x 5 onto the ground, and both are destroyed within half a second.
        hitting.SetVelocity(new Vector2(-10f, 0f));
        hitting.SetDamage(12);
        ProjectileMovement falling = Object.Instantiate(prefab, new Vector3(5f, 1f, 0f), Quaternion.identity).GetComponent<ProjectileMovement>();
        falling.SetVelocity(new Vector2(0f, -5f));
        StandInHost.Seconds(0.5f);
        Assert.Equal(88, TestGame.Health(player));
        Assert.False(hitting);
        Assert.False(falling);
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void Shockwave_RunsAlongTheGroundIntoThePlayer()
    {
        PlayerMovement player = Start();
        ShockwaveMovemnet wave = Object.Instantiate(TestGame.Prefab<ShockwaveMovemnet>("Shockwave"), new Vector3(4f, 0f, 0f), Quaternion.identity).GetComponent<ShockwaveMovemnet>();
        // Sent left from x 4 at ground height with 25 damage and height 1.5; after half a second
        // it has passed x 0 and is still at y 0.
        wave.SetToRight(false);
        wave.SetDamage(25);
        wave.SetHeight(1.5f);
        StandInHost.Seconds(0.5f);
        Assert.Equal(75, TestGame.Health(player));
        Assert.True(wave.transform.position.x < 0f);
        Assert.Equal(0f, wave.transform.position.y);
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void SfxAudioPlayer_PlaysItsClipAtARandomPitchAndGoesWhenDone()
    {
        Start();
        SfxAudioPlayer sfx = Object.Instantiate(TestGame.SfxPrefab(), Vector3.zero, Quaternion.identity).GetComponent<SfxAudioPlayer>();
        sfx.SetAudioClip(new AudioClip("Hit") { length = 0.5f }, true);
        // The pitch is drawn between 0.9 and 1.1, and the object lives for the clip length divided
        // by it.
        float pitch = sfx.GetComponent<AudioSource>().pitch;
        Assert.InRange(pitch, 0.9f, 1.1f);
        Assert.Contains("sound: Hit", StandInHost.TakeReports());
        // Checked 0.05 seconds either side of that end: at pitch 1 the object exists at 0.45
        // seconds and is gone by 0.55.
        StandInHost.Seconds(0.5f / pitch - 0.05f);
        Assert.True(sfx);
        StandInHost.Seconds(0.1f);
        Assert.False(sfx);
    }

    [Fact]
    public void AnimationEventInterface_PassesTheClipsEventToItsEnemy()
    {
        PlayerMovement player = Start();
        GoblinMaleMovement goblin = TestGame.Enemy<GoblinMaleMovement>(new Vector3(4f, 1f, 0f), e => Field.Set(e, "stone", Shot("Stone", 18f)));
        Animator animator = TestGame.AnimatorOf(goblin);
        // A relay added to the animator's object is pointed at the goblin through its
        // enemyMovementBase field.
        AnimationEventInterface relay = animator.gameObject.AddComponent<AnimationEventInterface>();
        Field.Set(relay, "enemyMovementBase", goblin);
        Assert.True(TestGame.RunUntil(() => animator.triggers.Contains("Attack"), 2f));
        // SetTrigger is private on the relay, so reflection calls it as the clip event would; two
        // frames later a single Stone clone must exist.
        typeof(AnimationEventInterface).GetMethod("SetTrigger", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(relay, null);
        StandInHost.Frames(2);
        Assert.Single(TestGame.Named("Stone(Clone)"));
        TestGame.AssertNoExceptions();
    }

    //====================================================================================
    // The rules they rest on
    //====================================================================================
    [Fact]
    public void GetParried_KnocksBackAndFlashesWithoutDamage()
    {
        Start();
        PlainEnemy enemy = TestGame.Enemy<PlainEnemy>(new Vector3(3f, 1f, 0f),
            e => e.transform.GetChild(0).gameObject.AddComponent<MeshRenderer>().material = new Material { name = "Skin" });
        StandInHost.Frame();
        // A parry flashes white like a hit and pushes the enemy left of 2.95 within 0.2 seconds,
        // but health stays at the full 100.
        enemy.GetParried(false);
        Assert.Equal("WhiteShaderGraph", enemy.GetComponentInChildren<MeshRenderer>().material.name);
        StandInHost.Seconds(0.2f);
        Assert.True(enemy.transform.position.x < 2.95f);
        Assert.Equal(100, TestGame.Health(enemy));
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void MeleeAttack_HitsThePlayerOnceASwing()
    {
        PlayerMovement player = Start();
        PlainEnemy enemy = TestGame.Enemy<PlainEnemy>(new Vector3(1f, 1f, 0f));
        StandInHost.Frame();
        // A 3 by 1 box on the enemy at x 1 reaches the player.
        BoxCollider2D hitbox = enemy.gameObject.AddComponent<BoxCollider2D>();
        hitbox.size = new Vector2(3f, 1f);
        for (int swing = 1; swing <= 2; swing++)
        {
            enemy.StartCoroutine(enemy.MeleeAttack(hitbox, 20, Vector2.left));
            for (int i = 0; i < 20; i++)
            {
                // Clearing invincibleFrame before every frame removes the player's own guard, so
                // only the once-per-swing rule keeps damage at 20 a swing: 100 to 80, then 60.
                Field.Set(player, "invincibleFrame", 0f);
                StandInHost.Frame();
            }
            Assert.Equal(100 - 20 * swing, TestGame.Health(player));
        }
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void SpawnRedWarningEffect_PlaysTheWarningAndPutsBothEffectsThereOrOnTheSource()
    {
        Start();
        PlainEnemy enemy = TestGame.Enemy<PlainEnemy>(new Vector3(3f, 1f, 0f));
        StandInHost.Frame();
        // Clears the reports from the first frame so the sound check sees only this call.
        StandInHost.TakeReports();
        // A position puts two RedWarning objects there and plays RedAttack; the transform overload
        // puts two more under the enemy, found by their parent.
        enemy.SpawnRedWarningEffect(new Vector3(2f, 3f, 0f));
        Assert.Contains("sound: RedAttack", StandInHost.TakeReports());
        Assert.All(TestGame.Named("RedWarning"), w => Assert.Equal(new Vector3(2f, 3f, 0f), w.transform.position));
        Assert.Equal(2, TestGame.Named("RedWarning").Count);

        enemy.SpawnRedWarningEffect(enemy.transform);
        List<GameObject> warnings = TestGame.Named("RedWarning").FindAll(w => w.transform.parent == enemy.transform);
        Assert.Equal(2, warnings.Count);
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void Ledge_StopsAGoblinChasingThePlayer()
    {
        PlayerMovement player = Start();
        // A 4 by 1 platform spans x 5 to 9 with its top at y 3; the goblin dropped at x 8 rests on
        // it with its centre near y 4.
        Box(new Vector3(7f, 2.5f, 0f), new Vector2(4f, 1f));
        GoblinMaleMovement goblin = TestGame.Enemy<GoblinMaleMovement>(new Vector3(8f, 4f, 0f));
        // DetectPlayer starts the chase at once; within two seconds the goblin must stop between x
        // 5.3 and 5.6, short of the edge at 5, without dropping.
        goblin.DetectPlayer(player);
        StandInHost.Seconds(2f);
        Assert.InRange(goblin.transform.position.x, 5.3f, 5.6f);
        Assert.InRange(goblin.transform.position.y, 4f, 4.05f);
        // On flat ground a body whose box sits below its centre finds the floor ahead and goes on.
        GoblinMaleMovement low = TestGame.Enemy<GoblinMaleMovement>(new Vector3(-9f, 2f, 0f), e => e.GetComponent<BoxCollider2D>().offset = new Vector2(0f, -0.5f));
        low.DetectPlayer(player);
        StandInHost.Seconds(1f);
        Assert.True(low.transform.position.x > -8f);
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void SeePlayer_OnlyInRangeAndNotThroughGround()
    {
        PlayerMovement player = Start();
        // A 0.5 wide, 4 high wall at x 2 stands between the player and the enemy at x 4; the enemy
        // at -7.6 is out of range.
        GameObject wall = Box(new Vector3(2f, 2f, 0f), new Vector2(0.5f, 4f));
        PlainEnemy behindWall = TestGame.Enemy<PlainEnemy>(new Vector3(4f, 1f, 0f));
        PlainEnemy tooFar = TestGame.Enemy<PlainEnemy>(new Vector3(-7.6f, 1f, 0f));
        StandInHost.Frames(3);
        // Three frames of looking leave both without a player; two frames after the wall goes, the
        // one behind it holds the player and is Fighting.
        Assert.Null(Field.Get<PlayerMovement>(behindWall, "player"));
        Assert.Null(Field.Get<PlayerMovement>(tooFar, "player"));
        Object.Destroy(wall);
        StandInHost.Frames(2);
        Assert.Same(player, Field.Get<PlayerMovement>(behindWall, "player"));
        Assert.Equal(State.Fighting, Field.Get<State>(behindWall, "state"));
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void Bomb_FliesOnThroughAKnockedPlayerAndExplodesOnceTheKnockEnds()
    {
        PlayerMovement player = Start();
        // The hit knocks the player; the bomb placed on it lasts through 0.9 seconds and explodes
        // by 1.1, once the knock is over.
        player.GetHit(10, true, Vector2.zero);
        Object.Instantiate(TestGame.Bomb(), new Vector3(0f, 1.5f, 0f), Quaternion.identity);
        StandInHost.Seconds(0.9f);
        Assert.Empty(TestGame.Named("Explosion(Clone)"));
        Assert.Single(TestGame.Named("Bomb(Clone)"));
        StandInHost.Seconds(0.2f);
        Assert.Empty(TestGame.Named("Bomb(Clone)"));
        Assert.Single(TestGame.Named("Explosion(Clone)"));
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void Explosion_MadeThePlayersHitsEnemiesForHalfAndSparesThePlayer()
    {
        PlayerMovement player = Start();
        PlainEnemy enemy = TestGame.Enemy<PlainEnemy>(new Vector3(1.5f, 1f, 0f));
        StandInHost.Frame();
        // SetPlayerAttack makes the explosion the player's: the enemy at 1.5 loses 15, half the 30
        // it does to the player, and the player keeps 100.
        Object.Instantiate(TestGame.Explosion(), new Vector3(0.5f, 1f, 0f), Quaternion.identity).GetComponent<ExplosionMovement>().SetPlayerAttack();
        StandInHost.Seconds(0.3f);
        Assert.Equal(85, TestGame.Health(enemy));
        Assert.Equal(100, TestGame.Health(player));
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void Projectile_FliesAtItsVelocityUntilItsActivationTimeThenAimsAtThePlayerAtItsSpeed()
    {
        PlayerMovement player = Start();
        ProjectileMovement shot = Object.Instantiate(Shot("Shot"), new Vector3(3f, 2f, 0f), Quaternion.identity).GetComponent<ProjectileMovement>();
        shot.SetVelocity(new Vector2(0f, 10f));
        shot.SetSpeed(20f);
        // Until 0.5 seconds the shot keeps its upward velocity; checked at 0.45 and 0.55, it then
        // turns to speed 20 aimed at the player within 2 degrees.
        shot.SetActivationTime(0.5f);
        StandInHost.Seconds(0.45f);
        Assert.Equal(new Vector2(0f, 10f), Field.Get<Vector2>(shot, "velocity"));
        StandInHost.Seconds(0.1f);
        Vector2 velocity = Field.Get<Vector2>(shot, "velocity");
        Assert.Equal(20f, velocity.magnitude, 3);
        Assert.True(Vector2.Angle(velocity, player.transform.position - shot.transform.position) < 2f);

        // Aimed once: a player who steps aside is missed and the shot ends on the ground.
        player.transform.position += Vector3.right * 2f;
        Assert.True(TestGame.RunUntil(() => !shot, 1f));
        Assert.Equal(100, TestGame.Health(player));
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void GenerateMoney_Splits61Into50And10And3()
    {
        Start();
        PlainEnemy enemy = TestGame.Enemy<PlainEnemy>(new Vector3(3f, 1f, 0f));
        StandInHost.Frame();
        // Money is replaced after start, and 100 damage from full health beats the enemy so its
        // coins appear in the next frame.
        Field.Set(enemy, "money", 61);
        enemy.GetHit(100, true, PlayerAttackType.NormalAttack);
        StandInHost.Frame();
        List<MoneyMovement> coins = TestGame.ObjectsOf<MoneyMovement>();
        // Values and scales are each sorted on their own, so the order of spawning does not matter
        // and no scale is tied to a value.
        Assert.Equal(new[] { 3, 10, 50 }, coins.Select(c => Field.Get<int>(c, "value")).OrderBy(v => v));
        Assert.Equal(new[] { 0.5f, 1f, 1.5f }, coins.Select(c => c.transform.localScale.x).OrderBy(s => s));
        TestGame.AssertNoExceptions();
    }
}
