/*
 * Builds each kind of level object in a fresh level, moves the player into its colliders, advances
 * simulated time through StandInHost, and then checks the camera, the current scene and the saved
 * slot. Every test starts with TestGame.Fresh, so save data and static flags from earlier tests
 * don't carry over. Factories such as Transition, Room and Portal create their parts inside
 * StandInHost.Build callbacks. Many tests call TestGame.Level again, rebuild the object and check
 * that state saved earlier is read back on load. Every test ends with AssertNoExceptions, so an
 * error logged anywhere in the run fails it.
 */
using System.Collections.Generic;
using Live2D.Cubism.Core;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Level objects put into a level scene built by the host, their serialized fields
/// filled as a scene file would, and the lose-animation scene reached from a defeat or a gallery.
/// </summary>
public class LevelObjectTests
{
    /// <summary>
    /// Only x and y are compared, with a 0.05 tolerance. The camera's z is its distance from the
    /// player (z −8 by default, as PlayerTests shows), so it is left out.
    /// </summary>
    private static void CameraAt(float x, float y)
    {
        Vector3 camera = Camera.main.transform.position;
        Assert.True(Mathf.Abs(camera.x - x) < 0.05f && Mathf.Abs(camera.y - y) < 0.05f, $"camera at {camera}");
    }

    /// <summary>A child holding a box collider of that size at that position.</summary>
    private static BoxCollider2D Box(Transform parent, string name, Vector3 position, Vector2 size)
    {
        GameObject go = new GameObject(name);
        // Parenting happens before the world position is set, so the child ends at the given world
        // position whatever the parent's transform is.
        go.transform.SetParent(parent, false);
        go.transform.position = position;
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.size = size;
        return box;
    }

    private static Transform Point(string name, Vector3 position)
    {
        Transform t = new GameObject(name).transform;
        t.position = position;
        return t;
    }

    /// <summary>
    /// The player is teleported to height 1 and two seconds are run, giving the camera time to ease
    /// onto its new target before CameraAt reads it.
    /// </summary>
    private static void Walk(PlayerMovement player, float x)
    {
        player.transform.position = new Vector3(x, 1f, 0f);
        StandInHost.Seconds(2f);
    }

    /// <summary>An area transition at x 10: camera box 10 wide, transition box at its right end, camera target at (10, 4).</summary>
    private static AreaTransition Transition(string destination, Vector2 position, bool mineToPit = false)
    {
        // The camera box spans x 5..15, and the transition box spans x 13..15, which lies inside
        // the camera box. Standing at x 7 takes over the camera, and x 14 also triggers the scene
        // change.
        return StandInHost.Build(() =>
        {
            AreaTransition t = new GameObject("AreaTransition").AddComponent<AreaTransition>();
            Field.Set(t, "destination", destination);
            Field.Set(t, "destinationPosition", position);
            Field.Set(t, "cameraTakeOverBox", Box(t.transform, "CameraBox", new Vector3(10f, 1f, 0f), new Vector2(10f, 6f)));
            Field.Set(t, "transitionBox", Box(t.transform, "TransitionBox", new Vector3(14f, 1f, 0f), new Vector2(2f, 6f)));
            Field.Set(t, "cameraTarget", Point("CameraTarget", new Vector3(10f, 4f, 0f)));
            // When this is true, the destination and position are not used: the MineToPit test
            // passes "LevelUnused" and zero, yet lands in the boss scene or the pit.
            Field.Set(t, "mineToPitTransition", mineToPit);
            return t;
        });
    }

