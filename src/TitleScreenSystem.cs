/*
 * Runs the title menu. On load it restores display, audio and binding settings and fades in a
 * black curtain, then lets the player move a cursor over lists of Text options on screens that
 * slide in horizontally. Update handles the main screen and moves the shared cursorPos on every
 * screen except the save screen. Each other screen runs its own per-frame loop as a coroutine that
 * reads PlayerInput presses against cursorPos. ChangeScreen clears acceptingInput and resets
 * cursorPos to 0 for every slide, so each screen starts on its first row and ignores presses
 * mid-slide. Display and volume choices go to PlayerPrefs, binding overrides to a JSON file, and
 * game progress through SaveDataManager before a curtain fade loads a level scene.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using UnityEngine.Audio;

/// <summary>
/// Needs a PlayerInput on the same GameObject, fetched in Start, since every press is read from its
/// actions.
/// </summary>
public class TitleScreenSystem : MonoBehaviour
{
    //====================================================================================
    // Screen Enums
    //====================================================================================
    enum ScreenType
    {
        /// <summary>
        /// Update's switch on currentScreen picks which Text list HandleCursor wraps over; the
        /// screen coroutines set currentScreen on entry and exit so the right list is active.
        /// </summary>
        Main,
        Save,
        Options,
        ControlsGamepad,
        ControlsKeyboard,
        DifficultySelection
    }

    //====================================================================================
    // Inspector Variables
    //====================================================================================
    [Header("Audio")]
    [SerializeField] private AudioSource audioSourceSfx;
    /// <summary>
    /// Must expose float parameters named "Music" and "SFX", which SetMusicVolume and SetSfxVolume
    /// write.
    /// </summary>
    [SerializeField] private AudioMixer audioMixer;

    [Header("Title Screen Components")]
    [SerializeField] private Image curtain;
    /// <summary>
    /// Hidden by Update whenever acceptingInput is false, so it disappears during slides and fades.
    /// </summary>
    [SerializeField] private Image cursor;

    [Header("Title Screen Sound Effects")]
    [SerializeField] private AudioClip confirmSound;
    [SerializeField] private AudioClip selectSound;
    [SerializeField] private AudioClip cancelSound;

    [Header("Screens")]
    [SerializeField] private Image mainScreen;
    [SerializeField] private Image saveScreen;
    [SerializeField] private Image optionsScreen;
    [SerializeField] private Image keyboardControlsScreen;
    [SerializeField] private Image gamepadControlsScreen;
    [SerializeField] private Image difficultySelectionScreen;

    [Header("Screen Options")]
    [SerializeField] private Text[] mainOptions;
    [SerializeField] private Text[] optionsOptions;
    [SerializeField] private Text[] keyboardControlsOptions;
    [SerializeField] private Text[] gamepadControlsOptions;
    [SerializeField] private Text[] difficultyOptions;

    [Header("Save Slot Components")]
    [SerializeField] private Image[] saveSlotImages;
    [SerializeField] private Text[] saveSlotNameTexts;
    [SerializeField] private Text[] saveSlotDetailTexts;
    [SerializeField] private Text saveBackText;
    [SerializeField] private Text saveModeInstructionText;

    [Header("Options Components")]
    [SerializeField] private Text optionsResolutionText;
    [SerializeField] private Text optionsFullscreenText;
    [SerializeField] private Text optionsMusicText;
    [SerializeField] private Text optionsSfxText;

    [Header("Keyboard Control Components")]
    [SerializeField] private Text controlsMoveUpText;
    [SerializeField] private Text controlsMoveDownText;
    [SerializeField] private Text controlsMoveLeftText;
    [SerializeField] private Text controlsMoveRightText;
    [SerializeField] private Text controlsJumpText;
    [SerializeField] private Text controlsAttackText;
    [SerializeField] private Text controlsDashText;
    [SerializeField] private Text controlsParryText;
    [SerializeField] private Text controlsSpecial1Text;
    [SerializeField] private Text controlsSpecial2Text;

    [Header("Gamepad Control Components")]
    [SerializeField] private Text controlsJumpGamepadText;
    [SerializeField] private Text controlsAttackGamepadText;
    [SerializeField] private Text controlsDashGamepadText;
    [SerializeField] private Text controlsParryGamepadText;
    [SerializeField] private Text controlsSpecial1GamepadText;
    [SerializeField] private Text controlsSpecial2GamepadText;

    [Header("Input Actions")]
    [SerializeField] private InputActionAsset inputActionAsset;
    /// <summary>
    /// Move's bindings at indices 1 to 4 are shown and rebound as up, down, left and right. The
    /// other actions use index 0 for keyboard and index 1 for gamepad.
    /// </summary>
    [SerializeField] private InputActionReference inputActionMove;
    [SerializeField] private InputActionReference inputActionJump;
    [SerializeField] private InputActionReference inputActionAttack;
    [SerializeField] private InputActionReference inputActionParry;
    [SerializeField] private InputActionReference inputActionDash;
    [SerializeField] private InputActionReference inputActionSpecial1;
    [SerializeField] private InputActionReference inputActionSpecial2;

    //====================================================================================
    // Public Variables
    //====================================================================================
    public static bool sfw;

    //====================================================================================
    // Private Variables
    //====================================================================================
    PlayerInput playerInput;
    /// <summary>
    /// Row index on the current screen, shared by Update, HandleCursor and every screen coroutine.
    /// ChangeScreen resets it to 0, and the save screen wraps it over 0 to 4 itself.
    /// </summary>
    int cursorPos = 0;
    ScreenType currentScreen = ScreenType.Main;

    /// <summary>
    /// Live interactive rebind started by RebindKey, disposed and cleared in its own completion
    /// callback.
    /// </summary>
    private InputActionRebindingExtensions.RebindingOperation rebindOperation;
    /// <summary>
    /// True from RebindKey until the rebind completes; the controls screens read no menu press
    /// meanwhile.
    /// </summary>
    private bool rebindingKey = false;
    /// <summary>
    /// Hold-off timer, set to 0.2 s every frame while a rebind runs and then counted down. Menu
    /// presses are read again only once it drops below 0, about 0.2 s after the new key was taken,
    /// so that key's own press does not trigger the selected row again.
    /// </summary>
    private float rebindingKeyWait = 0f;

    /// <summary>
    /// Cleared by ChangeScreen, ChangeScene, Continue and QuitGame. While false, Update hides the
    /// cursor and handles nothing, and the save and difficulty loops skip their selection handling.
    /// </summary>
    private bool acceptingInput = true;

    /// <summary>
    /// The list HandleCursor wraps and positions against; Update reassigns it each frame from
    /// currentScreen.
    /// </summary>
    private Text[] currentOptions;
    /// <summary>
    /// Filled by Start with the gamepad labels at indices 0 to 5 and the keyboard labels at 6 to
    /// 15; SetBindingTexts relies on this order.
    /// </summary>
    private Text[] allControlsTexts;
    private bool fullScreen = true;
    /// <summary>
    /// Resolution index 0 to 4 read by SetResolution, 0 being 640*360 and 4 being 1920*1080.
    /// </summary>
    private int resolutions = 4;
    /// <summary>
    /// Volume steps 0 to 20; SetMusicVolume and SetSfxVolume map them to mixer values.
    /// </summary>
    private int musicVolume = 20;
    private int sfxVolume = 20;

    //====================================================================================
    // MonoBehaviour API
    //====================================================================================
    void Start()
    {
        // The fades and slides advance by Time.deltaTime, which is 0 when timeScale is 0, so this
        // reset keeps them from stalling if an earlier scene left the game paused.
        Time.timeScale = 1f;

        // Must come before LoadKeyBindings, which writes overrides into this component's actions,
        // and before Update reads any press.
        playerInput = gameObject.GetComponent<PlayerInput>();

        // Load Options
        resolutions = PlayerPrefs.GetInt("Resolutions", 4);
        // Defaults match the field initializers: volume 20 and resolution index 4.
        musicVolume = PlayerPrefs.GetInt("MusicVolume", 20);
        sfxVolume = PlayerPrefs.GetInt("SfxVolume", 20);
        // Stored as 0 or 1 by HandleOptionScreen. With nothing stored, the default 0 gives
        // windowed, unlike the field's initial true.
        fullScreen = System.Convert.ToBoolean(PlayerPrefs.GetInt("Fullscreen", 0));
        optionsFullscreenText.text = fullScreen ? "FULLSCREEN" : "WINDOWED";
        
        // Set initial screen state
        mainScreen.rectTransform.anchoredPosition = new Vector2(0, 0);
        saveScreen.rectTransform.anchoredPosition = new Vector2(-2000, 0);
        optionsScreen.rectTransform.anchoredPosition = new Vector2(-2000, 0);
        keyboardControlsScreen.rectTransform.anchoredPosition = new Vector2(-2000, 0);
        gamepadControlsScreen.rectTransform.anchoredPosition = new Vector2(-2000, 0);
        difficultySelectionScreen.rectTransform.anchoredPosition = new Vector2(-2000, 0);
        
        // Joint all control texts into an array
        allControlsTexts = new Text[16];
        allControlsTexts[0] = controlsJumpGamepadText;
        allControlsTexts[1] = controlsAttackGamepadText;
        allControlsTexts[2] = controlsDashGamepadText;
        allControlsTexts[3] = controlsParryGamepadText;
        allControlsTexts[4] = controlsSpecial1GamepadText;
        allControlsTexts[5] = controlsSpecial2GamepadText;
        
        allControlsTexts[6] = controlsMoveUpText;
        allControlsTexts[7] = controlsMoveDownText;
        allControlsTexts[8] = controlsMoveLeftText;
        allControlsTexts[9] = controlsMoveRightText;
        allControlsTexts[10] = controlsJumpText;
        allControlsTexts[11] = controlsAttackText;
        allControlsTexts[12] = controlsDashText;
        allControlsTexts[13] = controlsParryText;
        allControlsTexts[14] = controlsSpecial1Text;
        allControlsTexts[15] = controlsSpecial2Text;

        // Set initial states
        currentOptions = mainOptions;

        // Called only after fullScreen is loaded, because SetResolution passes it on to
        // Screen.SetResolution. Volumes and bindings are applied here as well, so saved settings
        // hold even if the options screen is never opened.
        SetResolution();
        SetMusicVolume();
        SetSfxVolume();
        LoadKeyBindings();

        // FadeIn does not touch acceptingInput, so the main menu takes input while the curtain is
        // still lifting.
        StartCoroutine(FadeIn());
    }

    /// <summary>
    /// Only the main screen's confirm is handled here. Every other screen reads confirm and cancel
    /// in its own coroutine, and Update just keeps currentOptions in step so the shared cursor
    /// moves over the right list.
    /// </summary>
    void Update()
    {
        // Input acceptance check
        if (acceptingInput)
        {
            // Enable cursor
            cursor.enabled = true;

            // Handle screens
            switch (currentScreen)
            {
                case ScreenType.Main:
                    currentOptions = mainOptions;
                    HandleMainScreen();
                    break;

                // HandleSaveScreen moves the cursor over four slots plus Back with its own wrap,
                // which is why HandleCursor is skipped below for this screen.
                case ScreenType.Save:
                    // This is handled by a coroutine
                    break;

                case ScreenType.Options:
                    currentOptions = optionsOptions;
                    break;

                case ScreenType.ControlsGamepad:
                    currentOptions = gamepadControlsOptions;
                    break;

                case ScreenType.ControlsKeyboard:
                    currentOptions = keyboardControlsOptions;
                    break;

                case ScreenType.DifficultySelection:
                    currentOptions = difficultyOptions;
                    break;

            }

            // Handle Cursor
            if (currentScreen != ScreenType.Save)
            {
                // On the options, difficulty and controls screens this is what changes cursorPos
                // vertically; the screen's coroutine then acts on that value.
                HandleCursor();
            }
        }
        else
        {
            // Disable cursor
            cursor.enabled = false;
        }
    }

    //====================================================================================
    // Screen Handlers
    //====================================================================================
    private void HandleMainScreen()
    {
        currentOptions = mainOptions;
        // Handle main screen choice options
        if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
        {
            // cursorPos follows the order of mainOptions: 0 load, 1 options, 2 quit, 3 credits.
            // Any other value does nothing.
            switch (cursorPos)
            {
                case 0:
                    // Handle Load Game
                    audioSourceSfx.PlayOneShot(confirmSound);
                    // Started, not awaited. The save coroutine sets currentScreen to Save and
                    // starts ChangeScreen before its first yield, so in this same frame Update
                    // already skips HandleCursor and input is off.
                    StartCoroutine(HandleSaveScreen());
                    break;

                case 1:
                    // Handle Options
                    audioSourceSfx.PlayOneShot(confirmSound);
                    // The options coroutine likewise sets currentScreen and clears acceptingInput
                    // before returning here.
                    StartCoroutine(HandleOptionScreen());
                    break;

                case 2:
                    // Handle Quit
                    audioSourceSfx.PlayOneShot(confirmSound);
                    // QuitGame clears acceptingInput at once, so no further choice is read during
                    // its fade.
                    StartCoroutine(QuitGame());
                    break;

                case 3:
                    // Handle Credits
                    audioSourceSfx.PlayOneShot(confirmSound);

                    // Create a new common save if it doesn't exit or corrupted
                    var commonSaveData = SaveDataManager.LoadCommon();
                    // A fresh shared save is written only when LoadCommon reports none; an
                    // existing one is left untouched.
                    if (!commonSaveData.hasSave)
                    {
                        SaveDataManager.SaveCommon(SaveDataManager.GetInitializedSaveDataCommon());
                    }

                    // Reset save slot 0
                    PlayerMovement.saveSlot = 0;
                    var newSaveData = SaveDataManager.GetInitializedSaveData();
                    SaveDataManager.Save(newSaveData, 0);

                    // The slot just written is reloaded, given position (0, 30.78), the first
                    // ability flag and the Pit area, and saved again, so LevelPit starts from this
                    // prepared state.
                    var projCreditsSkipSaveData = SaveDataManager.Load(0);
                    projCreditsSkipSaveData.position = new Vector2(0f, 30.78f);
                    projCreditsSkipSaveData.abilities[0] = true;
                    projCreditsSkipSaveData.areaName = AreaName.Pit;
                    SaveDataManager.Save(projCreditsSkipSaveData, 0);

                    // ChangeScene clears acceptingInput immediately, so no further menu press is
                    // read during its one-second fade.
                    StartCoroutine(ChangeScene("LevelPit"));
                    break;

                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Runs until Back or a cancel action. A confirm continues an existing slot, opens the
    /// difficulty screen for an empty one, or deletes the slot in delete mode. Mode 0 is play and
    /// mode 1 is delete, toggled by a strong horizontal push.
    /// </summary>
    private IEnumerator HandleSaveScreen()
    {
        // Handle save data

        // Initialize internal variables
        int currentMode = 0;
        // Relabels all four slots for the given mode and marks missing ones EMPTY. It leaves the
        // detail text of existing slots as it is, so that text must already hold their summary.
        void ModeHandler(int mode)
        {
            // Fixed at four slots, matching the indices 0 to 3 the cursor uses below.
            for (int i = 0; i < 4; i++)
            {
                if (mode == 0)
                {
                    // Play & Continue Mode
                    saveSlotNameTexts[i].text = $"SLOT {i + 1}";

                    saveSlotNameTexts[i].color = Color.white;
                    saveSlotDetailTexts[i].color = Color.white;

                    saveModeInstructionText.text = "-> DELETE";
                }
                else if (mode == 1)
                {
                    // Delete Mode
                    saveSlotNameTexts[i].text = $"DELETE SLOT {i + 1}";

                    saveSlotNameTexts[i].color = Color.red;
                    saveSlotDetailTexts[i].color = Color.red;

                    saveModeInstructionText.text = "<- PLAY";
                }

                // Checked on every call, so after a delete the slot's detail switches to EMPTY at
                // once.
                if (!SaveDataManager.CheckExist(i))
                {
                    saveSlotDetailTexts[i].text = $"EMPTY";
                }
            }
        }

        // Initialize UI
        currentMode = 0;
        // Labels are set before the slide, so the screen arrives already showing play mode.
        ModeHandler(currentMode);
        currentScreen = ScreenType.Save;
        yield return StartCoroutine(ChangeScreen(saveScreen, mainScreen));

        // Save data loop
        bool loop = true;

        while (loop)
        {
            // While input is off (Continue's fade to the next scene), presses are not read, so the
            // slot cannot be changed, deleted or continued again.
            if (!acceptingInput)
            {
                yield return null;
                continue;
            }

            //========================================================
            // Vertical Logic
            //========================================================
            // Cursor input
            Vector2 inputVector = playerInput.actions["Move"].ReadValue<Vector2>();
            // Only the first frame of a push counts, so holding the stick moves one row per press.
            if (playerInput.actions["Move"].WasPressedThisFrame())
            {
                // Cursor up and down
                if (inputVector.y > 0.2f)
                {
                    cursorPos--;
                    audioSourceSfx.PlayOneShot(selectSound);
                }
                else if (inputVector.y < -0.2f)
                {
                    cursorPos++;
                    audioSourceSfx.PlayOneShot(selectSound);
                }
                // Mode Change
                else if (inputVector.x > 0.9f)
                {
                    currentMode = 1;
                    ModeHandler(currentMode);
                    audioSourceSfx.PlayOneShot(selectSound);
                }
                else if (inputVector.x < -0.9f)
                {
                    currentMode = 0;
                    ModeHandler(currentMode);
                    audioSourceSfx.PlayOneShot(selectSound);
                }

            }

            // Boundary check
            if (cursorPos < 0)
            {
                cursorPos = 4;
            }
            if (cursorPos >= 5)
            {
                cursorPos = 0;
            }


            switch (cursorPos)
            {
                // Any cursorPos from 0 to 3 is a slot. The cursor sits 600 units left of that slot
                // image's anchored x, at its height.
                default:
                    //========================================
                    // Save Slots Selection
                    //========================================
                    // Prepare the cursor
                    cursor.rectTransform.anchoredPosition = new Vector2(saveSlotImages[cursorPos].rectTransform.anchoredPosition.x - 600, saveSlotImages[cursorPos].rectTransform.anchoredPosition.y);

                    if (currentMode == 0)
                    {
                        // Handle play or continue mode
                        if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                        {
                            audioSourceSfx.PlayOneShot(confirmSound);

                            // Continue if save exist
                            if (SaveDataManager.CheckExist(cursorPos))
                            {
                                // Not awaited. Continue clears acceptingInput before its first
                                // yield, so from the next frame this loop waits in the guard above
                                // until the new scene loads.
                                StartCoroutine(Continue(cursorPos));
                            }
                            // Play if empty
                            else
                            {
                                // This loop pauses until the difficulty screen returns. That
                                // screen starts its closing slide without waiting, and the slide's
                                // cleared acceptingInput holds this loop in the guard until the
                                // save screen is back in place.
                                yield return StartCoroutine(HandleDifficultyScreen(cursorPos));
                            }
                        }
                    }
                    else if (currentMode == 1)
                    {
                        if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                        {
                            audioSourceSfx.PlayOneShot(confirmSound);
                            // The slot is deleted at once, with no second confirmation.
                            SaveDataManager.Delete(cursorPos);

                            // Reload data
                            ModeHandler(currentMode);
                        }
                    }
                    break;
                case 4:
                    //========================================
                    // Back Selection
                    //========================================
                    // Prepare the cursor
                    cursor.rectTransform.anchoredPosition = new Vector2(saveBackText.rectTransform.anchoredPosition.x - 128, saveBackText.rectTransform.anchoredPosition.y);

                    if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                    {
                        audioSourceSfx.PlayOneShot(cancelSound);

                        loop = false;
                    }
                    break;
            }

            // Cancel out
            if (playerInput.actions["Special"].WasPressedThisFrame() ||
                playerInput.actions["Special2"].WasPressedThisFrame() ||
                playerInput.actions["Pause"].WasPressedThisFrame() ||
                playerInput.actions["Menu"].WasPressedThisFrame())
            {
                // Any of these four actions leaves the screen the same way Back does, from any
                // row.
                audioSourceSfx.PlayOneShot(cancelSound);

                loop = false;
            }

            yield return null;
        }

        // The slide back is not awaited, but it has already cleared acceptingInput and reset
        // cursorPos, so Update acts on the main screen only after the slide ends.
        StartCoroutine(ChangeScreen(mainScreen, saveScreen));
        currentScreen = ScreenType.Main;
    }

    /// <summary>
    /// Writes a fresh save into the slot, with the casual flag if chosen, and fades into
    /// LevelForest. Anything in the slot is replaced, though this is reached only for slots that
    /// CheckExist reports empty.
    /// </summary>
    private void StartNewGame(int slot, bool casualMode)
    {
        // Create a new common save if it doesn't exit or corrupted
        var commonSaveData = SaveDataManager.LoadCommon();
        if (!commonSaveData.hasSave)
        {
            SaveDataManager.SaveCommon(SaveDataManager.GetInitializedSaveDataCommon());
        }

        // Create a new save slot
        PlayerMovement.saveSlot = slot;
        var saveData = SaveDataManager.GetInitializedSaveData();
        // Only the true case is written; for normal mode the flag keeps whatever
        // GetInitializedSaveData gives.
        if (casualMode)
        {
            saveData.casualMode = true;
        }
        SaveDataManager.Save(saveData, slot);

        StartCoroutine(ChangeScene("LevelForest"));
    }

    /// <summary>
    /// Ensures a shared save exists, sets the static slot, fades the curtain over about one second,
    /// then sanitizes the slot's data and lets SaveDataManager pick the scene from it.
    /// acceptingInput is never set back, since a scene load follows.
    /// </summary>
    IEnumerator Continue(int slot)
    {
        // Create a new common save if it doesn't exit or corrupted
        var commonSaveData = SaveDataManager.LoadCommon();
        // Here the shared data is sanitized before its hasSave check, unlike the two other places
        // that write a fresh shared save.
        commonSaveData = SaveDataManager.Sanitize(commonSaveData);
        if (!commonSaveData.hasSave)
        {
            SaveDataManager.SaveCommon(SaveDataManager.GetInitializedSaveDataCommon());
        }

        // Load a save slot
        PlayerMovement.saveSlot = slot;
        // Loaded before the fade but sanitized only after it; the data is not written back here.
        SaveData saveData = SaveDataManager.Load(slot);

        // Play confirmation sound and go to save's location
        acceptingInput = false;

        // Alpha equals elapsed seconds, so at 0.5 s the curtain is half opaque. The loop ends on
        // the first frame past 1 s.
        float clock = 0f;
        while (clock < 1f)
        {
            clock += Time.deltaTime;
            curtain.color = new Color(0f, 0f, 0f, clock);
            yield return null;
        }

        // Sanitize the save data
        saveData = SaveDataManager.Sanitize(saveData);

        // Load the correct scene accordingly
        SaveDataManager.LoadScene(saveData);
    }

    /// <summary>
    /// Three rows: 0 starts a normal game, 1 a casual one, and 2 returns to the save screen.
    /// Horizontal presses step along the rows here, while Update's HandleCursor handles vertical
    /// presses over difficultyOptions.
    /// </summary>
    private IEnumerator HandleDifficultyScreen(int slot)
    {
        currentScreen = ScreenType.DifficultySelection;

        yield return StartCoroutine(ChangeScreen(difficultySelectionScreen, saveScreen));

        bool loop = true;

        while (loop)
        {
            if (acceptingInput)
            {
                switch (cursorPos)
                {
                    case 0:
                        // Normal mode: StartNewGame is called with casualMode false.
                        if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                        {
                            audioSourceSfx.PlayOneShot(confirmSound);
                            // StartNewGame starts a scene fade that clears acceptingInput, so this
                            // row switch stops being read on later frames.
                            StartNewGame(slot, false);
                        }

                        // Cycle right
                        if (playerInput.actions["Move"].WasPressedThisFrame() &&
                    playerInput.actions["Move"].ReadValue<Vector2>().x < -0.2f)
                        {
                            // A push with x below -0.2 raises cursorPos and one above 0.2 lowers
                            // it. Row 0 only raises and row 2 only lowers, so horizontal steps
                            // stay within 0 to 2.
                            cursorPos++;
                        }
                        break;
                    case 1:
                        if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                        {
                            audioSourceSfx.PlayOneShot(confirmSound);
                            StartNewGame(slot, true);
                        }

                        // Cycle left
                        if (playerInput.actions["Move"].WasPressedThisFrame() &&
                    playerInput.actions["Move"].ReadValue<Vector2>().x > 0.2f)
                        {
                            cursorPos--;
                        }
                        // Cycle right
                        if (playerInput.actions["Move"].WasPressedThisFrame() &&
                    playerInput.actions["Move"].ReadValue<Vector2>().x < -0.2f)
                        {
                            cursorPos++;
                        }
                        break;
                    case 2:
                        // Cycle left
                        if (playerInput.actions["Move"].WasPressedThisFrame() &&
                    playerInput.actions["Move"].ReadValue<Vector2>().x > 0.2f)
                        {
                            cursorPos--;
                        }

                        if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                        {
                            audioSourceSfx.PlayOneShot(cancelSound);
                            loop = false;
                        }
                        break;
                }
            }

            if (playerInput.actions["Special"].WasPressedThisFrame() ||
            playerInput.actions["Special2"].WasPressedThisFrame() ||
            playerInput.actions["Pause"].WasPressedThisFrame() ||
            playerInput.actions["Menu"].WasPressedThisFrame())
            {
                // Cancel actions are read outside the acceptingInput guard above, so they count
                // even while input is otherwise off.
                audioSourceSfx.PlayOneShot(cancelSound);
                loop = false;
            }

            yield return null;
        }

        // Not awaited, as on the save screen. currentScreen returns to Save, so Update skips
        // HandleCursor again.
        StartCoroutine(ChangeScreen(saveScreen, difficultySelectionScreen));
        currentScreen = ScreenType.Save;
    }
    //========================================================================================

    private IEnumerator HandleOptionScreen()
    {
        //========================================================
        // Handle options screen
        //========================================================
        // Prepare initial state
        currentScreen = ScreenType.Options;
        // Rows: 0 display mode, 1 resolution, 2 music, 3 sfx, 4 gamepad controls, 5 keyboard
        // controls, 6 back. Vertical movement comes from Update's HandleCursor over
        // optionsOptions; this loop handles horizontal changes and confirms, and saves the
        // settings when it ends.
        yield return StartCoroutine(ChangeScreen(optionsScreen, mainScreen));

        bool loop = true;

        while (loop)
        {
            switch (cursorPos)
            {
                case 0:
                    // Cycle left
                    if (playerInput.actions["Move"].WasPressedThisFrame() &&
                        playerInput.actions["Move"].ReadValue<Vector2>().x > 0.2f)
                    {
                        // A push with x above 0.2 selects windowed and one below -0.2 selects
                        // fullscreen. Each applies only if it changes the mode, so nothing plays
                        // when the mode is already set. Screen.fullScreen applies the change right
                        // away.
                        if (fullScreen == true)
                        {
                            fullScreen = false;
                            optionsFullscreenText.text = "WINDOWED";
                            audioSourceSfx.PlayOneShot(selectSound);
                            Screen.fullScreen = fullScreen;
                        }
                    }

                    // Cycle right
                    else if (playerInput.actions["Move"].WasPressedThisFrame() &&
                        playerInput.actions["Move"].ReadValue<Vector2>().x < -0.2f)
                    {
                        if (fullScreen == false)
                        {
                            fullScreen = true;
                            optionsFullscreenText.text = "FULLSCREEN";
                            audioSourceSfx.PlayOneShot(selectSound);
                            Screen.fullScreen = fullScreen;
                        }
                    }

                    // Confirm toggles the mode whichever it currently is.
                    if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                    {
                        if (fullScreen == true)
                        {
                            fullScreen = false;
                            optionsFullscreenText.text = "WINDOWED";
                            audioSourceSfx.PlayOneShot(selectSound);
                            Screen.fullScreen = fullScreen;
                        }
                        else
                        {
                            fullScreen = true;
                            optionsFullscreenText.text = "FULLSCREEN";
                            audioSourceSfx.PlayOneShot(selectSound);
                            Screen.fullScreen = fullScreen;
                        }

                    }
                    break;

                case 1:
                    // Cycle left
                    if (playerInput.actions["Move"].WasPressedThisFrame() &&
                        playerInput.actions["Move"].ReadValue<Vector2>().x > 0.2f)
                    {
                        // x above 0.2 raises the index toward 1920*1080, capped at 4; x below -0.2
                        // lowers it toward 640*360, floored at 0. SetResolution applies it
                        // immediately with the current fullScreen.
                        if (resolutions < 4)
                        {
                            resolutions++;
                            audioSourceSfx.PlayOneShot(selectSound);
                            SetResolution();
                        }
                    }

                    // Cycle right
                    else if (playerInput.actions["Move"].WasPressedThisFrame() &&
                        playerInput.actions["Move"].ReadValue<Vector2>().x < -0.2f)
                    {
                        if (resolutions > 0)
                        {
                            resolutions--;
                            audioSourceSfx.PlayOneShot(selectSound);
                            SetResolution();
                        }
                    }
                    break;

                case 2:
                    // Cycle left
                    if (playerInput.actions["Move"].WasPressedThisFrame() &&
                        playerInput.actions["Move"].ReadValue<Vector2>().x > 0.2f)
                    {
                        // Steps of 1 within 0 to 20. For example, from 20 a push with x above 0.2
                        // does nothing, while x below -0.2 gives 19, applied at once by
                        // SetMusicVolume.
                        if (musicVolume < 20)
                        {
                            musicVolume++;
                            audioSourceSfx.PlayOneShot(selectSound);
                            SetMusicVolume();
                        }
                    }

                    // Cycle right
                    else if (playerInput.actions["Move"].WasPressedThisFrame() &&
                        playerInput.actions["Move"].ReadValue<Vector2>().x < -0.2f)
                    {
                        if (musicVolume > 0)
                        {
                            musicVolume--;
                            audioSourceSfx.PlayOneShot(selectSound);
                            SetMusicVolume();
                        }
                    }
                    break;

                case 3:
                    // Cycle left
                    if (playerInput.actions["Move"].WasPressedThisFrame() &&
                        playerInput.actions["Move"].ReadValue<Vector2>().x > 0.2f)
                    {
                        // Same 0 to 20 range and stepping as music, applied by SetSfxVolume.
                        if (sfxVolume < 20)
                        {
                            sfxVolume++;
                            audioSourceSfx.PlayOneShot(selectSound);
                            SetSfxVolume();
                        }
                    }

                    // Cycle right
                    else if (playerInput.actions["Move"].WasPressedThisFrame() &&
                        playerInput.actions["Move"].ReadValue<Vector2>().x < -0.2f)
                    {
                        if (sfxVolume > 0)
                        {
                            sfxVolume--;
                            audioSourceSfx.PlayOneShot(selectSound);
                            SetSfxVolume();
                        }
                    }
                    break;

                case 4:
                    if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                    {
                        audioSourceSfx.PlayOneShot(confirmSound);
                        // Labels are refreshed from the current bindings before the screen slides
                        // in. The options loop stays paused until the controls screen returns.
                        SetBindingTexts();
                        yield return StartCoroutine(HandleGamepadControlsScreen());
                    }
                    break;

                case 5:
                    if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                    {
                        audioSourceSfx.PlayOneShot(confirmSound);
                        SetBindingTexts();
                        yield return StartCoroutine(HandleKeyboardControlsScreen());
                    }
                    break;

                case 6:
                    // Handle back choice
                    if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                    {
                        audioSourceSfx.PlayOneShot(cancelSound);

                        loop = false;
                    }
                    break;

                default:
                    break;
            }

            // Cancel out
            if (playerInput.actions["Special"].WasPressedThisFrame() ||
                playerInput.actions["Special2"].WasPressedThisFrame() ||
                playerInput.actions["Pause"].WasPressedThisFrame() ||
                playerInput.actions["Menu"].WasPressedThisFrame())
            {
                audioSourceSfx.PlayOneShot(cancelSound);

                loop = false;
            }

            yield return null;
        }

        // Save options value
        PlayerPrefs.SetInt("Resolutions", resolutions);
        PlayerPrefs.SetInt("MusicVolume", musicVolume);
        PlayerPrefs.SetInt("SfxVolume", sfxVolume);
        // true is stored as 1 and false as 0, matching Start's ToBoolean read.
        PlayerPrefs.SetInt("Fullscreen", System.Convert.ToInt32(fullScreen));

        StartCoroutine(ChangeScreen(mainScreen, optionsScreen));
        currentScreen = ScreenType.Main;
    }

    /// <summary>
    /// Rows 0 to 9 each rebind one keyboard binding, 10 removes all overrides and 11 goes back. On
    /// leaving, overrides are written to the file and loaded again.
    /// </summary>
    private IEnumerator HandleKeyboardControlsScreen()
    {
        //========================================================
        // Handle keyboard controls screen
        //========================================================
        // Set initial state
        currentScreen = ScreenType.ControlsKeyboard;
        yield return StartCoroutine(ChangeScreen(keyboardControlsScreen, optionsScreen));

        bool loop = true;

        while (loop)
        {
            //========================================================
            // Handle rebinding operation
            //========================================================
            if (rebindingKey)
            {
                // Held at 0.2 for the whole rebind, so the countdown below starts only once the
                // rebind has finished.
                rebindingKeyWait = 0.2f;
            }
            else
            {
                // delay for input change
                rebindingKeyWait -= Time.deltaTime;

                // With the field starting at 0, the first frame on this screen already passes this
                // check unless a rebind ran just before.
                if (rebindingKeyWait < 0f)
                {
                    switch (cursorPos)
                    {
                        case 0:
                            if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                            {
                                // The row's label is blanked while waiting for a key;
                                // SetBindingTexts refills it when the rebind completes.
                                controlsMoveUpText.text = "";
                                // Rows 0 to 3 map to Move bindings 1 to 4, in the same order
                                // SetBindingTexts reads for up, down, left and right.
                                RebindKey(inputActionMove, 1, true);
                            }
                            break;
                        case 1:
                            if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                            {
                                controlsMoveDownText.text = "";
                                RebindKey(inputActionMove, 2, true);
                            }
                            break;
                        case 2:
                            if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                            {
                                controlsMoveLeftText.text = "";
                                RebindKey(inputActionMove, 3, true);
                            }
                            break;
                        case 3:
                            if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                            {
                                controlsMoveRightText.text = "";
                                RebindKey(inputActionMove, 4, true);
                            }
                            break;

                        case 4:
                            if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                            {
                                controlsJumpText.text = "";
                                // Index 0 is the keyboard binding of each single action, and
                                // RebindKey with true accepts only keyboard controls.
                                RebindKey(inputActionJump, 0, true);
                            }
                            break;
                        case 5:
                            if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                            {
                                controlsAttackText.text = "";
                                RebindKey(inputActionAttack, 0, true);
                            }
                            break;
                        case 6:
                            if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                            {
                                controlsDashText.text = "";
                                RebindKey(inputActionDash, 0, true);
                            }
                            break;
                        case 7:
                            if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                            {
                                controlsParryText.text = "";
                                RebindKey(inputActionParry, 0, true);
                            }
                            break;
                        case 8:
                            if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                            {
                                controlsSpecial1Text.text = "";
                                RebindKey(inputActionSpecial1, 0, true);
                            }
                            break;
                        case 9:
                            if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                            {
                                controlsSpecial2Text.text = "";
                                RebindKey(inputActionSpecial2, 0, true);
                            }
                            break;

                        case 10:
                            // Revert to default bindings
                            if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                            {
                                audioSourceSfx.PlayOneShot(cancelSound);
                                // Removes overrides from every referenced action, keyboard and
                                // gamepad alike, and refreshes the labels. The file is rewritten
                                // only when the screen is left.
                                ResetKeyBindings();
                            }
                            break;

                        case 11:
                            // Handle back choice
                            if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                            {
                                loop = false;
                                audioSourceSfx.PlayOneShot(cancelSound);
                            }
                            break;

                        default:
                            break;
                    }
                    

                    // Cancel out
                    if (playerInput.actions["Special"].WasPressedThisFrame() ||
                    playerInput.actions["Special2"].WasPressedThisFrame() ||
                    playerInput.actions["Pause"].WasPressedThisFrame() ||
                    playerInput.actions["Menu"].WasPressedThisFrame())
                    {
                        // Like the rows, cancel is ignored during a rebind and during the hold-off
                        // after it.
                        audioSourceSfx.PlayOneShot(cancelSound);
                        loop = false;
                    }
                }
            }


            

            yield return null;
        }

        //========================================================
        // Handle outro
        //========================================================
        SaveKeyBindings();
        // Reloading right after saving applies the new overrides to PlayerInput's actions as well
        // as the asset, which is where every menu press is read from.
        LoadKeyBindings();
        StartCoroutine(ChangeScreen(optionsScreen, keyboardControlsScreen));

        currentScreen = ScreenType.Options;
    }

    /// <summary>
    /// Gamepad counterpart of the keyboard screen. Rows 0 to 5 rebind binding 1 of jump, attack,
    /// dash, parry, special1 and special2, row 6 removes overrides and row 7 goes back, with the
    /// same hold-off and the same save and reload on exit.
    /// </summary>
    private IEnumerator HandleGamepadControlsScreen()
    {
        //========================================================
        // Handle gamepad controls screen
        //========================================================
        // Set initial state
        currentScreen = ScreenType.ControlsGamepad;
        yield return StartCoroutine(ChangeScreen(gamepadControlsScreen, optionsScreen));

        bool loop = true;

        while (loop)
        {

            //========================================================
            // Handle rebinding operation
            //========================================================
            if (rebindingKey)
            {
                rebindingKeyWait = 0.2f;
            }
            else
            {
                // delay for input change
                rebindingKeyWait -= Time.deltaTime;

                if (rebindingKeyWait < 0f)
                {
                    switch (cursorPos)
                    {
                        case 0:
                            if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                            {
                                controlsJumpGamepadText.text = "";
                                // RebindKey with false accepts only gamepad controls and leaves
                                // out the d-pad.
                                RebindKey(inputActionJump, 1, false);
                            }
                            break;
                        case 1:
                            if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                            {
                                controlsAttackGamepadText.text = "";
                                RebindKey(inputActionAttack, 1, false);
                            }
                            break;
                        case 2:
                            if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                            {
                                controlsDashGamepadText.text = "";
                                RebindKey(inputActionDash, 1, false);
                            }
                            break;
                        case 3:
                            if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                            {
                                controlsParryGamepadText.text = "";
                                RebindKey(inputActionParry, 1, false);
                            }
                            break;
                        case 4:
                            if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                            {
                                controlsSpecial1GamepadText.text = "";
                                RebindKey(inputActionSpecial1, 1, false);
                            }
                            break;
                        case 5:
                            if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                            {
                                controlsSpecial2GamepadText.text = "";
                                RebindKey(inputActionSpecial2, 1, false);
                            }
                            break;

                        case 6:
                            // Revert to default bindings
                            if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                            {
                                audioSourceSfx.PlayOneShot(cancelSound);
                                ResetKeyBindings();
                            }
                            break;

                        case 7:
                            // Handle back choice
                            if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                            {
                                audioSourceSfx.PlayOneShot(cancelSound);

                                loop = false;
                            }
                            break;

                        default:
                            break;
                    }
                    

                    // Cancel out
                    if (playerInput.actions["Special"].WasPressedThisFrame() ||
                    playerInput.actions["Special2"].WasPressedThisFrame() ||
                    playerInput.actions["Pause"].WasPressedThisFrame() ||
                    playerInput.actions["Menu"].WasPressedThisFrame())
                    {
                        audioSourceSfx.PlayOneShot(cancelSound);

                        loop = false;
                    }
                }
            }


            

            yield return null;
        }

        //========================================================
        // Handle outro
        //========================================================
        SaveKeyBindings();
        LoadKeyBindings();
        StartCoroutine(ChangeScreen(optionsScreen, gamepadControlsScreen));

        // Update also reassigns this from currentScreen on its next frame with input on.
        currentOptions = optionsOptions;

        currentScreen = ScreenType.Options;
    }

    //====================================================================================
    // Helper methods
    //====================================================================================
    private void HandleCursor()
    {
        //========================================================
        // Handle Vertical Movement
        //========================================================
        Vector2 inputVector = playerInput.actions["Move"].ReadValue<Vector2>();
        // A push with y above 0.2 moves up the list by decrementing, and below -0.2 moves down.
        // Only the first frame of a press counts.
        if (playerInput.actions["Move"].WasPressedThisFrame())
        {
            if (inputVector.y > 0.2f)
            {
                cursorPos--;
                audioSourceSfx.PlayOneShot(selectSound);
            }
            else if (inputVector.y < -0.2f)
            {
                cursorPos++;
                audioSourceSfx.PlayOneShot(selectSound);
            }
        }

        // Boundary check
        if (cursorPos < 0)
        {
            // Wraps in both directions: with 7 options, -1 becomes 6 and 7 becomes 0.
            cursorPos = currentOptions.Length - 1;
        }
        if (cursorPos >= currentOptions.Length)
        {
            cursorPos = 0;
        }

        //========================================================
        // Fit cursor according to text position
        //========================================================
        var currentOptionWidth = currentOptions[cursorPos].preferredWidth;
        // Shifts the cursor to the text's visible left edge: left-aligned text starts at its
        // anchor, centered text half its preferred width to the left, right-aligned text a full
        // width to the left.
        float xOffset = 0;

        switch (currentOptions[cursorPos].alignment)
        {
            case TextAnchor.UpperLeft:
            case TextAnchor.MiddleLeft:
            case TextAnchor.LowerLeft:
                xOffset = 0;
                break;
            case TextAnchor.UpperCenter:
            case TextAnchor.MiddleCenter:
            case TextAnchor.LowerCenter:
                xOffset = -currentOptionWidth / 2;
                break;
            case TextAnchor.UpperRight:
            case TextAnchor.MiddleRight:
            case TextAnchor.LowerRight:
                xOffset = -(currentOptionWidth);
                break;
            default:
                break;

        }
        // The cursor goes 64 units left of that edge, at the text's height. For example, a
        // centered option at x 100 with preferred width 200 gives 100 - 64 - 100 = -64. The math
        // uses anchoredPosition values directly, so it lines up only when cursor and options share
        // the same anchoring.
        cursor.rectTransform.anchoredPosition = new Vector2(currentOptions[cursorPos].rectTransform.anchoredPosition.x - 64f + xOffset, currentOptions[cursorPos].rectTransform.anchoredPosition.y);
    }

    //========================================================
    // Scene handling
    //========================================================
    private IEnumerator ChangeScreen(Image screenShown, Image screenHidden)
    {
        // Cleared first so Update and the screen loops ignore presses during the slide. cursorPos
        // is reset so the incoming screen starts on its first row.
        acceptingInput = false;
        cursorPos = 0;

        float clock = 0f;

        // Move the screens
        screenShown.rectTransform.anchoredPosition = new Vector2(-2000, 0);

        // Runs a fixed 0.8 s, and each frame both screens cover 7 × deltaTime of their remaining
        // distance. At 60 fps that is about 11.7% per frame over 48 frames, leaving roughly 0.3%
        // of 2000 units, about 5, so the shown screen ends near 0, not exactly on it.
        while (clock < 0.8f)
        {
            clock += Time.deltaTime;

            // Because the shown screen is first snapped to -2000, every screen enters from the
            // left however it last left.
            screenShown.rectTransform.anchoredPosition = Vector2.Lerp(screenShown.rectTransform.anchoredPosition, new Vector2(0, 0), Time.deltaTime * 7);
            screenHidden.rectTransform.anchoredPosition = Vector2.Lerp(screenHidden.rectTransform.anchoredPosition, new Vector2(2000, 0), Time.deltaTime * 7);

            yield return null;
        }

        // Set only after the slide, so callers that do not wait on this coroutine still have input
        // held off until it ends.
        acceptingInput = true;
    }

    /// <summary>
    /// Fades the curtain to black with alpha equal to elapsed seconds, about one second, then loads
    /// the named scene. acceptingInput is not set back.
    /// </summary>
    IEnumerator ChangeScene(string sceneName)
    {
        acceptingInput = false;

        float clock = 0f;
        while (clock < 1f)
        {
            clock += Time.deltaTime;
            curtain.color = new Color(0f, 0f, 0f, clock);
            yield return null;
        }

        SceneManager.LoadScene(sceneName);
    }

    /// <summary>
    /// Counts alpha down from 1 to just below 0 over about one second, leaving acceptingInput as it
    /// is.
    /// </summary>
    IEnumerator FadeIn()
    {
        float clock = 1f;
        while (clock > 0f)
        {
            clock -= Time.deltaTime;
            curtain.color = new Color(0f, 0f, 0f, clock);
            yield return null;
        }
    }

    
    /// <summary>
    /// Maps index 0 to 4 to 16:9 sizes, passed with the current fullScreen flag. Any other index
    /// changes neither the screen nor the label, so a stored value outside 0 to 4 has no effect.
    /// </summary>
    private void SetResolution()
    {
        if (resolutions == 0)
        {
            Screen.SetResolution(640, 360, fullScreen);
            optionsResolutionText.text = "640*360";
        }
        else if (resolutions == 1)
        {
            Screen.SetResolution(960, 540, fullScreen);
            optionsResolutionText.text = "960*540";
        }
        else if (resolutions == 2)
        {
            Screen.SetResolution(1280, 720, fullScreen);
            optionsResolutionText.text = "1280*720";
        }
        else if (resolutions == 3)
        {
            Screen.SetResolution(1600, 900, fullScreen);
            optionsResolutionText.text = "1600*900";
        }
        else if (resolutions == 4)
        {
            Screen.SetResolution(1920, 1080, fullScreen);
            optionsResolutionText.text = "1920*1080";
        }
    }

    /// <summary>
    /// Writes the step minus 20, so 20 gives 0, 10 gives -10 and 1 gives -19. At step 0 the value
    /// is overwritten with -80 rather than left at -20. The label shows the step, for example
    /// MUSIC:10.
    /// </summary>
    private void SetMusicVolume()
    {
        audioMixer.SetFloat("Music", musicVolume - 20);

        // Mute
        if (musicVolume == 0)
        {
            audioMixer.SetFloat("Music", -80);
        }

        optionsMusicText.text = $"MUSIC:{musicVolume}";
    }

    /// <summary>
    /// Same mapping on the "SFX" parameter: step 5 gives -15 and step 0 gives -80.
    /// </summary>
    private void SetSfxVolume()
    {
        audioMixer.SetFloat("SFX", sfxVolume - 20);

        // Mute
        if (sfxVolume == 0)
        {
            audioMixer.SetFloat("SFX", -80);
        }

        optionsSfxText.text = $"SFX:{sfxVolume}";
    }

    /// <summary>
    /// Starts an interactive rebind of the binding at index. The action stays disabled until the
    /// completion callback re-enables it, clears rebindingKey, refreshes every label and plays the
    /// confirm sound. keyboard limits candidate controls to the keyboard, or otherwise to the
    /// gamepad without its d-pad.
    /// </summary>
    private void RebindKey(InputActionReference actionReference, int index, bool keyboard)
    {
        rebindingKey = true;

        actionReference.action.Disable();
        if (keyboard)
        {
            rebindOperation = actionReference.action.PerformInteractiveRebinding(index)
            .WithControlsHavingToMatchPath("<Keyboard>")
            .OnComplete(_ =>
            {
                Debug.Log("Rebinded");

                // The operation is released inside its own completion callback, and the field is
                // cleared for the next rebind.
                rebindOperation?.Dispose();
                rebindOperation = null;

                actionReference.action.Enable();
                rebindingKey = false;

                SetBindingTexts();

                // Play sound effect
                audioSourceSfx.PlayOneShot(confirmSound);
            });
        }
        else
        {
            rebindOperation = actionReference.action.PerformInteractiveRebinding(index)
            .WithControlsHavingToMatchPath("<Gamepad>")
            .WithControlsExcluding("<Gamepad>/dpad")
            .OnComplete(_ =>
            {
                Debug.Log("Rebinded");

                rebindOperation?.Dispose();
                rebindOperation = null;

                actionReference.action.Enable();
                rebindingKey = false;

                SetBindingTexts();

                // Play sound effect
                audioSourceSfx.PlayOneShot(confirmSound);
            });
        }

        Debug.Log("Rebinding");
        // The select sound marks the start of listening, and the confirm sound in the callback
        // marks its end.
        audioSourceSfx.PlayOneShot(selectSound);

        // The operation is fully built and stored in rebindOperation before it starts, so the
        // completion callback always finds the field set.
        rebindOperation.Start();
    }

    /// <summary>
    /// Fills each label from effectivePath, which includes any override, then passes all 16 strings
    /// through Util.FixControlsName and writes the array back by index, so changes made to its
    /// elements reach the labels. Start must have built allControlsTexts first.
    /// </summary>
    private void SetBindingTexts()
    {
        controlsMoveUpText.text = InputControlPath.ToHumanReadableString(inputActionMove.action.bindings[1].effectivePath, InputControlPath.HumanReadableStringOptions.None);
        controlsMoveDownText.text = InputControlPath.ToHumanReadableString(inputActionMove.action.bindings[2].effectivePath, InputControlPath.HumanReadableStringOptions.None);
        controlsMoveLeftText.text = InputControlPath.ToHumanReadableString(inputActionMove.action.bindings[3].effectivePath, InputControlPath.HumanReadableStringOptions.None);
        controlsMoveRightText.text = InputControlPath.ToHumanReadableString(inputActionMove.action.bindings[4].effectivePath, InputControlPath.HumanReadableStringOptions.None);
        controlsJumpText.text = InputControlPath.ToHumanReadableString(inputActionJump.action.bindings[0].effectivePath, InputControlPath.HumanReadableStringOptions.None);
        controlsAttackText.text = InputControlPath.ToHumanReadableString(inputActionAttack.action.bindings[0].effectivePath, InputControlPath.HumanReadableStringOptions.None);
        controlsDashText.text = InputControlPath.ToHumanReadableString(inputActionDash.action.bindings[0].effectivePath, InputControlPath.HumanReadableStringOptions.None);
        controlsParryText.text = InputControlPath.ToHumanReadableString(inputActionParry.action.bindings[0].effectivePath, InputControlPath.HumanReadableStringOptions.None);
        controlsSpecial1Text.text = InputControlPath.ToHumanReadableString(inputActionSpecial1.action.bindings[0].effectivePath, InputControlPath.HumanReadableStringOptions.None);
        controlsSpecial2Text.text = InputControlPath.ToHumanReadableString(inputActionSpecial2.action.bindings[0].effectivePath, InputControlPath.HumanReadableStringOptions.None);

        controlsJumpGamepadText.text = InputControlPath.ToHumanReadableString(inputActionJump.action.bindings[1].effectivePath, InputControlPath.HumanReadableStringOptions.None);
        controlsAttackGamepadText.text = InputControlPath.ToHumanReadableString(inputActionAttack.action.bindings[1].effectivePath, InputControlPath.HumanReadableStringOptions.None);
        controlsDashGamepadText.text = InputControlPath.ToHumanReadableString(inputActionDash.action.bindings[1].effectivePath, InputControlPath.HumanReadableStringOptions.None);
        controlsParryGamepadText.text = InputControlPath.ToHumanReadableString(inputActionParry.action.bindings[1].effectivePath, InputControlPath.HumanReadableStringOptions.None);
        controlsSpecial1GamepadText.text = InputControlPath.ToHumanReadableString(inputActionSpecial1.action.bindings[1].effectivePath, InputControlPath.HumanReadableStringOptions.None);
        controlsSpecial2GamepadText.text = InputControlPath.ToHumanReadableString(inputActionSpecial2.action.bindings[1].effectivePath, InputControlPath.HumanReadableStringOptions.None);

        // Handle text fixes with the Util file
        string[] controlsTextsString = allControlsTexts.Select(c => c.text).ToArray();
        Util.FixControlsName(controlsTextsString);

        // The array follows allControlsTexts' order: gamepad labels 0 to 5, keyboard labels 6 to
        // 15.
        for (int i = 0; i < controlsTextsString.Length; i++)
        {
            allControlsTexts[i].text = controlsTextsString[i];
        }

    }

    /// <summary>
    /// Clears overrides on the seven referenced actions, returning every binding to the asset's
    /// defaults. The file keeps the old overrides until SaveKeyBindings runs on leaving a controls
    /// screen.
    /// </summary>
    private void ResetKeyBindings()
    {
        inputActionMove.action.RemoveAllBindingOverrides();
        inputActionJump.action.RemoveAllBindingOverrides();
        inputActionAttack.action.RemoveAllBindingOverrides();
        inputActionDash.action.RemoveAllBindingOverrides();
        inputActionParry.action.RemoveAllBindingOverrides();
        inputActionSpecial1.action.RemoveAllBindingOverrides();
        inputActionSpecial2.action.RemoveAllBindingOverrides();

        SetBindingTexts();
    }

    private string GetKeyBindingFilePath()
    {
        // The file sits in Unity's per-user persistent data folder and is shared by save and load.
        return Application.persistentDataPath + "/KeyBindings.json";
    }

    /// <summary>
    /// Serializes all of inputActionAsset's overrides as JSON and writes them UTF-8 encoded;
    /// FileMode.Create replaces any earlier file. Only the write is inside the try, so an exception
    /// while opening the file propagates to the caller.
    /// </summary>
    private void SaveKeyBindings()
    {
        var json = inputActionAsset.SaveBindingOverridesAsJson();
        byte[] jsonBytes = System.Text.Encoding.UTF8.GetBytes(json);

        using (FileStream fs = new FileStream(GetKeyBindingFilePath(), FileMode.Create, FileAccess.Write))
        {
            try
            {
                fs.Write(jsonBytes, 0, jsonBytes.Length);
            }
            catch (System.Exception e)
            {
                Debug.Log(e);
                return;
            }
        }
    }

    /// <summary>
    /// If the file exists, reads it as UTF-8 JSON and applies the overrides to both
    /// inputActionAsset and PlayerInput's actions. With no file nothing changes and the defaults
    /// stay. Any exception is logged and not rethrown.
    /// </summary>
    private void LoadKeyBindings()
    {
        try
        {
            if (File.Exists(GetKeyBindingFilePath()))
            {
                using (FileStream fs = new FileStream(GetKeyBindingFilePath(), FileMode.Open, FileAccess.Read))
                {
                    // File reading
                    byte[] jsonBytes = File.ReadAllBytes(GetKeyBindingFilePath());
                    var json = System.Text.Encoding.UTF8.GetString(jsonBytes);

                    // Actual binding
                    inputActionAsset.LoadBindingOverridesFromJson(json);
                    // Needs playerInput to be set, which is why Start fetches it before calling
                    // this.
                    playerInput.actions.LoadBindingOverridesFromJson(json);
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.Log(e);
        }
    }

    /// <summary>
    /// The same one-second curtain fade as ChangeScene, with input kept off, followed by
    /// Application.Quit.
    /// </summary>
    private IEnumerator QuitGame()
    {
        acceptingInput = false;

        float clock = 0f;
        while (clock < 1f)
        {
            clock += Time.deltaTime;
            curtain.color = new Color(0f, 0f, 0f, clock);
            yield return null;
        }

        Application.Quit();
    }
}
