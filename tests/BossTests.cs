using System.Collections.Generic;
using Live2D.Cubism.Core;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Each boss in its room in a host level, from the player entering to its ending; then the rules they rest on.</summary>
public partial class BossTests
{
    private static readonly Vector3 BossPosition = new Vector3(20f, 1f, 0f);

    /// <summary>Lets the boss start, then the player enters its room.</summary>
    private static void Enter(EnemyMovementBase boss)
    {
        // A fixed seed makes every Random draw after this point repeat on each run, so the trigger
        // order the tests wait for stays the same.
        Random.InitState(6);
        StandInHost.Frame();
        TestGame.EnterBossRoom(boss);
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
                // GetValueOrDefault gives 0 for an animator not yet answered, so the search starts
                // past the triggers an earlier Clip consumed: with triggers [Activate, Attack,
                // Attack] and answered at 2, IndexOf("Attack", 2) finds 2 and answered becomes 3.
                int at = a.triggers.IndexOf(trigger, answered.GetValueOrDefault(a));
                // When two animators hold the trigger in the same frame, only the first in
                // argument order is taken and advanced; the other keeps its count, so a later Clip
                // call can still match it.
                if (at >= 0 && got == null) { got = a; answered[a] = at + 1; }
            }
            return got != null;
        }, 6f), "no trigger " + trigger);
        StandInHost.Frame();
        for (int i = 0; i < events; i++)
        {
            // With events at 0 no event is sent and the clip is left unfinished; the Activate
            // clip, the cannons' Attack and the slash cut off by the phase change rely on that.
            boss.SetTrigger();
            StandInHost.Frames(15);
        }
        return got;
    }

    /// <summary>Beats the boss (health to zero), checks the bar hides and the fight ends, then lets its ending run.</summary>
    private static void Defeat(EnemyMovementBase boss, float endingSeconds = 3.5f)
    {
        // 5000 is far above any boss health these tests read (800 at most), so this single hit is
        // meant to empty the bar.
        Assert.True(boss.GetHit(5000, true, PlayerAttackType.NormalAttack));
        StandInHost.Frames(2);
        TestGame.AssertBossFightOver();
        // Tests that look at the boss right after its defeat pass 0, so its ending is not played
        // out.
        StandInHost.Seconds(endingSeconds);
    }

    [Fact]
    public void AnimatedArmor_WakesInItsRoomAttacksChangesPhaseAndIsBeaten()
    {
        TestGame.Fresh();
        PlayerMovement player = TestGame.Level();
        AnimatedArmorMovement boss = TestGame.BossInRoom<AnimatedArmorMovement>(EnemyRoomName.AnimatedArmor, BossPosition,
            b => Field.Get<BoxCollider2D>(b, "attackHitbox").size = new Vector2(10f, 2f));
        Enter(boss);
        int health = TestGame.Health(player);

        Clip(boss, "Activate", 0, TestGame.AnimatorOf(boss));
        Assert.True(TestGame.BossBarShows("ANIMATED ARMOR"));
        Clip(boss, "Attack", 1, TestGame.AnimatorOf(boss));
        Assert.Equal(health - 30, TestGame.Health(player));
        Assert.True(TestGame.RunUntil(() => TestGame.AnimatorOf(boss).triggers.Contains("AttackEnd"), 2f));

        // After this 400 hit and 2.2 s the boss still has 400 and the fight goes on, so the first
        // threshold does not end it.
        boss.GetHit(400, true, PlayerAttackType.NormalAttack);
        StandInHost.Seconds(2.2f);
        Assert.Equal(400, TestGame.Health(boss));
        Assert.True(EnemyRoomSystem.currentlyPlayerIsInABossFight);
        boss.GetHit(200, true, PlayerAttackType.NormalAttack);
        StandInHost.Seconds(1f);
        // Assert.Equal's last argument is a precision in decimal places, so the bar's x scale must
        // round to 0.50.
        Assert.Equal(0.5f, TestGame.UI<Image>(Scenes.Player, "BossHealthFill").rectTransform.localScale.x, 2);

        Defeat(boss);
        Assert.True(TestGame.Saved().events[(int)EventName.AnimatedArmorWin]);
        Assert.True(TestGame.Saved().enemyRooms[(int)EnemyRoomName.AnimatedArmor]);
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void AlrauneQueen_RisesInItsRoomSwingsAVineChangesPhaseAndIsBeaten()
    {
        TestGame.Fresh();
        PlayerMovement player = TestGame.Level();
        AlrauneQueen boss = TestGame.BossInRoom<AlrauneQueen>(EnemyRoomName.AlrauneQueen, BossPosition, b =>
        {
            // Each vine's hitbox is moved under that vine's animator object; passing false to
            // SetParent keeps its local position, so the box travels with the vine.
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
        Assert.True(TestGame.BossBarShows("BLOOMFOLK MOTHER"));
        // Either vine may swing; Clip returns whichever got SwingDown, and that vine is the one
        // then waited on to go inactive.
        Animator vine = Clip(boss, "SwingDown", 1, TestGame.AnimatorOf(boss, "vineRight"), TestGame.AnimatorOf(boss, "vineLeft"));
        Assert.Equal(health - 30, TestGame.Health(player));
        Assert.True(TestGame.RunUntil(() => !vine.gameObject.activeSelf, 2f));

        boss.GetHit(800, true, PlayerAttackType.NormalAttack);
        StandInHost.Frames(2);
        // The 800 hit sets Knocked within two frames; four seconds later it is cleared and the
        // boss still has 800, so the hit stunned it without ending the fight.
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
        // The knife and spear fields get projectile prefabs from TestGame.Prefab, so the elite's
        // throws spawn ProjectileMovement objects.
        foreach (string weapon in new[] { "knife", "spear" }) Field.Set(boss, weapon, TestGame.Prefab<ProjectileMovement>(weapon));
        Field.Get<Transform>(boss, "positionLimitRightTransform").localPosition = new Vector3(10f, 0f, 0f);
        Field.Get<Transform>(boss, "positionLimitLeftTransform").localPosition = new Vector3(-10f, 0f, 0f);
        Field.Get<BoxCollider2D>(boss, "slashHitbox").size = new Vector2(3f, 2f);
    }

    [Fact]
    public void NoctideElite_WarpsInFromItsRoomSlashesChangesPhaseAndIsBeaten()
    {
        TestGame.Fresh();
        PlayerMovement player = TestGame.Level();
        NoctideEliteMovement boss = TestGame.BossInRoom<NoctideEliteMovement>(EnemyRoomName.NoctideElite, BossPosition, NoctideArena);
        Enter(boss);
        int health = TestGame.Health(player);

        StandInHost.Frame();
        Assert.True(TestGame.BossBarShows("NOCTIDE ELITE"));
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
    public void NoctideElite_TheAttackCutOffByThePhaseChangeIsDropped_AndPhaseTwoGoesOnAttacking()
    {
        TestGame.Fresh();
        TestGame.Level();
        NoctideEliteMovement boss = TestGame.BossInRoom<NoctideEliteMovement>(EnemyRoomName.NoctideElite, BossPosition, NoctideArena);
        Enter(boss);
        // The first slash's clip is cut off by the phase change before its events.
        Animator animator = Clip(boss, "DoubleSlash", 0, TestGame.AnimatorOf(boss));
        // seen is the index the first phase-two trigger will take, because every trigger up to the
        // cut-off slash is already in the list.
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
            // The trigger at position seen picks its event count from the map; one missing from
            // the map makes the lookup throw KeyNotFoundException and fails the test, and seen
            // then moves on by one so the second pass waits for the next attack.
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
        foreach (string bullet in new[] { "bullet", "redBullet" }) Field.Set(boss, bullet, TestGame.Prefab<ProjectileMovement>(bullet));
        Field.Set(boss, "bomb", TestGame.Prefab<BombMovement>("Bomb"));
        Field.Set(boss, "shockwave", TestGame.Prefab<ShockwaveMovemnet>("Shockwave"));
        // The bomber prefab is assembled in place: a collider, a Model child carrying a
        // CubismModel with 64 parameters and a SortingOrderChanger, and a GolemBomber filled
        // through TestGame.Fill.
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
            // Offsets of 3i - 3 put the coolants 3 apart and 3 above the boss: with BossPosition
            // (20, 1, 0) they sit at x 17, 20 and 23, y 4.
            coolants.Add(TestGame.Enemy<GolemAdminCoolant>(boss.transform.position + new Vector3(3f * i - 3f, 3f, 0f), c =>
            {
                // The coolant's own golemAdmin object is switched off before the field is pointed
                // at the boss, so only the boss under test is left active to answer it.
                Field.Get<GolemAdmin>(c, "golemAdmin").gameObject.SetActive(false);
                Field.Set(c, "golemAdmin", boss);
            }));
        }
        // The boss keeps its coolants as GameObjects, so the list is mapped to each coolant's
        // gameObject.
        Field.Set(boss, "coolants", coolants.ConvertAll(c => c.gameObject).ToArray());
        return coolants;
    }

    [Fact]
    public void GolemAdmin_WakesWithItsCoolantsShootsLosesThemChangesPhaseAndIsBeaten()
    {
        TestGame.Fresh();
        TestGame.Level();
        GolemAdmin boss = TestGame.BossInRoom<GolemAdmin>(EnemyRoomName.GolemAdmin, BossPosition);
        List<GolemAdminCoolant> coolants = GolemArena(boss);
        Enter(boss);

        StandInHost.Frame();
        Assert.True(TestGame.BossBarShows("GOLEM ADMINISTRATOR"));
        Clip(boss, "Attack", 0, TestGame.AnimatorOf(boss, "cannon1Animator"), TestGame.AnimatorOf(boss, "cannon2Animator"));
        Assert.NotEmpty(TestGame.ObjectsOf<ProjectileMovement>());

        // Each coolant must accept one 400 hit; with all three down the boss gets Strip and
        // reaches phase 2 within 4 s.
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
    public void GolemAdmin_ASummonOutlastingThePhaseChange_LeavesTheNextAttackAlone()
    {
        TestGame.Fresh();
        TestGame.Level();
        GolemAdmin boss = TestGame.BossInRoom<GolemAdmin>(EnemyRoomName.GolemAdmin, BossPosition);
        List<GolemAdminCoolant> coolants = GolemArena(boss);
        Field.Set(boss, "subState", TestGame.SubState<GolemAdmin>("Summon"));
        Enter(boss);
        StandInHost.Frame();

        // The coolants fall during the summon's 7 s wait; the phase change (4 s) starts another summon (7.15 s),
        // with bombs to follow it.
        foreach (GolemAdminCoolant coolant in coolants) coolant.GetHit(400, true, PlayerAttackType.NormalAttack);
        // Timeline from here: phase 2 by 4.2 s; at 8.2 s the first summon's 7.2 s wait has passed
        // yet no bomb exists; at 11.7 s, past the second summon's end at 4 + 7.15 = 11.15 s, bombs
        // are there.
        Field.Set(boss, "subState", TestGame.SubState<GolemAdmin>("Summon"));
        StandInHost.Seconds(4.2f);
        Assert.Equal(2, Field.Get<int>(boss, "phase"));
        // Bombs is queued so that the attack after the second summon is the one that drops them.
        Field.Set(boss, "subState", TestGame.SubState<GolemAdmin>("Bombs"));
        // The first summon's wait ends at 7.2 s: the bombs still wait for the second.
        StandInHost.Seconds(4f);
        Assert.Empty(TestGame.Named("Bomb(Clone)"));
        StandInHost.Seconds(3.5f);
        Assert.NotEmpty(TestGame.Named("Bomb(Clone)"));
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

        // GetHit still returns true, yet health stays 500 and the metal-hit sound plays: while
        // coolants stand, hits land without damage.
        Assert.True(boss.GetHit(100, true, PlayerAttackType.NormalAttack));
        StandInHost.Frame();
        Assert.Equal(500, TestGame.Health(boss));
        Assert.Contains("sound: metalHitSound", StandInHost.TakeReports());

        coolants[0].GetHit(400, true, PlayerAttackType.NormalAttack);
        StandInHost.Frames(2);
        // A beaten coolant refuses a second hit, so beating the same one twice never counts twice.
        Assert.False(coolants[0].GetHit(400, true, PlayerAttackType.NormalAttack));
        coolants[1].GetHit(400, true, PlayerAttackType.NormalAttack);
        StandInHost.Seconds(5f);
        // With two of three coolants down and 5 s gone, the boss is still in phase 1.
        Assert.Equal(1, Field.Get<int>(boss, "phase"));
        boss.GetHit(100, true, PlayerAttackType.NormalAttack);
        StandInHost.Frame();
        Assert.Equal(500, TestGame.Health(boss));

        coolants[2].GetHit(400, true, PlayerAttackType.NormalAttack);
        StandInHost.Seconds(4.1f);
        Assert.Equal(2, Field.Get<int>(boss, "phase"));
        boss.GetHit(100, true, PlayerAttackType.NormalAttack);
        StandInHost.Frame();
        // Only after the third coolant falls does a 100 hit take effect: 500 - 100 = 400.
        Assert.Equal(400, TestGame.Health(boss));
        TestGame.AssertNoExceptions();
    }
}
