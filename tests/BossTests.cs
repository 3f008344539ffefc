using System.Collections.Generic;
using Live2D.Cubism.Core;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>B1-B4 of jobs.md: each boss in its room in a host level, from the player entering to its ending; then the rules they rest on.</summary>
public class BossTests
{
    private static readonly Vector3 BossPosition = new Vector3(20f, 1f, 0f);

    /// <summary>Lets the boss start, then puts the player into its room box and runs a frame: the room activates it.</summary>
    private static void Enter(EnemyMovementBase boss)
    {
        answered.Clear();
        Random.InitState(6);
        StandInHost.Frame();
        Scenes.Player.transform.position = boss.transform.position + Vector3.left * 4f;
        StandInHost.Frame();
        Assert.True(EnemyRoomSystem.currentlyPlayerIsInABossFight);
    }

    private static void AssertBar(string name, bool shown)
    {
        Assert.Equal(shown, TestGame.UI<Text>(Scenes.Player, "BossName").enabled);
        Assert.Equal(shown, TestGame.UI<Image>(Scenes.Player, "BossHealthFill").enabled);
        if (name != null) Assert.Equal(name, TestGame.UI<Text>(Scenes.Player, "BossName").text);
    }

    // Per animator, how many of its triggers were already answered.
    private static readonly Dictionary<Animator, int> answered = new Dictionary<Animator, int>();

    /// <summary>
    /// Runs frames until one of the animators got the trigger (after those answered), then after a frame sends the clip's
    /// events, 15 frames apart; answers that animator.
    /// </summary>
    private static Animator Clip(EnemyMovementBase boss, string trigger, int events, params Animator[] animators)
    {
        Animator got = null;
        Assert.True(TestGame.RunUntil(() =>
        {
            foreach (Animator a in animators)
            {
                int at = a.triggers.IndexOf(trigger, answered.GetValueOrDefault(a));
                if (at >= 0 && got == null) { got = a; answered[a] = at + 1; }
            }
            return got != null;
        }, 6f), "no trigger " + trigger);
        StandInHost.Frame();
        for (int i = 0; i < events; i++)
        {
            boss.SetTrigger();
            StandInHost.Frames(15);
        }
        return got;
    }

    /// <summary>Beats the boss (health to zero), checks the bar hides and the fight ends, then lets its ending run.</summary>
    private static void Defeat(EnemyMovementBase boss, float endingSeconds = 3.5f)
    {
        Assert.True(boss.GetHit(5000, true, PlayerAttackType.NormalAttack));
        StandInHost.Frames(2);
        AssertBar(null, false);
        Assert.False(EnemyRoomSystem.currentlyPlayerIsInABossFight);
        StandInHost.Seconds(endingSeconds);
    }

