/*
 * Calls the player's public methods that enemies, bosses and level objects use, advances simulated
 * time, and checks the results in the UI scale, the camera position, the current scene and the
 * saved slot. Covers damage and knockback, the health and boss bars, camera take-over and
 * distance, scene changes that save, world-state flags kept in the slot, and velocity as felt by a
 * swaying object. Each test begins with TestGame.Fresh and ends by asserting that no exception was
 * logged.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>What enemies, bosses and level objects ask of the player, in a level scene built by the host.</summary>
public class PlayerTests
{
    /// <summary>
    /// A bar's fill is read from the x scale of its fill image: 1 is full, so 70 of 100 health
    /// reads 0.7.
    /// </summary>
    private static float Fill(PlayerMovement player, string name) => TestGame.UI<Image>(player, name).rectTransform.localScale.x;

    /// <summary>
    /// The comparison uses full 3D distance, so the camera's z (its distance) is checked as well.
    /// </summary>
    private static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.05f)
    {
        Assert.True(Vector3.Distance(expected, actual) < tolerance, $"expected {expected}, got {actual}");
    }

    [Fact]
    public void GetHit_LowersHealthAndBarAndAtZeroOpensTheLoseAnimationOfTheArea()
    {
        TestGame.Fresh();
        SaveData save = SaveDataManager.GetInitializedSaveData();
        save.areaName = AreaName.Hollow;
        // The save's area is set to Hollow first, so the defeat can be checked to record Hollow as
        // the last area.
        SaveDataManager.Save(save, 0);
        PlayerMovement player = TestGame.Level("LevelHollow");

        Assert.False(player.GetHit(30, false, Vector2.right));
        Assert.Equal(70, TestGame.Health(player));
        Assert.False(player.IsKnocked());
        // The bar is checked after 1.1 s, because the test waits before reading it rather than
        // reading it at once.
        StandInHost.Seconds(1.1f);
        Assert.Equal(0.7f, Fill(player, "HealthFill"), 2);

        // lost is cleared first, so the check at 390 proves this defeat set it.
        LoseAnimationScreen.lost = false;
        player.GetHit(100, false, Vector2.left);
        // 70 − 100 ends at 0, not below.
        Assert.Equal(0, TestGame.Health(player));
        StandInHost.Frame();
        Assert.Equal(Scenes.LoseAnimation, StandInHost.CurrentScene);
        Assert.True(LoseAnimationScreen.lost);
        Assert.Equal(AreaName.Hollow, PlayerMovement.areaLastBeen);
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void GetHit_NoDamageWhileKnocked()
    {
        TestGame.Fresh();
        PlayerMovement player = TestGame.Level();

        player.GetHit(10, true, Vector2.right);
        Assert.True(player.IsKnocked());
        StandInHost.Seconds(0.5f);
        // While knocked, a second knocking hit returns false and does no damage, so health stays
        // at 90.
        Assert.False(player.GetHit(10, true, Vector2.right));
        Assert.Equal(90, TestGame.Health(player));
        // The knockback ends within 0.6 s more, that is, before about 1.1 s after the first hit.
        Assert.True(TestGame.RunUntil(() => !player.IsKnocked(), 0.6f));
        Assert.False(player.GetHit(10, false, Vector2.right));
        Assert.Equal(80, TestGame.Health(player));
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void BossBar_ShowsNameAndFillAndHides()
    {
        TestGame.Fresh();
        PlayerMovement player = TestGame.Level();
        Assert.False(TestGame.UI<Image>(player, "BossHealthFrame").enabled);

        player.SetBossName("ANIMATED ARMOR");
        player.SetBossHealth(100, 400);
        StandInHost.Seconds(1f);
        Assert.True(TestGame.UI<Text>(player, "BossName").enabled);
        Assert.Equal("ANIMATED ARMOR", TestGame.UI<Text>(player, "BossName").text);
        Assert.True(TestGame.UI<Image>(player, "BossHealthFrame").enabled && TestGame.UI<Image>(player, "BossHealthFill").enabled);
        // Calling SetBossHealth(100, 400) gives a fill of 100 / 400 = 0.25.
        Assert.Equal(0.25f, Fill(player, "BossHealthFill"), 2);

        player.HideBossHealth();
        Assert.False(TestGame.UI<Text>(player, "BossName").enabled || TestGame.UI<Image>(player, "BossHealthFrame").enabled || TestGame.UI<Image>(player, "BossHealthFill").enabled);
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void Camera_FollowsIsTakenOverAndReleasedAndChangesDistance()
    {
        TestGame.Fresh();
        PlayerMovement player = TestGame.Level();
        Transform camera = Camera.main.transform;

        player.transform.position = new Vector3(6f, 3f, 0f);
        StandInHost.Seconds(2f);
        // Following the player at (6, 3) puts the camera at z −8, the default distance.
        Near(new Vector3(6f, 3f, -8f), camera.position);

        player.TakeOverCamera(new Vector3(20f, 5f, 0f));
        player.SetFixedCameraDistance(12f);
        StandInHost.Seconds(3f);
        Near(new Vector3(20f, 5f, -12f), camera.position);

        player.TakeOverCamera(new Vector3(-4f, 9f, 0f), true);
        StandInHost.Seconds(2f);
        // With the flag set, the camera took the target's x of −4 but kept y 3, the player's
        // height, instead of 9.
        Near(new Vector3(-4f, 3f, -12f), camera.position);

        player.ReleaseCamera();
        player.UnsetFixedCameraDistance();
        StandInHost.Seconds(3f);
        // Both the release and the distance must be undone for the camera to return to following
        // at z −8.
        Near(new Vector3(6f, 3f, -8f), camera.position);
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void ChangeScene_SavesDestinationAndStartsThePlayerThere()
    {
        TestGame.Fresh();
        // The static save slot is set before the level is built, so ChangeScene writes to slot 2.
        PlayerMovement.saveSlot = 2;
        PlayerMovement player = TestGame.Level();

        player.ChangeScene("LevelMineBoss", new Vector2(-17f, 6.5f));
        StandInHost.Frame();

        Assert.Equal("LevelMineBoss", StandInHost.CurrentScene);
        Assert.Equal(new Vector3(-17f, 6.5f, 0f), Scenes.Player.transform.position);
        SaveData save = SaveDataManager.Load(2);
        // The area Mine is derived from the destination scene name LevelMineBoss, and the position
        // is saved as given.
        Assert.Equal(AreaName.Mine, save.areaName);
        Assert.Equal(new Vector2(-17f, 6.5f), save.position);
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void WorldState_IsKeptInTheSlotAndReadAfterLoad()
    {
        TestGame.Fresh();
        PlayerMovement player = TestGame.Level();
        Assert.False(player.IsBreakableObjectBroken(BreakableObjectName.HollowBreakableWall2));

        player.RegisterBreakableObject(BreakableObjectName.HollowBreakableWall2);
        player.FinishSpellEvent(SpellEventName.PortalSpawn2);
        player.StartEvent(EventName.Pillar);

        // Reloading the level reads the flags back from the slot. Only the registered wall and the
        // finished event read true, not their neighbours.
        player = TestGame.Level();
        Assert.True(player.IsBreakableObjectBroken(BreakableObjectName.HollowBreakableWall2));
        Assert.False(player.IsBreakableObjectBroken(BreakableObjectName.HollowBreakableWall1));
        Assert.True(player.IsSpellEventFinished(SpellEventName.PortalSpawn2));
        Assert.False(player.IsSpellEventFinished(SpellEventName.PortalSpawn));
        Assert.True(TestGame.Saved().events[(int)EventName.Pillar]);
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void GetVelocity_ReportsMotionAndKicksATouchableSwayingObject()
    {
        TestGame.Fresh();
        PlayerMovement player = TestGame.Level();
        SwayingObject plant = StandInHost.Build(() =>
        {
            SwayingObject s = new GameObject("Plant").AddComponent<SwayingObject>();
            s.transform.position = new Vector3(0.5f, 1f, 0f);
            Field.Set(s, "touchable", true);
            return s;
        });

        StandInHost.Frames(2);
        // The plant starts with a cooldown of 0, so the first push can kick it.
        Assert.Equal(0f, Field.Get<float>(plant, "cooldown"));
        player.transform.position += new Vector3(0.05f, 0f, 0f);
        // 0.05 units moved in one frame reads as a velocity of 3, which matches a 1/60 s frame
        // (0.05 × 60 = 3).
        Near(new Vector3(3f, 0f, 0f), player.GetVelocity(), 0.01f);
        StandInHost.Frame();
        // The rightward push turns into an angle velocity below −60, and it starts the plant's
        // cooldown.
        Assert.True(Field.Get<float>(plant, "angleVelocity") < -60f);
        Assert.True(Field.Get<float>(plant, "cooldown") > 0f);
        TestGame.AssertNoExceptions();
    }
}
