using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The later bosses, each fought from its room in a host level: the room activates it, the boss bar shows it,
/// it attacks (its clips' animation events sent as the clips would), changes phase at zero health, and on
/// defeat hides the bar, ends the boss fight and runs its ending. Then the rules those fights rest on.
/// </summary>
public partial class BossTests
{
    private static PlayerMovement player;
    // The clip events still to send, and the triggers already counted, across Fight calls.
    private static Dictionary<Animator, int> counted;
    private static int owed, wait;

    /// <summary>
    /// The clips that carry animation events (the triggers each boss waits on after setting them), and how many.
    /// Other triggers (Knocked, Hurt, Activate...) play clips without an event.
    /// </summary>
    private static readonly Dictionary<string, int> Events = new Dictionary<string, int>
    {
        { "ArmForward", 1 }, { "ArmBack", 1 }, { "ArmForwardToBack", 2 }, { "ArmBackToForward", 2 }, { "Attack", 2 },
        { "JumpStart", 1 }, { "Attack1", 1 }, { "Attack2", 1 }, { "ChargeShort", 1 }, { "ChargeLong", 1 },
        { "RightAttack", 1 },
    };

    /// <summary>
    /// A host level with the boss at (20, 1) in its room (TestGame.BossInRoom), the player at (0, 1) outside it and
    /// sturdy enough to outlast the fight; one frame lets every Start run. Scene parts the blank placeholders
    /// cannot stand for are set here: shots carry ProjectileMovement, pivots and hands are the boss's children,
    /// the arena corners span 20 x 9 around it.
    /// </summary>
    private static EnemyMovementBase Place(string kind)
    {
        TestGame.Fresh();
        UnityEngine.Random.InitState(7);
        counted = new Dictionary<Animator, int>();
        owed = wait = 0;
        player = TestGame.Level(kind == "RockPiercer" ? "LevelMineBoss" : kind == "Deluge" ? "LevelAbove" : "LevelPit");
        Field.Set(player, "healthMax", 100000);
        Field.Set(player, "health", 100000);
        GameObject shot = TestGame.Prefab<ProjectileMovement>("Shot");
        GameObject vine = Scenes.MakePrefab("Vine", go => new GameObject("VineActual").transform.SetParent(go.transform, false));
        GameObject needle = Scenes.MakePrefab("Needle", go => go.AddComponent<SpriteRenderer>());
        Vector3 position = new Vector3(20f, 1f, 0f);
        Action<EnemyMovementBase> arena = b =>
        {
            Field.Set(b, "areaTopLeft", Child(b, "AreaTopLeft", new Vector3(-10f, 8f, 0f)).transform);
            Field.Set(b, "areaBottomRight", Child(b, "AreaBottomRight", new Vector3(10f, -1f, 0f)).transform);
        };
        EnemyMovementBase boss = kind switch
        {
            "RockPiercer" => TestGame.BossInRoom<RockPiercer>(EnemyRoomName.RockPiercer, position, b =>
            {
                Field.Set(b, "dynamite", shot);
                Field.Set(b, "bodyPivot", Child(b, "BodyPivot", Vector3.zero));
                Field.Set(b, "laserPivot", Child(b, "LaserPivot", Vector3.zero));
            }),
            "Batholith" => TestGame.BossInRoom<Batholith>(EnemyRoomName.Batholith, position, b =>
            {
                Field.Set(b, "bullet", shot);
                Field.Set(b, "positionLimitLeftTransform", Child(b, "LimitLeft", new Vector3(-8f, 0f, 0f)).transform);
                Field.Set(b, "positionLimitRightTransform", Child(b, "LimitRight", new Vector3(8f, 0f, 0f)).transform);
            }),
            "Bandersnatch" => TestGame.BossInRoom<Bandersnatch>(EnemyRoomName.Bandersnatch, position, b =>
            {
                Field.Set(b, "handLeft", Child(b, "HandLeft", new Vector3(-5f, 4f, 0f)));
                Field.Set(b, "handRight", Child(b, "HandRight", new Vector3(5f, 4f, 0f)));
                Field.Set(b, "tail", Child(b, "Tail", new Vector3(0f, -1f, 0f)));
                arena(b);
            }),
            "BloomfolkStalker" => TestGame.BossInRoom<BloomfolkStalker>(EnemyRoomName.BloomfolkStalker, position, b =>
            {
                Field.Set(b, "vine", vine);
                arena(b);
            }),
            _ => TestGame.BossInRoom<Deluge>(EnemyRoomName.Deluge, position, b =>
            {
                Field.Set(b, "needle", needle);
                Field.Set(b, "bullet", shot);
                Field.Set(b, "bulletRed", shot);
                Field.Set(b, "needleSprites", new[] { new Sprite { name = "Needle0" }, new Sprite { name = "Needle1" }, new Sprite { name = "Needle2" } });
                arena(b);
            }),
        };
        StandInHost.Frame();
        return boss;
    }

