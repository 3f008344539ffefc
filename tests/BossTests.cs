using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>B1-B4 of jobs.md: each boss in its room in a host level, from the player entering to its ending; then the rules they rest on.</summary>
public class BossTests
{
    private static readonly Vector3 BossPosition = new Vector3(20f, 1f, 0f);

    private static T Find<T>(string name) where T : Component
    {
        foreach (T ui in Scenes.Player.GetComponentsInChildren<T>()) if (ui.name == name) return ui;
        return null;
    }

    /// <summary>Lets the boss start, then puts the player into its room box and runs a frame: the room activates it.</summary>
    private static void Enter(EnemyMovementBase boss)
    {
        StandInHost.Frame();
        Scenes.Player.transform.position = boss.transform.position + Vector3.left * 4f;
        StandInHost.Frame();
        Assert.True(EnemyRoomSystem.currentlyPlayerIsInABossFight);
    }

    private static void AssertBar(string name, bool shown)
    {
        Assert.Equal(shown, Find<Text>("BossName").enabled);
        Assert.Equal(shown, Find<Image>("BossHealthFill").enabled);
        if (shown) Assert.Equal(name, Find<Text>("BossName").text);
    }

    /// <summary>Runs frames until the animator got the trigger (after those it had), then after a frame sends the clip's events, 15 frames apart.</summary>
    private static void Clip(EnemyMovementBase boss, Animator animator, string trigger, int events = 1, float seconds = 6f)
    {
        int seen = animator.triggers.Count;
        Assert.True(TestGame.RunUntil(() => animator.triggers.IndexOf(trigger, seen) >= 0, seconds), "no trigger " + trigger);
        StandInHost.Frame();
        for (int i = 0; i < events; i++)
        {
            boss.SetTrigger();
            StandInHost.Frames(15);
        }
    }

    private static Animator AnimatorOf(EnemyMovementBase boss, string field = "animator") => Field.Get<Animator>(boss, field);

    private static int Health(EnemyMovementBase boss) => Field.Get<int>(boss, "health");

    private static SaveData Saved() => SaveDataManager.Load(0);

    /// <summary>Beats the boss (health to zero), checks the bar hides and the fight ends, then lets its ending run.</summary>
    private static void Defeat(EnemyMovementBase boss, float endingSeconds = 3.5f)
    {
        Assert.True(boss.GetHit(5000, true, PlayerAttackType.NormalAttack));
        StandInHost.Frames(2);
        AssertBar(null, false);
        Assert.False(EnemyRoomSystem.currentlyPlayerIsInABossFight);
        StandInHost.Seconds(endingSeconds);
    }

    private static void AssertNoExceptions()
    {
        Assert.DoesNotContain(StandInHost.TakeReports(), r => r.StartsWith("exception"));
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

        Clip(boss, AnimatorOf(boss), "Activate", 0);
        AssertBar("ANIMATED ARMOR", true);
        Clip(boss, AnimatorOf(boss), "Attack");
        Assert.Equal(health - 30, TestGame.Health(player));
        Assert.True(TestGame.RunUntil(() => AnimatorOf(boss).triggers.Contains("AttackEnd"), 2f));

        boss.GetHit(400, true, PlayerAttackType.NormalAttack);
        StandInHost.Seconds(2.2f);
        Assert.Equal(400, Health(boss));
        Assert.True(EnemyRoomSystem.currentlyPlayerIsInABossFight);

        Defeat(boss);
        Assert.True(Saved().events[(int)EventName.AnimatedArmorWin]);
        Assert.True(Saved().enemyRooms[(int)EnemyRoomName.AnimatedArmor]);
        AssertNoExceptions();
    }
}