    [Fact]
    public void AreaTransition_HoldsTheCameraReleasesItAndChangesScene()
    {
        TestGame.Fresh();
        PlayerMovement player = TestGame.Level();
        Transition("LevelDeepForest", new Vector2(-30f, 2f));

        // x 7 is inside the camera box (5..15) but not in the transition box (13..15), so the
        // camera goes to the target (10, 4) and no scene change happens.
        Walk(player, 7f);
        CameraAt(10f, 4f);
        // x 0 is outside both boxes, so the camera is released and follows the player at (0, 1),
        // and the scene stays LevelForest.
        Walk(player, 0f);
        CameraAt(0f, 1f);
        Assert.Equal("LevelForest", StandInHost.CurrentScene);

        player.transform.position = new Vector3(14f, 1f, 0f);
        StandInHost.Frames(2);
        Assert.Equal("LevelDeepForest", StandInHost.CurrentScene);
        // Scenes.Player is the player of the newly loaded scene. The Vector2 destination becomes a
        // position with z 0, and the saved area follows from the destination scene's name.
        Assert.Equal(new Vector3(-30f, 2f, 0f), Scenes.Player.transform.position);
        Assert.Equal(AreaName.DeepForest, TestGame.Saved().areaName);
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void AreaTransition_MineToPitGoesToTheBossUntilItsRoomIsClearedThenToThePit()
    {
        TestGame.Fresh();
        PlayerMovement player = TestGame.Level("LevelMine");
        Transition("LevelUnused", Vector2.zero, true);
        player.transform.position = new Vector3(14f, 1f, 0f);
        StandInHost.Frames(2);
        // Before RockPiercer's room is cleared, the mine-to-pit transition lands in the boss scene
        // at (−17.03, 6.73) whatever destination was configured.
        Assert.Equal("LevelMineBoss", StandInHost.CurrentScene);
        Assert.Equal(new Vector3(-17.03f, 6.73f, 0f), Scenes.Player.transform.position);

        // The cleared room is recorded through the boss scene's player. The next
        // TestGame.Level("LevelMine") sees it, and the transition has to be rebuilt because the
        // reloaded level has none.
        Scenes.Player.ClearEnemyRoom(EnemyRoomName.RockPiercer);
        player = TestGame.Level("LevelMine");
        Transition("LevelUnused", Vector2.zero, true);
        player.transform.position = new Vector3(14f, 1f, 0f);
        StandInHost.Frames(2);
        Assert.Equal("LevelPit", StandInHost.CurrentScene);
        Assert.Equal(new Vector3(0f, 30f, 0f), Scenes.Player.transform.position);
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void CameraTakeOverer_HoldsTheCameraInItsBoxAndReleasesIt()
    {
        TestGame.Fresh();
        PlayerMovement player = TestGame.Level();
        StandInHost.Build(() =>
        {
            CameraTakeOverer c = new GameObject("CameraTakeOverer").AddComponent<CameraTakeOverer>();
            // The box is centred at x −10 with width 8, so it spans x −6..−14. Walking to x −7 is
            // inside it, and x 3 is outside.
            c.transform.position = new Vector3(-10f, 1f, 0f);
            Field.Set(c, "box", c.gameObject.AddComponent<BoxCollider2D>());
            // The field and GetComponent refer to the same collider, since it is the only
            // BoxCollider2D on that object.
            c.GetComponent<BoxCollider2D>().size = new Vector2(8f, 6f);
            Field.Set(c, "cameraTarget", Point("CameraTarget", new Vector3(-12f, 6f, 0f)));
        });

        Walk(player, -7f);
        CameraAt(-12f, 6f);
        Walk(player, 3f);
        CameraAt(3f, 1f);
        TestGame.AssertNoExceptions();
    }

    /// <summary>A room over x 5..15 holding the given enemies.</summary>
    private static EnemyRoomSystem Room(EnemyRoomName name, params EnemyMovementBase[] enemies)
    {
        return StandInHost.Build(() =>
        {
            EnemyRoomSystem room = new GameObject("EnemyRoom").AddComponent<EnemyRoomSystem>();
            Field.Set(room, "enemyRoomName", name);
            // The box is centred at (10, 2) with size 10×6, so it spans x 5..15 and y −1..5. The
            // player at (7, 1) or (10, 1) is inside it.
            Field.Set(room, "roomBox", Box(room.transform, "RoomBox", new Vector3(10f, 2f, 0f), new Vector2(10f, 6f)));
            Field.Set(room, "enemies", new List<EnemyMovementBase>(enemies));
            return room;
        });
    }

    [Fact]
    public void EnemyRoomSystem_ActivatesItsEnemiesAndIsSavedClearedWhenAllAreBeaten()
    {
        TestGame.Fresh();
        PlayerMovement player = TestGame.Level("LevelHollow");
        // The slime is deactivated in its setup callback, so the test can see the room switch it
        // on. The armor starts active and is activated through its animator trigger instead.
        SlimeMovement slime = TestGame.Enemy<SlimeMovement>(new Vector3(12f, 1f, 0f), e => e.gameObject.SetActive(false));
        AnimatedArmorMovement armor = TestGame.Enemy<AnimatedArmorMovement>(new Vector3(14f, 1f, 0f));
        Room(EnemyRoomName.Hollow2, slime, armor);

        StandInHost.Seconds(1f);
        // Before the player is moved into the room, the slime stays off and the static boss-fight
        // flag stays false.
        Assert.False(slime.gameObject.activeSelf || EnemyRoomSystem.currentlyPlayerIsInABossFight);
        player.transform.position = new Vector3(7f, 1f, 0f);
        StandInHost.Frame();
        Assert.True(slime.gameObject.activeSelf);
        Assert.True(EnemyRoomSystem.currentlyPlayerIsInABossFight);
        // The armor's Activate trigger may arrive after a delay, so the test polls for up to 2.5
        // s.
        Assert.True(TestGame.RunUntil(() => TestGame.AnimatorOf(armor).triggers.Contains("Activate"), 2.5f));

        Assert.True(slime.GetHit(100, true, PlayerAttackType.NormalAttack));
        StandInHost.Frames(3);
        // Beating only one of the room's two enemies must not mark the room cleared, even after
        // three frames.
        Assert.False(player.IsEnemyRoomCleared(EnemyRoomName.Hollow2));
        armor.Defeated();
        StandInHost.Frame();
        // Cleared rooms are saved as booleans indexed by the EnemyRoomName value.
        Assert.True(TestGame.Saved().enemyRooms[(int)EnemyRoomName.Hollow2]);

        player = TestGame.Level("LevelHollow");
        slime = TestGame.Enemy<SlimeMovement>(new Vector3(12f, 1f, 0f));
        Room(EnemyRoomName.Hollow2, slime);
        Walk(player, 10f);
        // On the reload the room is already cleared, so the slime ends inactive even with the
        // player standing inside the room at x 10.
        Assert.False(slime.gameObject.activeSelf);
        TestGame.AssertNoExceptions();
    }

    /// <summary>A breakable wall of the given kind ("Normal", "KineticBlast" or "PowerStrike") at x 3.</summary>
    private static BreakableWallMovement Wall(BreakableObjectName name, string kind)
    {
        return TestGame.Enemy<BreakableWallMovement>(new Vector3(3f, 1f, 0f), w =>
        {
            Field.Set(w, "breakableObjectName", name);
            Field.Set(w, "immuneSound", new AudioClip("Immune"));
            // WallType is a non-public nested enum, so it is found by reflection and parsed from
            // the name. A kind that isn't exactly a member name makes Enum.Parse throw.
            System.Type wallType = typeof(BreakableWallMovement).GetNestedType("WallType", System.Reflection.BindingFlags.NonPublic);
            Field.Set(w, "wallType", System.Enum.Parse(wallType, kind));
        });
    }

    [Fact]
    public void BreakableWall_BrokenSpawnsItsEffectIsRegisteredAndIsGoneOnLoad()
    {
        TestGame.Fresh();
        PlayerMovement player = TestGame.Level();
        BreakableWallMovement wall = Wall(BreakableObjectName.ForestBreakableWall1, "Normal");
        StandInHost.Frame();

        // One 50-damage normal attack breaks a Normal wall.
        Assert.True(wall.GetHit(50, true, PlayerAttackType.NormalAttack));
        StandInHost.Frames(2);
        // Unity's overloaded == returns true for a destroyed object even though the reference
        // still exists, so this checks that the wall was destroyed.
        Assert.True(wall == null);
        Assert.NotEmpty(TestGame.Named("wallBreakEffect"));
        Assert.True(TestGame.Saved().breakableObjects[(int)BreakableObjectName.ForestBreakableWall1]);

        TestGame.Level();
        wall = Wall(BreakableObjectName.ForestBreakableWall1, "Normal");
        // On a level load after the wall has been registered as broken, a wall with the same
        // BreakableObjectName is destroyed within two frames, without being hit.
        StandInHost.Frames(2);
        Assert.True(wall == null);
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void BreakableWall_ImmuneWallUndoesOtherDamageWithTheImmuneSound()
    {
        TestGame.Fresh();
        TestGame.Level();
        BreakableWallMovement blastWall = Wall(BreakableObjectName.ForestKineticBlastWall1, "KineticBlast");
        StandInHost.Frame();
        // Reports gathered so far are drained here, so the check at 213 only sees sounds from the
        // PowerStrike hit.
        StandInHost.TakeReports();

        blastWall.GetHit(20, true, PlayerAttackType.PowerStrike);
        StandInHost.Frame();
        // Health stays at 50 because a KineticBlast wall takes no damage from PowerStrike. The
        // matching attack then takes 50 − 20 = 30.
        Assert.Equal(50, TestGame.Health(blastWall));
        Assert.Contains("sound: Immune", StandInHost.TakeReports());
        blastWall.GetHit(20, true, PlayerAttackType.KineticBlast);
        StandInHost.Frame();
        Assert.Equal(30, TestGame.Health(blastWall));

        TestGame.Level();
        BreakableWallMovement strikeWall = Wall(BreakableObjectName.DeepForestKineticBlastWall1, "PowerStrike");
        StandInHost.Frame();
        strikeWall.GetHit(60, true, PlayerAttackType.KineticBlast);
        StandInHost.Frame();
        // A PowerStrike wall ignores the 60-damage KineticBlast hit. The same 60 as PowerStrike is
        // at least its 50 health, so it breaks.
        Assert.Equal(50, TestGame.Health(strikeWall));
        strikeWall.GetHit(60, true, PlayerAttackType.PowerStrike);
        StandInHost.Frames(2);
        Assert.True(strikeWall == null);
        TestGame.AssertNoExceptions();
    }

    /// <summary>A PortalSpawn spell event whose target is a portal with an appear effect.</summary>
    private static (SpellEvent, PortalMovement) Portal()
    {
        // The portal is assigned inside the Build callback and captured through this local, so it
        // can be returned next to the spell event.
        PortalMovement portal = null;
        SpellEvent spellEvent = StandInHost.Build(() =>
        {
            portal = new GameObject("Portal").AddComponent<PortalMovement>();
            Field.Set(portal, "appearEffect", Scenes.MakePrefab("AppearEffect"));
            SpellEvent e = new GameObject("SpellEvent").AddComponent<SpellEvent>();
            Field.Set(e, "spellEventName", SpellEventName.PortalSpawn);
            Field.Set(e, "targetObjects", new[] { portal.gameObject });
            Field.Set(e, "effects", new GameObject[0]);
            return e;
        });
        // One frame runs after building so the spell event can set the portal's active state from
        // the save before the tests inspect it.
        StandInHost.Frame();
        return (spellEvent, portal);
    }

    [Fact]
    public void SpellEvent_PortalStartsOffAndActivateRecordsTheEventAndOpensItWithItsEffect()
    {
        TestGame.Fresh();
        TestGame.Level("LevelHollow");
        (SpellEvent spellEvent, PortalMovement portal) = Portal();
        Assert.False(portal.gameObject.activeSelf);

        spellEvent.Activate();
        StandInHost.Frame();
        Assert.True(portal.gameObject.activeSelf);
        // Exactly one effect, named after the "AppearEffect" prefab, is spawned when the portal
        // opens.
        Assert.Single(TestGame.Named("AppearEffect"));
        Assert.True(TestGame.Saved().spellEvents[(int)SpellEventName.PortalSpawn]);
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void SpellEvent_FinishedSpellEventReopensThePortalOnLoadWithoutItsEffect()
    {
        TestGame.Fresh();
        SaveData save = SaveDataManager.GetInitializedSaveData();
        // The finished flag is written into slot 0 before the level loads, so the spell event
        // reads it at startup.
        save.spellEvents[(int)SpellEventName.PortalSpawn] = true;
        SaveDataManager.Save(save, 0);
        TestGame.Level("LevelHollow");

        (SpellEvent spellEvent, PortalMovement portal) = Portal();
        Assert.True(portal.gameObject.activeSelf);
        spellEvent.Activate();
        StandInHost.Frame();
        // Activating an already finished event still shows the portal but spawns no appear effect.
        Assert.Empty(TestGame.Named("AppearEffect"));
        TestGame.AssertNoExceptions();
    }

    /// <summary>The slot, saved in the area at the position, is continued and the player beaten there; answers the lose animation's animator.</summary>
    private static Animator DefeatIn(AreaName area, Vector2 position)
    {
        TestGame.Fresh();
        SaveData save = SaveDataManager.GetInitializedSaveData();
        save.areaName = area;
        save.position = position;
        SaveDataManager.Save(save, 0);
        // The scene is loaded from the save, which puts the player at the saved position in the
        // area's level.
        SaveDataManager.LoadScene(save);
        StandInHost.Frame();

        // 500 damage takes the player's 100 health to zero, so the lose-animation scene opens
        // within two frames.
        Scenes.Player.GetHit(500, false, Vector2.right);
        StandInHost.Frames(2);
        Assert.Equal(Scenes.LoseAnimation, StandInHost.CurrentScene);
        // The animation is driven by the animator on the first CubismModel in the scene, and it
        // starts in the "Loop" state.
        Animator animation = TestGame.ObjectsOf<CubismModel>()[0].GetComponent<Animator>();
        Assert.Equal("Loop", animation.currentState);
        return animation;
    }

    [Fact]
    public void LoseAnimation_DefeatPlaysTheAreaAnimationProceedsAndHoldingConfirmReturnsToTheSlotLevel()
    {
        Animator animation = DefeatIn(AreaName.Mine, new Vector2(5f, 2f));
        Assert.Equal(EventAnimationName.Mine, LoseAnimationScreen.animationName);
        // The defeat also unlocks the area's event scene in the common (slot-independent) data
        // loaded by LoadCommon.
        Assert.True(SaveDataManager.LoadCommon().eventScenesUnlocked[(int)EventAnimationName.Mine]);

        TestGame.Press("<Keyboard>/z");
        Assert.Equal("Finish", animation.currentState);
        Assert.Contains("sound: Confirm", StandInHost.TakeReports());
        StandInHost.Seconds(2f);
        Assert.Equal("After", animation.currentState);
        StandInHost.SetControl("<Keyboard>/z", 1f);
        // After 1.4 s of holding z the scene has not changed, and it has changed by 1.7 s, so the
        // hold needed to leave lies between those times.
        StandInHost.Seconds(1.4f);
        Assert.Equal(Scenes.LoseAnimation, StandInHost.CurrentScene);
        Assert.True(TestGame.RunUntil(() => StandInHost.CurrentScene == "LevelMine", 0.3f));
        StandInHost.SetControl("<Keyboard>/z", 0f);
        StandInHost.Frame();
        Assert.Equal(new Vector3(5f, 2f, 0f), Scenes.Player.transform.position);
        // Returning to the level restores the player to the saved position (5, 2) with full health
        // of 100.
        Assert.Equal(100, TestGame.Health(Scenes.Player));
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void LoseAnimation_ADefeatInDepthPlaysItsAnimationAndHoldingConfirmInLoopLeaves()
    {
        DefeatIn(AreaName.Depth, Vector2.zero);
        Assert.Equal(EventAnimationName.Depth, LoseAnimationScreen.animationName);
        // 2.1 s pass with no input before z is held. Holding it then reaches LevelDepth within 1.6
        // s.
        StandInHost.Seconds(2.1f);
        StandInHost.SetControl("<Keyboard>/z", 1f);
        Assert.True(TestGame.RunUntil(() => StandInHost.CurrentScene == "LevelDepth", 1.6f));
        TestGame.AssertNoExceptions();
    }

    [Fact]
    public void LoseAnimation_GalleryLeavesOnOnePressInTheAfterState()
    {
        TestGame.Fresh();
        SaveDataManager.Save(SaveDataManager.GetInitializedSaveData(), 0);
        // lost is set to false and animationName is set directly, which opens the scene as the
        // gallery does, without a defeat.
        LoseAnimationScreen.lost = false;
        LoseAnimationScreen.animationName = EventAnimationName.HoodedGoblin;
        StandInHost.LoadScene(Scenes.LoseAnimation);
        StandInHost.Frame();
        Animator animation = TestGame.ObjectsOf<CubismModel>()[0].GetComponent<Animator>();
        // With lost false, the game-over text is disabled.
        Assert.False(Field.Get<Text>(TestGame.ObjectsOf<LoseAnimationScreen>()[0], "gameoverText").enabled);

        TestGame.Press("<Keyboard>/x");
        Assert.Equal("Finish", animation.currentState);
        StandInHost.Seconds(1.5f);
        Assert.Equal("After", animation.currentState);
        TestGame.Press("<Keyboard>/x");
        // In the gallery, a single press in "After" leaves without a hold, unlike after a defeat.
        // With the initialized save in slot 0, the scene reached is LevelForest.
        Assert.True(TestGame.RunUntil(() => StandInHost.CurrentScene == "LevelForest", 1.3f));
        TestGame.AssertNoExceptions();
    }
}