    private static GameObject Child(Component owner, string name, Vector3 localPosition)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(owner.transform, false);
        child.transform.localPosition = localPosition;
        return child;
    }

    /// <summary>
    /// Runs the fight for the seconds. After each trigger set on the boss's animators whose clip has events
    /// (Events), those events follow as boss.SetTrigger(), each 0.2 s after the last one was used, unless a
    /// Knocked clip cuts them off; each runs before every frame; the fight stops early, before any event is
    /// sent, once until holds for the triggers seen. Answers the triggers set since the last call.
    /// </summary>
    private static List<string> Fight(EnemyMovementBase boss, float seconds, Action each = null, Func<List<string>, bool> until = null)
    {
        List<string> seen = new List<string>();
        for (int frame = 0; frame < (int)(seconds * 60f); frame++)
        {
            foreach (Animator animator in boss.GetComponentsInChildren<Animator>())
            {
                counted.TryGetValue(animator, out int count);
                for (int i = count; i < animator.triggers.Count; i++)
                {
                    seen.Add(animator.triggers[i]);
                    if (Events.TryGetValue(animator.triggers[i], out int events)) owed += events;
                    if (animator.triggers[i] == "Knocked") owed = 0;
                }
                counted[animator] = animator.triggers.Count;
            }
            if (until != null && until(seen)) break;
            if (owed > 0 && --wait <= 0 && !Field.Get<bool>(boss, "attackTrigger"))
            {
                boss.SetTrigger();
                owed--;
                wait = 12;
            }
            each?.Invoke();
            StandInHost.Frame();
        }
        return seen;
    }

    /// <summary>Brings the boss to zero health with one hit.</summary>
    private static void Beat(EnemyMovementBase boss)
    {
        Assert.True(boss.GetHit(TestGame.Health(boss), true, PlayerAttackType.NormalAttack));
    }

    private static int Count(List<string> reports, string line) => reports.FindAll(r => r == line).Count;

    [Fact]
    public void RockPiercer_ScrollsAttacksChangesPhaseAndEndsInThePit()
    {
        RockPiercer boss = (RockPiercer)Place("RockPiercer");
        TestGame.EnterBossRoom(boss);
        // The player keeps 4 left of the scrolling boss, out of its touch.
        Action keepAhead = () => player.transform.position = new Vector3(boss.transform.position.x - 4f, 1f, 0f);
        Fight(boss, 12f, keepAhead);
        List<string> reports = StandInHost.TakeReports();
        Assert.True(TestGame.BossBarShows("ROCK PIERCER"));
        Assert.True(boss.transform.position.x < 10f);
        // The first attack is the aimed dynamite; three more follow (arm swings, dynamite or laser).
        Assert.Contains("sound: dynamiteShootSound", reports);
        Assert.True(Count(reports, "sound: whiteWarningSound") + Count(reports, "sound: moveReadySound") + Count(reports, "sound: RedAttack") >= 4);

        Beat(boss);
        Fight(boss, 4.5f, keepAhead);
        Assert.Equal(2, Field.Get<int>(boss, "phase"));
        Beat(boss);
        StandInHost.Frame();
        TestGame.AssertBossFightOver();
        Assert.True(TestGame.RunUntil(() => StandInHost.CurrentScene == "LevelPit", 10f));
        Assert.Equal(AreaName.Pit, TestGame.Saved().areaName);
        Assert.True(TestGame.Saved().enemyRooms[(int)EnemyRoomName.RockPiercer]);
        StandInHost.Frame();
        Assert.Equal(new Vector3(0f, 30f, 0f), Scenes.Player.transform.position);
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void Batholith_JumpsStrikesAndShootsChangesPhaseAndLeapsAway()
    {
        Batholith boss = (Batholith)Place("Batholith");
        TestGame.EnterBossRoom(boss);
        List<string> triggers = Fight(boss, 8f);
        Assert.True(TestGame.BossBarShows("BATHOLITH"));
        // Four attacks or more (jumps, swings, shots, fire), each on its clip's event.
        Assert.True(triggers.FindAll(t => Events.ContainsKey(t)).Count >= 4);

        Beat(boss);
        triggers = Fight(boss, 4.5f);
        Assert.Contains("Knocked", triggers);
        Assert.Equal(2, Field.Get<int>(boss, "phase"));
        Beat(boss);
        Fight(boss, 1f);
        TestGame.AssertBossFightOver();
        Assert.True(TestGame.Saved().enemyRooms[(int)EnemyRoomName.Batholith]);
        Fight(boss, 7f);
        Assert.True(boss.transform.position.y > 400f);
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void Bandersnatch_DarkensClawsAndSweepsChangesPhaseAndIsKnocked()
    {
        Bandersnatch boss = (Bandersnatch)Place("Bandersnatch");
        TestGame.EnterBossRoom(boss);
        List<string> triggers = Fight(boss, 8f);
        Assert.True(TestGame.BossBarShows("BANDERSNATCH"));
        SpriteRenderer[] shadows = { Field.Get<SpriteRenderer>(boss, "shadowOverlay"), Field.Get<SpriteRenderer>(boss, "shadowBack") };
        Assert.All(shadows, shadow => Assert.Equal(1f, shadow.color.a));
        // The first attack is a claw, which always lands (25); tail sweeps follow in the 8 s.
        Assert.Contains("ArmAttack", triggers);
        Assert.True(TestGame.Health(player) <= 100000 - 25);

        Beat(boss);
        Fight(boss, 4.5f);
        Assert.Equal(2, Field.Get<int>(boss, "phase"));
        Beat(boss);
        Fight(boss, 1.5f);
        TestGame.AssertBossFightOver();
        // Knocked, and its darkness lifts.
        Assert.True(TestGame.AnimatorOf(boss).GetBool("Knocked"));
        Assert.All(shadows, shadow => Assert.Equal(0f, shadow.color.a));
        Assert.True(TestGame.Saved().enemyRooms[(int)EnemyRoomName.Bandersnatch]);
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void BloomfolkStalker_StrikesVinesChangesPhaseAndHides()
    {
        BloomfolkStalker boss = (BloomfolkStalker)Place("BloomfolkStalker");
        TestGame.EnterBossRoom(boss);
        Fight(boss, 8f);
        List<string> reports = StandInHost.TakeReports();
        Assert.True(TestGame.BossBarShows("BLOOMFOLK STALKER"));
        // The first attack is five vines at random spots, each striking 1 s after its rustle.
        Assert.True(Count(reports, "sound: strikeSound") >= 5);

        Beat(boss);
        Fight(boss, 4.5f);
        Assert.Equal(2, Field.Get<int>(boss, "phase"));
        Beat(boss);
        float y = boss.transform.position.y;
        Fight(boss, 1.5f);
        TestGame.AssertBossFightOver();
        Assert.True(boss.transform.position.y > y + 20f);
        Assert.True(TestGame.Saved().enemyRooms[(int)EnemyRoomName.BloomfolkStalker]);
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void Deluge_WarpsAndShootsChangesPhaseAndStartsTheEnding()
    {
        Deluge boss = (Deluge)Place("Deluge");
        TestGame.EnterBossRoom(boss);
        Fight(boss, 10f);
        List<string> reports = StandInHost.TakeReports();
        Assert.True(TestGame.BossBarShows("THE DELUGE"));
        // The first attack is the needles, the last five aimed at the player (30); warps come before each attack.
        Assert.True(TestGame.Health(player) <= 100000 - 30);
        Assert.True(Count(reports, "sound: warpSound") >= 2);

        Beat(boss);
        Fight(boss, 4.5f);
        Assert.Equal(2, Field.Get<int>(boss, "phase"));
        Beat(boss);
        StandInHost.Frame();
        TestGame.AssertBossFightOver();
        Assert.True(TestGame.Saved().events[(int)EventName.Ending]);
        StandInHost.Frame();
        Assert.True(TestGame.Saved().enemyRooms[(int)EnemyRoomName.Deluge]);
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void Deluge_LaserSweepsHitOnlyAtTheirHeight_TheCircleGrowsFrameByFrame()
    {
        Deluge boss = (Deluge)Place("Deluge");
        Field.Set(boss, "subState", TestGame.SubState<Deluge>("LaserSwipe"));
        TestGame.EnterBossRoom(boss);
        int health = TestGame.Health(player);
        // The sweeps cross at heights -2.2, -1.2 and -0.2; only the last reaches the player standing at (16, 1).
        Assert.True(TestGame.RunUntil(() => TestGame.Named("laserSwipe").Count > 0, 1f));
        Field.Set(boss, "subState", TestGame.SubState<Deluge>("CircularBullet"));

        // The next attack shows a circle at the hand that grows over its first half second.
        TestGame.ClipEvent(boss, "RightAttack");
        float Size() => TestGame.Named("circle")[0].transform.localScale.x;
        Assert.InRange(Size(), 0f, 0.005f);
        StandInHost.Seconds(0.4f);
        Assert.InRange(Size(), 0.01f, 0.15f);
        StandInHost.Seconds(0.5f);
        Assert.Equal(health - 30, TestGame.Health(player));
        TestGame.AssertNoExceptions();
    }

    private static readonly Dictionary<string, string> BossNames = new Dictionary<string, string>
    {
        { "RockPiercer", "ROCK PIERCER" }, { "Batholith", "BATHOLITH" }, { "Bandersnatch", "BANDERSNATCH" },
        { "BloomfolkStalker", "BLOOMFOLK STALKER" }, { "Deluge", "THE DELUGE" },
    };

    [Theory]
    [InlineData("RockPiercer")]
    [InlineData("Batholith")]
    [InlineData("Bandersnatch")]
    [InlineData("BloomfolkStalker")]
    [InlineData("Deluge")]
    public void Rule_UntilItsRoomStarts_TheBossWaitsSilentAndUnhurt(string kind)
    {
        EnemyMovementBase boss = Place(kind);
        StandInHost.Seconds(5f);
        Assert.False(boss.GetHit(100, true, PlayerAttackType.NormalAttack));
        StandInHost.Frame();
        Assert.False(TestGame.UI<Text>(player, "BossName").enabled || EnemyRoomSystem.currentlyPlayerIsInABossFight);
        Assert.Empty(TestGame.AnimatorOf(boss).triggers);
        List<string> reports = StandInHost.TakeReports();
        Assert.DoesNotContain(reports, r => r.StartsWith("sound") || r.StartsWith("exception"));
    }

    [Theory]
    [InlineData("RockPiercer")]
    [InlineData("Batholith")]
    [InlineData("Bandersnatch")]
    [InlineData("BloomfolkStalker")]
    [InlineData("Deluge")]
    public void Rule_ZeroHealthInPhaseOne_ChangesPhaseInsteadOfDefeat(string kind)
    {
        EnemyMovementBase boss = Place(kind);
        TestGame.EnterBossRoom(boss);
        Fight(boss, 3f);
        Beat(boss);
        Fight(boss, 1f);
        // Hits while it changes neither defeat it nor start the change again.
        boss.GetHit(5000, true, PlayerAttackType.NormalAttack);
        Fight(boss, 1f);
        Assert.True(EnemyRoomSystem.currentlyPlayerIsInABossFight && TestGame.BossBarShows(BossNames[kind]));
        Assert.Equal(1, Field.Get<int>(boss, "phase"));
        Assert.False(Field.Get<bool>(boss, "clothed"));
        Fight(boss, 2.5f);
        Assert.Equal(2, Field.Get<int>(boss, "phase"));
        Assert.Equal(Field.Get<int>(boss, "healthMax"), TestGame.Health(boss));
        Assert.True(EnemyRoomSystem.currentlyPlayerIsInABossFight && TestGame.BossBarShows(BossNames[kind]));
        Assert.True(Field.Get<bool>(boss, "defeatable"));
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void Batholith_BeatenWhileAClipIsPending_TheAttackIsDroppedAndTheBossStillLeapsAway()
    {
        Batholith boss = (Batholith)Place("Batholith");
        TestGame.EnterBossRoom(boss);
        // Beaten right after an attack's trigger, in each phase: the Knocked clip cuts that clip off before its event.
        Func<List<string>, bool> pending = seen => seen.Count > 0 && Events.ContainsKey(seen[seen.Count - 1]);
        Assert.True(pending(Fight(boss, 3f, null, pending)));
        Beat(boss);
        Fight(boss, 4.5f);
        Assert.Equal(2, Field.Get<int>(boss, "phase"));
        Assert.True(pending(Fight(boss, 5f, null, pending)));
        Beat(boss);
        Fight(boss, 9f);
        // The ending's own jump clip serves the ending, not the dropped attack.
        Assert.True(boss.transform.position.y > 400f);
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void Batholith_BeatenMidJump_TheJumpStopsAndTheBossStillLeapsAway()
    {
        Batholith boss = (Batholith)Place("Batholith");
        TestGame.EnterBossRoom(boss);
        Fight(boss, 3f);
        Beat(boss);
        Fight(boss, 4.5f);
        Assert.Equal(2, Field.Get<int>(boss, "phase"));
        Assert.Contains("JumpStart", Fight(boss, 30f, null, seen => seen.Contains("JumpStart") && boss.transform.position.y > 2f));
        Beat(boss);
        // The jump does not land on the player after the defeat; the ending's own jump follows.
        Assert.DoesNotContain("JumpEnd", Fight(boss, 2f));
        Fight(boss, 7f);
        Assert.True(boss.transform.position.y > 400f);
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void Batholith_BeatenDuringAGroundFireTrail_TheTrailStillErupts()
    {
        Batholith boss = (Batholith)Place("Batholith");
        TestGame.EnterBossRoom(boss);
        // In phase 1 only the ground fire charges long; on its event a fire marker runs at the player.
        Assert.Contains("ChargeLong", Fight(boss, 30f, null, seen => seen.Contains("ChargeLong")));
        Fight(boss, 1f, null, seen => TestGame.Named("fireMarker").Count > 0);
        Assert.Single(TestGame.Named("fireMarker"));
        Beat(boss);
        Fight(boss, 2f);
        Assert.Empty(TestGame.Named("fireMarker"));
        Fight(boss, 2.5f);
        Assert.Equal(2, Field.Get<int>(boss, "phase"));
        TestGame.AssertNoExceptions();
    }

    [Theory]
    [InlineData(0.3f)]
    [InlineData(1.3f)]
    public void BloomfolkStalker_BeatenWhileHidingOrDroppingInToMove_TheStalkerRisesOutOfSight(float intoTheMove)
    {
        BloomfolkStalker boss = (BloomfolkStalker)Place("BloomfolkStalker");
        TestGame.EnterBossRoom(boss);
        Fight(boss, 2.5f);
        Beat(boss);
        Fight(boss, 4.5f);
        // A move starts (its clock is drawn anew): the stalker rises out of sight for 1 s, then drops in elsewhere.
        float last = Field.Get<float>(boss, "moveClock");
        Assert.True(TestGame.RunUntil(() => last < (last = Field.Get<float>(boss, "moveClock")), 11f));
        StandInHost.Seconds(intoTheMove);
        float y = boss.transform.position.y;
        Beat(boss);
        Fight(boss, 3f);
        TestGame.AssertBossFightOver();
        // Its hide runs alone: neither the old rise nor the drop pulls against it.
        Assert.True(boss.transform.position.y > 30f && boss.transform.position.y > y + 25f);
        TestGame.AssertNoExceptions();
    }
}
