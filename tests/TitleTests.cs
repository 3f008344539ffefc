/*
 * Drives the title scene with key presses through StandInHost. Results are read from the printed
 * screen, the TitleScreenSystem's private fields, PlayerPrefs, the save folder and the audio
 * mixer. Start loads the scene and finds its single TitleScreenSystem; Keys taps each key and
 * waits a second so slides and fades finish. Both gather host reports, which NoExceptions checks
 * at the end. Restart resets the host and registers the scenes again before Start, so options and
 * bindings must come back from what was stored.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The title screen, keys pressed into the title scene the host builds (default keys: arrows
/// move, Z Jump and X Attack confirm, Escape Pause cancels), then the rules they rest on.
/// </summary>
public class TitleTests
{
    /// <summary>
    /// Reports gathered across Start, Keys and NoExceptions, so an exception raised in any step is
    /// still caught at the end.
    /// </summary>
    private readonly List<string> reports = new List<string>();
    private TitleScreenSystem title;
    /// <summary>
    /// The save folder from TestGame.Fresh, where KeyBindings.json is looked for.
    /// </summary>
    private string dir;

    private void Start()
    {
        StandInHost.LoadScene("Title");
        // A second of frames lets the title screen finish opening before any key is pressed.
        StandInHost.Seconds(1f);
        title = TestGame.ObjectsOf<TitleScreenSystem>().Single();
        reports.AddRange(StandInHost.TakeReports());
    }

    // A new run of the program on the same save folder: the engine and the input asset start over.
    private void Restart()
    {
        StandInHost.Reset();
        // Registering the scenes between Reset and Start lets the Title scene be loaded again.
        Scenes.RegisterAll();
        Start();
    }

    // As the host's key command: pressed for one frame, released, then 1 s of frames.
    private void Keys(params string[] keys)
    {
        foreach (string key in keys)
        {
            StandInHost.SetControl("<Keyboard>/" + key, 1f);
            StandInHost.Frame();
            StandInHost.SetControl("<Keyboard>/" + key, 0f);
            StandInHost.Seconds(1f);
            // Reports are taken after every key so that none are lost between presses.
            reports.AddRange(StandInHost.TakeReports());
        }
    }

    // The row of the printout marked as the option at the cursor.
    private static string AtCursor()
    {
        // Single throws unless exactly one printed row starts with "> ", so a missing or doubled
        // cursor fails the test; Substring(2) drops the marker.
        return ScreenPrinter.Describe().Split('\n').Single(l => l.StartsWith("> ")).Substring(2).Trim();
    }

    private Text Label(string field) => Field.Get<Text>(title, field);
    private Text[] Labels(string field) => Field.Get<Text[]>(title, field);
    private Vector2 ScreenAt(string field) => Field.Get<Image>(title, field).rectTransform.anchoredPosition;

    private void NoExceptions()
    {
        reports.AddRange(StandInHost.TakeReports());
        TestGame.AssertNoExceptions(reports);
    }

    private static float Mixer(TitleScreenSystem title, string name)
    {
        // The level is read from the mixer held in the private audioMixer field, so the test sees
        // the value the title screen set.
        Field.Get<AudioMixer>(title, "audioMixer").GetFloat(name, out float value);
        return value;
    }

    //====================================================================================
    // What each screen does
    //====================================================================================
    [Fact]
    public void MainMenu_CursorMovesConfirmSlidesInOptionsCancelGoesBack()
    {
        dir = TestGame.Fresh();
        Start();
        Assert.Equal("START", AtCursor());
        Keys("downArrow");
        Assert.Equal("OPTIONS", AtCursor());

        // Z is held for 6 frames instead of tapped so the slide can be caught midway: the options
        // screen is still between -1900 and -100, and input is refused.
        StandInHost.SetControl("<Keyboard>/z", 1f);
        StandInHost.Frames(6);
        StandInHost.SetControl("<Keyboard>/z", 0f);
        Assert.InRange(ScreenAt("optionsScreen").x, -1900f, -100f);
        Assert.False(Field.Get<bool>(title, "acceptingInput"));
        // 0.8 s later the options screen rests near 0 and the main screen has been pushed to about
        // 2000.
        StandInHost.Seconds(0.8f);
        Assert.InRange(ScreenAt("optionsScreen").x, -10f, 0f);
        Assert.InRange(ScreenAt("mainScreen").x, 1990f, 2000f);
        Assert.Equal("WINDOWED", AtCursor());

        Keys("escape");
        Assert.InRange(ScreenAt("mainScreen").x, -10f, 0f);
        Assert.Equal("START", AtCursor());
        Assert.Contains("sound: Cancel", reports);
        NoExceptions();
    }

    [Fact]
    public void NewGame_Slot2Casual_WritesSlotAndCommonThenLevelForest()
    {
        dir = TestGame.Fresh();
        Start();
        // Z opens the slots, down moves to the second slot, and Z picks it, leaving the cursor on
        // NORMAL; down and Z then choose the next entry, which the save records as casualMode.
        Keys("z", "downArrow", "z");
        Assert.Equal("NORMAL", AtCursor());
        Keys("downArrow", "z");
        // The extra 0.1 s lets the scene switch finish before CurrentScene is read.
        StandInHost.Seconds(0.1f);

        Assert.Equal("LevelForest", StandInHost.CurrentScene);
        // The second slot on screen is saved as index 1, and slot 0 stays absent.
        Assert.Equal(1, PlayerMovement.saveSlot);
        Assert.True(SaveDataManager.CheckExist(1));
        Assert.True(SaveDataManager.Load(1).casualMode);
        Assert.Equal(AreaName.Forest, SaveDataManager.Load(1).areaName);
        Assert.True(SaveDataManager.LoadCommon().hasSave);
        Assert.False(SaveDataManager.CheckExist(0));
        NoExceptions();
    }

    [Fact]
    public void Continue_SavedSlotOpensItsAreaWithThePlayerAtTheSavedPosition()
    {
        dir = TestGame.Fresh();
        SaveData saved = SaveDataManager.GetInitializedSaveData();
        saved.areaName = AreaName.Pit;
        saved.position = new Vector2(5f, 2f);
        SaveDataManager.Save(saved, 1);
        Start();
        // Detail label 1 belongs to the second slot, the one saved above.
        Assert.Equal("SAVED GAME", Labels("saveSlotDetailTexts")[1].text);

        Keys("z", "downArrow", "z");
        StandInHost.Seconds(0.1f);

        Assert.Equal("LevelPit", StandInHost.CurrentScene);
        Assert.Equal(1, PlayerMovement.saveSlot);
        Assert.Equal(AreaName.Pit, PlayerMovement.areaLastBeen);
        // The saved 2D position (5, 2) places the player at z 0.
        Assert.Equal(new Vector3(5f, 2f, 0f), Scenes.Player.transform.position);
        Assert.True(SaveDataManager.LoadCommon().hasSave);
        NoExceptions();
    }

    [Fact]
    public void Delete_RightThenConfirmEmptiesTheSlotLeftReturnsToPlay()
    {
        dir = TestGame.Fresh();
        SaveDataManager.Save(SaveDataManager.GetInitializedSaveData(), 1);
        Start();
        // Right arrow switches the slot list to delete mode, so the row at the cursor reads DELETE
        // SLOT 2.
        Keys("z", "downArrow", "rightArrow");
        Assert.Equal("DELETE SLOT 2   SAVED GAME", AtCursor());

        // In delete mode, confirming removes the save at once and the row updates to EMPTY.
        Keys("z");
        Assert.False(SaveDataManager.CheckExist(1));
        Assert.Equal("DELETE SLOT 2   EMPTY", AtCursor());

        Keys("leftArrow");
        Assert.Equal("SLOT 2   EMPTY", AtCursor());
        NoExceptions();
    }

    [Fact]
    public void Options_ChangedAndLeft_KeptInPlayerPrefsAndShownAfterRestart()
    {
        dir = TestGame.Fresh();
        Start();
        Keys("downArrow", "z", "z");
        Assert.Equal("FULLSCREEN", AtCursor());
        // One left on resolution gives 1600*900; two lefts on music and one on SFX leave 18 and
        // 19. The mixer levels of -2 and -1 show each step is 1 on the mixer, with 20 mapping to
        // 0.
        Keys("downArrow", "leftArrow", "downArrow", "leftArrow", "leftArrow", "downArrow", "leftArrow");
        Assert.Equal("1600*900", Labels("optionsOptions")[1].text);
        Assert.Equal((1600, 900), (Screen.width, Screen.height));
        Assert.Equal("MUSIC:18", Labels("optionsOptions")[2].text);
        Assert.Equal(-2f, Mixer(title, "Music"));
        Assert.Equal("SFX:19", AtCursor());
        Assert.Equal(-1f, Mixer(title, "SFX"));

        Keys("escape");
        // -1 is what GetInt returns for a missing key, so each expected number shows that leaving
        // options saved that setting.
        Assert.Equal(new[] { 3, 18, 19, 1 }, new[] { "Resolutions", "MusicVolume", "SfxVolume", "Fullscreen" }.Select(k => PlayerPrefs.GetInt(k, -1)));

        // After Restart, labels, mixer and full screen must all come back from PlayerPrefs.
        Restart();
        Assert.Equal(new[] { "FULLSCREEN", "1600*900", "MUSIC:18", "SFX:19" }, Labels("optionsOptions").Take(4).Select(t => t.text));
        Assert.Equal(-2f, Mixer(title, "Music"));
        Assert.True(Screen.fullScreen);
        NoExceptions();
    }

    [Fact]
    public void Controls_JumpReboundToJ_WrittenLoadedAtNextStartAndJConfirms()
    {
        dir = TestGame.Fresh();
        Start();
        Keys("downArrow", "z", "upArrow", "upArrow", "z");
        Assert.Equal("MOVE UP   Up Arrow Key", AtCursor());
        Keys("downArrow", "downArrow", "downArrow", "downArrow", "z");
        // Choosing JUMP clears its label while a key is awaited, and the next key pressed, J,
        // becomes the binding.
        Assert.Equal("", Label("controlsJumpText").text);
        Keys("j");
        Assert.Equal("JUMP   J Key", AtCursor());

        Keys("escape");
        // Leaving options writes the bindings into KeyBindings.json in the save folder.
        Assert.Contains("<Keyboard>/j", File.ReadAllText(Path.Combine(dir, "KeyBindings.json")));

        Restart();
        // Z was the jump key and no longer confirms, so the cursor stays on OPTIONS; J now
        // confirms, opening options and then controls, where the jump label reads J Key.
        Keys("downArrow", "z");
        Assert.Equal("OPTIONS", AtCursor());
        Keys("j", "upArrow", "upArrow", "j");
        Assert.Equal("J Key", Label("controlsJumpText").text);
        NoExceptions();
    }

    [Fact]
    public void Credits_WritesSlot0AtThePitWithTheFirstAbilityAndLoadsLevelPit()
    {
        dir = TestGame.Fresh();
        Start();
        // Up from START wraps round to CREDITS.
        Keys("upArrow");
        Assert.Equal("CREDITS", AtCursor());
        Keys("z");
        StandInHost.Seconds(0.1f);

        Assert.Equal("LevelPit", StandInHost.CurrentScene);
        Assert.Equal(0, PlayerMovement.saveSlot);
        SaveData slot = SaveDataManager.Load(0);
        Assert.Equal(AreaName.Pit, slot.areaName);
        // Credits write slot 0 at the Pit at (0, 30.78) with only the first ability set.
        Assert.Equal(new Vector2(0f, 30.78f), slot.position);
        Assert.True(slot.abilities[0]);
        Assert.DoesNotContain(true, slot.abilities.Skip(1));
        Assert.True(SaveDataManager.LoadCommon().hasSave);
        NoExceptions();
    }

    [Fact]
    public void Quit_CurtainFadesThenTheApplicationQuits()
    {
        dir = TestGame.Fresh();
        Start();
        Keys("downArrow", "downArrow");
        // X is held for 30 frames two rows below START. The curtain is then about half faded and
        // no quit has been requested yet; 0.6 s later the quit is requested while the scene is
        // still Title.
        StandInHost.SetControl("<Keyboard>/x", 1f);
        StandInHost.Frames(30);
        StandInHost.SetControl("<Keyboard>/x", 0f);

        Assert.False(StandInHost.QuitRequested);
        Assert.InRange(Field.Get<Image>(title, "curtain").color.a, 0.4f, 0.6f);
        StandInHost.Seconds(0.6f);
        Assert.True(StandInHost.QuitRequested);
        Assert.Equal("Title", StandInHost.CurrentScene);
        NoExceptions();
    }

    //====================================================================================
    // Rules
    //====================================================================================
    [Fact]
    public void CursorWraps_OnTheMainMenuAndOverTheSaveSlotsAndBack()
    {
        dir = TestGame.Fresh();
        Start();
        Keys("upArrow");
        Assert.Equal("CREDITS", AtCursor());
        Keys("downArrow");
        Assert.Equal("START", AtCursor());

        // In the slot list, up from the first slot wraps to BACK and down from BACK wraps to SLOT
        // 1.
        Keys("z", "upArrow");
        Assert.Equal("BACK", AtCursor());
        Keys("downArrow");
        Assert.Equal("SLOT 1   EMPTY", AtCursor());
        NoExceptions();
    }

    [Fact]
    public void DeleteMode_EverySlotReadsDeleteSlotNInRed_PlayModeWhiteAgain()
    {
        dir = TestGame.Fresh();
        Start();
        Keys("z", "rightArrow");
        Text[] names = Labels("saveSlotNameTexts");
        Text[] details = Labels("saveSlotDetailTexts");
        Assert.Equal(new[] { "DELETE SLOT 1", "DELETE SLOT 2", "DELETE SLOT 3", "DELETE SLOT 4" }, names.Select(t => t.text));
        // In delete mode names and details both turn red, and in play mode both go back to white;
        // the instruction points to the other mode.
        Assert.All(names.Concat(details), t => Assert.Equal(Color.red, t.color));
        Assert.Equal("<- PLAY", Label("saveModeInstructionText").text);

        Keys("leftArrow");
        Assert.Equal(new[] { "SLOT 1", "SLOT 2", "SLOT 3", "SLOT 4" }, names.Select(t => t.text));
        Assert.All(names.Concat(details), t => Assert.Equal(Color.white, t.color));
        Assert.Equal("-> DELETE", Label("saveModeInstructionText").text);
        NoExceptions();
    }

    [Fact]
    public void Volume_AtZeroTheMixerIsMinus80_AtStartAndFromTheOptions()
    {
        dir = TestGame.Fresh();
        // Volumes are stored before Start. Music 1 maps to -19 (1 − 20), while 0 maps to -80
        // instead of -20.
        PlayerPrefs.SetInt("MusicVolume", 1);
        PlayerPrefs.SetInt("SfxVolume", 0);
        Start();
        Assert.Equal(-19f, Mixer(title, "Music"));
        Assert.Equal(-80f, Mixer(title, "SFX"));

        Keys("downArrow", "z", "downArrow", "downArrow", "leftArrow");
        Assert.Equal("MUSIC:0", AtCursor());
        Assert.Equal(-80f, Mixer(title, "Music"));
        NoExceptions();
    }

    [Fact]
    public void GamepadControls_LabelsNamedForTheConnectedPad_RebindThenResetRestoresDefaults()
    {
        dir = TestGame.Fresh();
        // Once a gamepad is connected, the labels use its button names: Cross for jump and RT for
        // dash.
        StandInHost.ConnectGamepad("dualshock");
        Start();
        Keys("downArrow", "z", "upArrow", "upArrow", "upArrow", "z");
        Assert.Equal("JUMP   Cross", AtCursor());
        Assert.Equal("RT", Label("controlsDashGamepadText").text);

        Keys("z");
        // The pad's north button, pressed while jump awaits a key, becomes the new binding and is
        // shown as Triangle.
        StandInHost.SetControl("<Gamepad>/buttonNorth", 1f);
        StandInHost.Frame();
        StandInHost.SetControl("<Gamepad>/buttonNorth", 0f);
        StandInHost.Seconds(1f);
        Assert.Equal("JUMP   Triangle", AtCursor());

        // Two ups and Z reach the reset entry, which restores jump to Cross.
        Keys("upArrow", "upArrow", "z");
        Assert.Equal("Cross", Label("controlsJumpGamepadText").text);
        NoExceptions();
    }
}