    [Fact]
    public void B1_AnimatedArmor_WakesInItsRoomAttacksChangesPhaseAndIsBeaten()
    {
        TestGame.Fresh();
        PlayerMovement player = TestGame.Level();
        AnimatedArmorMovement boss = TestGame.BossInRoom<AnimatedArmorMovement>(EnemyRoomName.AnimatedArmor, BossPosition,
            b => Field.Get<BoxCollider2D>(b, "attackHitbox").size = new Vector2(10f, 2f));
        Enter(boss);
        int health = TestGame.Health(player);

        Clip(boss, "Activate", 0, TestGame.AnimatorOf(boss));
        AssertBar("ANIMATED ARMOR", true);
        Clip(boss, "Attack", 1, TestGame.AnimatorOf(boss));
        Assert.Equal(health - 30, TestGame.Health(player));
        Assert.True(TestGame.RunUntil(() => TestGame.AnimatorOf(boss).triggers.Contains("AttackEnd"), 2f));

        boss.GetHit(400, true, PlayerAttackType.NormalAttack);
        StandInHost.Seconds(2.2f);
        Assert.Equal(400, TestGame.Health(boss));
        Assert.True(EnemyRoomSystem.currentlyPlayerIsInABossFight);
        boss.GetHit(200, true, PlayerAttackType.NormalAttack);
        StandInHost.Seconds(1f);
        Assert.Equal(0.5f, TestGame.UI<Image>(Scenes.Player, "BossHealthFill").rectTransform.localScale.x, 2);

        Defeat(boss);
        Assert.True(TestGame.Saved().events[(int)EventName.AnimatedArmorWin]);
        Assert.True(TestGame.Saved().enemyRooms[(int)EnemyRoomName.AnimatedArmor]);
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void B2_AlrauneQueen_RisesInItsRoomSwingsAVineChangesPhaseAndIsBeaten()
    {
        TestGame.Fresh();
        PlayerMovement player = TestGame.Level();
        AlrauneQueen boss = TestGame.BossInRoom<AlrauneQueen>(EnemyRoomName.AlrauneQueen, BossPosition, b =>
        {
            foreach (string vine in new[] { "vineRight", "vineLeft" })
            {
                BoxCollider2D hitbox = Field.Get<BoxCollider2D>(b, vine + "Hitbox");
                hitbox.transform.SetParent(TestGame.AnimatorOf(b, vine).transform, false);
                hitbox.size = new Vector2(2f, 4f);
            }
        });
        Enter(boss);
        int health = TestGame.Health(player);

        StandInHost.Frame();
        AssertBar("BLOOMFOLK MOTHER", true);
        Animator vine = Clip(boss, "SwingDown", 1, TestGame.AnimatorOf(boss, "vineRight"), TestGame.AnimatorOf(boss, "vineLeft"));
        Assert.Equal(health - 30, TestGame.Health(player));
        Assert.True(TestGame.RunUntil(() => !vine.gameObject.activeSelf, 2f));

        boss.GetHit(800, true, PlayerAttackType.NormalAttack);
        StandInHost.Frames(2);
        Assert.True(TestGame.AnimatorOf(boss).GetBool("Knocked"));
        StandInHost.Seconds(4f);
        Assert.False(TestGame.AnimatorOf(boss).GetBool("Knocked"));
        Assert.Equal(800, TestGame.Health(boss));

        Defeat(boss);
        Assert.True(TestGame.Saved().events[(int)EventName.BloomfolkMotherWin]);
        Assert.True(TestGame.Saved().enemyRooms[(int)EnemyRoomName.AlrauneQueen]);
        TestGame.AssertNoExceptions();
    }

    /// <summary>The elite's arena: 10 units either side of its spawn, a slash box that reaches the player, knives and spears that fly.</summary>
    private static void NoctideArena(NoctideEliteMovement boss)
    {
        foreach (string weapon in new[] { "knife", "spear" }) Field.Set(boss, weapon, Scenes.MakePrefab(weapon, go => go.AddComponent<ProjectileMovement>()));
        Field.Get<Transform>(boss, "positionLimitRightTransform").localPosition = new Vector3(10f, 0f, 0f);
        Field.Get<Transform>(boss, "positionLimitLeftTransform").localPosition = new Vector3(-10f, 0f, 0f);
        Field.Get<BoxCollider2D>(boss, "slashHitbox").size = new Vector2(3f, 2f);
    }

    [Fact]
    public void B3_NoctideElite_WarpsInFromItsRoomSlashesChangesPhaseAndIsBeaten()
    {
        TestGame.Fresh();
        PlayerMovement player = TestGame.Level();
        NoctideEliteMovement boss = TestGame.BossInRoom<NoctideEliteMovement>(EnemyRoomName.NoctideElite, BossPosition, NoctideArena);
        Enter(boss);
        int health = TestGame.Health(player);

        StandInHost.Frame();
        AssertBar("NOCTIDE ELITE", true);
        Clip(boss, "DoubleSlash", 3, TestGame.AnimatorOf(boss));
        Assert.Equal(health - 20, TestGame.Health(player));
        Assert.False(TestGame.AnimatorOf(boss).gameObject.activeSelf);

        boss.GetHit(350, true, PlayerAttackType.NormalAttack);
        StandInHost.Frames(2);
        Assert.True(TestGame.AnimatorOf(boss).GetBool("Knocked"));
        StandInHost.Seconds(4f);
        Assert.Equal(350, TestGame.Health(boss));
        Assert.True(EnemyRoomSystem.currentlyPlayerIsInABossFight);

        Defeat(boss, 0f);
        Assert.True(TestGame.AnimatorOf(boss).GetBool("Knocked"));
        Assert.True(TestGame.Saved().enemyRooms[(int)EnemyRoomName.NoctideElite]);
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void B3_Rule_TheAttackCutOffByThePhaseChangeIsDropped_AndPhaseTwoGoesOnAttacking()
    {
        TestGame.Fresh();
        TestGame.Level();
        NoctideEliteMovement boss = TestGame.BossInRoom<NoctideEliteMovement>(EnemyRoomName.NoctideElite, BossPosition, NoctideArena);
        Enter(boss);
        // The first slash's clip is cut off by the phase change before its events.
        Animator animator = Clip(boss, "DoubleSlash", 0, TestGame.AnimatorOf(boss));
        int seen = animator.triggers.Count;
        boss.GetHit(350, true, PlayerAttackType.NormalAttack);
        StandInHost.Seconds(4.1f);
        Assert.Equal(2, Field.Get<int>(boss, "phase"));

        // Each attack of phase 2 gets its clip's events, and the next attack follows.
        Dictionary<string, int> events = new Dictionary<string, int> { { "DoubleSlash", 3 }, { "Spear", 2 }, { "Throw", 2 }, { "ThrowSpear", 3 } };
        for (int attack = 0; attack < 2; attack++)
        {
            Assert.True(TestGame.RunUntil(() => animator.triggers.Count > seen, 3f));
            StandInHost.Frame();
            for (int i = 0; i < events[animator.triggers[seen]]; i++)
            {
                boss.SetTrigger();
                StandInHost.Frames(15);
            }
            seen++;
        }
        TestGame.AssertNoExceptions();
    }

    /// <summary>
    /// The administrator's arena (20 x 7 around it), its projectiles, bombs, shockwaves and bombers as prefabs carrying their movers, and three
    /// coolants beside it that call back into it; answers the coolants.
    /// </summary>
    private static List<GolemAdminCoolant> GolemArena(GolemAdmin boss)
    {
        Field.Get<Transform>(boss, "areaTopLeft").localPosition = new Vector3(-10f, 6f, 0f);
        Field.Get<Transform>(boss, "areaBottomRight").localPosition = new Vector3(10f, -1f, 0f);
        foreach (string bullet in new[] { "bullet", "redBullet" }) Field.Set(boss, bullet, Scenes.MakePrefab(bullet, go => go.AddComponent<ProjectileMovement>()));
        Field.Set(boss, "bomb", Scenes.MakePrefab("Bomb", go => TestGame.Fill(go.AddComponent<BombMovement>())));
        Field.Set(boss, "shockwave", Scenes.MakePrefab("Shockwave", go => go.AddComponent<ShockwaveMovemnet>()));
        Field.Set(boss, "golemBomber", Scenes.MakePrefab("GolemBomber", go =>
        {
            go.AddComponent<BoxCollider2D>();
            GameObject model = new GameObject("Model");
            model.transform.SetParent(go.transform, false);
            model.AddComponent<CubismModel>().AddParameters(64);
            model.AddComponent<SortingOrderChanger>();
            TestGame.Fill(go.AddComponent<GolemBomber>());
        }));
        List<GolemAdminCoolant> coolants = new List<GolemAdminCoolant>();
        for (int i = 0; i < 3; i++)
        {
            coolants.Add(TestGame.Enemy<GolemAdminCoolant>(boss.transform.position + new Vector3(3f * i - 3f, 3f, 0f), c =>
            {
                Field.Get<GolemAdmin>(c, "golemAdmin").gameObject.SetActive(false);
                Field.Set(c, "golemAdmin", boss);
            }));
        }
        Field.Set(boss, "coolants", coolants.ConvertAll(c => c.gameObject).ToArray());
        return coolants;
    }

    [Fact]
    public void B4_GolemAdmin_WakesWithItsCoolantsShootsLosesThemChangesPhaseAndIsBeaten()
    {
        TestGame.Fresh();
        TestGame.Level();
        GolemAdmin boss = TestGame.BossInRoom<GolemAdmin>(EnemyRoomName.GolemAdmin, BossPosition);
        List<GolemAdminCoolant> coolants = GolemArena(boss);
        Enter(boss);

        StandInHost.Frame();
        AssertBar("GOLEM ADMINISTRATOR", true);
        Clip(boss, "Attack", 0, TestGame.AnimatorOf(boss, "cannon1Animator"), TestGame.AnimatorOf(boss, "cannon2Animator"));
        Assert.NotEmpty(TestGame.ObjectsOf<ProjectileMovement>());

        foreach (GolemAdminCoolant coolant in coolants) Assert.True(coolant.GetHit(400, true, PlayerAttackType.NormalAttack));
        StandInHost.Frames(2);
        Assert.Contains("Strip", TestGame.AnimatorOf(boss).triggers);
        StandInHost.Seconds(4f);
        Assert.Equal(2, Field.Get<int>(boss, "phase"));

        Defeat(boss, 0f);
        Assert.True(TestGame.AnimatorOf(boss).GetBool("Knocked"));
        Assert.True(TestGame.Saved().enemyRooms[(int)EnemyRoomName.GolemAdmin]);
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void GolemAdmin_IsImmuneUntilEachOfItsCoolantsIsBeatenOnce()
    {
        TestGame.Fresh();
        TestGame.Level();
        GolemAdmin boss = TestGame.BossInRoom<GolemAdmin>(EnemyRoomName.GolemAdmin, BossPosition);
        List<GolemAdminCoolant> coolants = GolemArena(boss);
        Enter(boss);
        StandInHost.TakeReports();

        Assert.True(boss.GetHit(100, true, PlayerAttackType.NormalAttack));
        StandInHost.Frame();
        Assert.Equal(500, TestGame.Health(boss));
        Assert.Contains("sound: metalHitSound", StandInHost.TakeReports());

        coolants[0].GetHit(400, true, PlayerAttackType.NormalAttack);
        StandInHost.Frames(2);
        Assert.False(coolants[0].GetHit(400, true, PlayerAttackType.NormalAttack));
        coolants[1].GetHit(400, true, PlayerAttackType.NormalAttack);
        StandInHost.Seconds(5f);
        Assert.Equal(1, Field.Get<int>(boss, "phase"));
        boss.GetHit(100, true, PlayerAttackType.NormalAttack);
        StandInHost.Frame();
        Assert.Equal(500, TestGame.Health(boss));

        coolants[2].GetHit(400, true, PlayerAttackType.NormalAttack);
        StandInHost.Seconds(4.1f);
        Assert.Equal(2, Field.Get<int>(boss, "phase"));
        boss.GetHit(100, true, PlayerAttackType.NormalAttack);
        StandInHost.Frame();
        Assert.Equal(400, TestGame.Health(boss));
        TestGame.AssertNoExceptions();
    }

    /// <summary>One of the bosses with a second phase (0 armour, 1 queen, 2 elite), in its room.</summary>
    private static EnemyMovementBase PhaseBoss(int which) => which switch
    {
        0 => TestGame.BossInRoom<AnimatedArmorMovement>(EnemyRoomName.AnimatedArmor, BossPosition),
        1 => TestGame.BossInRoom<AlrauneQueen>(EnemyRoomName.AlrauneQueen, BossPosition),
        _ => TestGame.BossInRoom<NoctideEliteMovement>(EnemyRoomName.NoctideElite, BossPosition, NoctideArena),
    };

    [Fact]
    public void ZeroHealthInTheFirstPhase_ChangesPhaseInsteadOfDefeat_EvenWhenHitAgainDuringTheChange()
    {
        int[] healthMax = { 400, 800, 350 };
        EnemyRoomName[] rooms = { EnemyRoomName.AnimatedArmor, EnemyRoomName.AlrauneQueen, EnemyRoomName.NoctideElite };
        for (int which = 0; which < 3; which++)
        {
            TestGame.Fresh();
            TestGame.Level();
            EnemyMovementBase boss = PhaseBoss(which);
            Enter(boss);
            StandInHost.Seconds(2.1f);

            Assert.True(boss.GetHit(5000, true, PlayerAttackType.NormalAttack));
            StandInHost.Frames(30);
            boss.GetHit(5000, true, PlayerAttackType.NormalAttack);
            StandInHost.Seconds(8f);

            Assert.Equal(healthMax[which], TestGame.Health(boss));
            Assert.True(EnemyRoomSystem.currentlyPlayerIsInABossFight);
            AssertBar(null, true);
            Assert.False(TestGame.Saved().enemyRooms[(int)rooms[which]]);
            Assert.False(TestGame.Saved().events[(int)EventName.AnimatedArmorWin] || TestGame.Saved().events[(int)EventName.BloomfolkMotherWin]);
            TestGame.AssertNoExceptions();
        }
    }

    [Fact]
    public void ABeatenBossRoom_StaysClearedOnTheNextLoad_AndDoesNotWakeItsBoss()
    {
        TestGame.Fresh();
        TestGame.Level();
        AnimatedArmorMovement boss = TestGame.BossInRoom<AnimatedArmorMovement>(EnemyRoomName.AnimatedArmor, BossPosition);
        Enter(boss);
        StandInHost.Seconds(2.1f);
        boss.GetHit(400, true, PlayerAttackType.NormalAttack);
        StandInHost.Seconds(2.1f);
        Defeat(boss);

        TestGame.Level();
        boss = TestGame.BossInRoom<AnimatedArmorMovement>(EnemyRoomName.AnimatedArmor, BossPosition);
        StandInHost.Frame();
        Assert.False(boss.gameObject.activeSelf);
        Scenes.Player.transform.position = BossPosition;
        StandInHost.Seconds(2.5f);
        Assert.False(EnemyRoomSystem.currentlyPlayerIsInABossFight);
        Assert.False(boss.gameObject.activeSelf);
        AssertBar(null, false);
        TestGame.AssertNoExceptions();
    }
}
