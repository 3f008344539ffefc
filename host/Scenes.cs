// Host scene builders: the plainest working form of the game's scenes (Unity's scene files are not
// written). Fields a scene file would fill are set with Field.Set inside StandInHost.Build, so Awake
// runs after they are filled. Missing art (sprites, clips, materials) is a blank placeholder with a name.
using System;
using System.Collections.Generic;
using Live2D.Cubism.Core;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Builds the game's scenes and their shared assets. RegisterAll makes one input asset, empties the
/// canvas list, creates the lose-animation and addressable prefabs, and registers three builders by
/// scene name with StandInHost, the Level* pattern serving every level. Each builder creates its
/// objects inside a StandInHost.Build callback and fills components' fields by name with Field.Set.
/// The builders share static state that RegisterAll fills: InputAsset, which every PlayerInput and
/// InputActionReference points at, and the prefabs BuildLoseAnimation hands out. RegisterAll must
/// therefore run before any scene is built.
/// </summary>
public static class Scenes
{
    /// <summary>The lose-animation scene's name, as PlayerMovement loads it.</summary>
    public const string LoseAnimation = "LoseAnimation";

    /// <summary>The project's input actions, shared by every scene as Unity's asset is.</summary>
    public static InputActionAsset InputAsset { get; private set; }

    /// <summary>The canvases the builders made; the printout reads its texts from them.</summary>
    public static readonly List<Canvas> Canvases = new List<Canvas>();

    /// <summary>The player of the current level (the active object tagged Player), or null.</summary>
    public static PlayerMovement Player
    {
        get
        {
            // Searched on every read instead of cached, so after a level is loaded again it gives
            // that level's player. A Player-tagged object without PlayerMovement also gives null,
            // from GetComponent.
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            return player != null ? player.GetComponent<PlayerMovement>() : null;
        }
    }

    /// <summary>The lose-animation scene's screen, while that scene is loaded.</summary>
    public static LoseAnimationScreen LoseScreen { get; private set; }

    /// <summary>
    /// Maps each LoseAnimationScreen field name, such as "loseAnimationForest", to the prefab for
    /// that field. BuildLoseAnimationPrefabs fills it and BuildLoseAnimation reads it; before
    /// RegisterAll it is null, and the foreach over it would throw.
    /// </summary>
    private static Dictionary<string, GameObject> loseAnimations;
    /// <summary>
    /// Made once per RegisterAll, so every load of the lose-animation scene hands
    /// LoseAnimationScreen the same prefab object.
    /// </summary>
    private static GameObject proceedEffect;

    /// <summary>
    /// Registers the scenes (Title, every Level..., LoseAnimation) and the addressable assets, with a
    /// fresh input asset. Call it outside a build (after StandInHost.Reset in a test).
    /// </summary>
    public static void RegisterAll()
    {
        // A new asset on each call, so scenes built afterwards use new actions.
        // InputActionReferences created earlier keep pointing at the old asset's actions.
        InputAsset = BuildInputAsset();
        // NewCanvas only appends to this list, so without clearing it, canvases from an earlier
        // run would stay in what the printout reads.
        Canvases.Clear();
        // Runs before the scenes are registered because BuildLoseAnimation reads loseAnimations
        // and proceedEffect. MakePrefab, used here and in RegisterAssets, must be called outside a
        // build, and this method runs outside one.
        BuildLoseAnimationPrefabs();
        RegisterAssets();
        StandInHost.RegisterScene("Title", BuildTitle);
        StandInHost.RegisterScene("Level*", BuildLevel);
        StandInHost.RegisterScene(LoseAnimation, BuildLoseAnimation);
    }

    //====================================================================================
    // Input
    //====================================================================================
    /// <summary>
    /// Default bindings: Move is a 2D composite with the arrow keys at bindings 1-4, then the left
    /// stick and the d-pad; every button action has its keyboard key at index 0 and its gamepad
    /// control at index 1, as TitleScreenSystem assumes. A/D (LB/RB, the shoulders) change tabs,
    /// as LoseAnimationScreen's hint says.
    /// </summary>
    public static InputActionAsset BuildInputAsset()
    {
        InputActionAsset asset = ScriptableObject.CreateInstance<InputActionAsset>();
        asset.name = "InputActions";

        // AddCompositeBinding adds the composite's own binding first at index 0, which is why its
        // four parts land at 1-4. The stick and d-pad follow at 5 and 6.
        InputAction move = asset.AddAction("Move");
        move.AddCompositeBinding("2DVector")
            .With("Up", "<Keyboard>/upArrow")
            .With("Down", "<Keyboard>/downArrow")
            .With("Left", "<Keyboard>/leftArrow")
            .With("Right", "<Keyboard>/rightArrow");
        move.AddBinding("<Gamepad>/leftStick");
        move.AddBinding("<Gamepad>/dpad");

        // The action names are "Special" and "Special2", while the fields SetInputReferences fills
        // are inputActionSpecial1 and inputActionSpecial2, so the names do not line up one to one.
        AddButton(asset, "Jump", "<Keyboard>/z", "<Gamepad>/buttonSouth");
        AddButton(asset, "Attack", "<Keyboard>/x", "<Gamepad>/buttonWest");
        AddButton(asset, "Dash", "<Keyboard>/c", "<Gamepad>/rightTrigger");
        AddButton(asset, "Parry", "<Keyboard>/v", "<Gamepad>/leftTrigger");
        AddButton(asset, "Special", "<Keyboard>/s", "<Gamepad>/buttonNorth");
        AddButton(asset, "Special2", "<Keyboard>/q", "<Gamepad>/buttonEast");
        AddButton(asset, "Pause", "<Keyboard>/escape", "<Gamepad>/start");
        AddButton(asset, "Menu", "<Keyboard>/tab", "<Gamepad>/select");
        AddButton(asset, "ChangeTabLeft", "<Keyboard>/a", "<Gamepad>/leftShoulder");
        AddButton(asset, "ChangeTabRight", "<Keyboard>/d", "<Gamepad>/rightShoulder");
        return asset;
    }

    private static void AddButton(InputActionAsset asset, string name, string keyboard, string gamepad)
    {
        // The keyboard binding is added before the gamepad one, which gives the index 0 and index
        // 1 layout.
        InputAction action = asset.AddAction(name);
        action.AddBinding(keyboard);
        action.AddBinding(gamepad);
    }

    private static InputActionReference Reference(string actionName)
    {
        // Reads InputAsset at the moment it is called, so BuildInputAsset must have run. An action
        // name missing from the asset throws instead of giving null.
        return InputActionReference.Create(InputAsset[actionName]);
    }

    private static PlayerInput AddPlayerInput(GameObject go)
    {
        PlayerInput playerInput = go.AddComponent<PlayerInput>();
        // Every PlayerInput gets the same shared asset. Enabling or disabling it through one
        // object therefore changes the actions that every reference built from InputAsset reads.
        playerInput.actions = InputAsset;
        return playerInput;
    }

    //====================================================================================
    // UI helpers
    //====================================================================================
    public static Canvas NewCanvas(string name, Transform parent = null)
    {
        RectTransform rect = NewRect(name, parent, Vector2.zero);
        Canvas canvas = rect.gameObject.AddComponent<Canvas>();
        Canvases.Add(canvas);
        return canvas;
    }

    public static RectTransform NewRect(string name, Transform parent, Vector2 position)
    {
        GameObject go = new GameObject(name);
        // Layer 5 is Unity's built-in UI layer.
        go.layer = 5;
        RectTransform rect = go.AddComponent<RectTransform>();
        if (parent != null)
        {
            // worldPositionStays is false, so the anchoredPosition set next is measured from the
            // parent. With a null parent the rect stays at the scene root.
            rect.SetParent(parent, false);
        }
        rect.anchoredPosition = position;
        return rect;
    }

    public static Image NewImage(string name, Transform parent, Vector2 position, Color color)
    {
        Image image = NewRect(name, parent, position).gameObject.AddComponent<Image>();
        image.color = color;
        // Every Image gets its own new sprite named after the object, so image.sprite is never
        // null for images made here.
        image.sprite = new Sprite { name = name };
        return image;
    }

    public static Text NewText(string name, Transform parent, Vector2 position, string text, TextAnchor alignment = TextAnchor.MiddleCenter)
    {
        Text label = NewRect(name, parent, position).gameObject.AddComponent<Text>();
        label.text = text;
        label.alignment = alignment;
        // Every text has the same size; callers choose only the position, the string and the
        // alignment.
        label.fontSize = 48;
        return label;
    }

    /// <summary>Vertically stacked option texts, the first at y and each next one step lower.</summary>
    private static Text[] NewOptions(Transform parent, float x, float y, float step, TextAnchor alignment, params string[] texts)
    {
        Text[] options = new Text[texts.Length];
        for (int i = 0; i < texts.Length; i++)
        {
            // Worked example, the main menu with y -100 and step 80: START at -100, OPTIONS at
            // -180, QUIT at -260, CREDITS at -340. The objects are named Option0, Option1 and so
            // on by index, not by their text.
            options[i] = NewText("Option" + i, parent, new Vector2(x, y - step * i), texts[i], alignment);
        }
        return options;
    }

    private static AudioClip Clip(string name)
    {
        // Each call makes a new clip, so the Confirm clips of the title and lose scenes are
        // separate objects.
        return new AudioClip(name);
    }

    //====================================================================================
    // Title
    //====================================================================================
    /// <summary>The title scene: TitleScreenSystem with its six screens, options, slots, labels and input.</summary>
    public static void BuildTitle()
    {
        // Creating and wiring all happen in this one callback. A Field.Set moved after Build
        // returns would leave that field empty while TitleScreenSystem's Awake runs.
        StandInHost.Build(() =>
        {
            GameObject system = new GameObject("TitleScreenSystem");
            AddPlayerInput(system);
            AudioSource audioSourceSfx = system.AddComponent<AudioSource>();
            // PlayerInput and the SFX AudioSource are added first, so both already exist on the
            // object when TitleScreenSystem is added.
            TitleScreenSystem title = system.AddComponent<TitleScreenSystem>();

            Canvas canvas = NewCanvas("Canvas");
            Transform root = canvas.transform;
            Color panel = new Color(0.1f, 0.1f, 0.1f, 1f);

            // Main: 0 save slots, 1 options, 2 quit, 3 credits.
            Image mainScreen = NewImage("MainScreen", root, Vector2.zero, panel);
            Text[] mainOptions = NewOptions(mainScreen.transform, 0f, -100f, 80f, TextAnchor.MiddleCenter, "START", "OPTIONS", "QUIT", "CREDITS");

            // Save: four slots (cursor 600 left of a slot), Back, and the mode hint.
            Image saveScreen = NewImage("SaveScreen", root, Vector2.zero, panel);
            Image[] saveSlotImages = new Image[4];
            Text[] saveSlotNameTexts = new Text[4];
            Text[] saveSlotDetailTexts = new Text[4];
            for (int i = 0; i < 4; i++)
            {
                // Slot y positions are 300 - 160i: 300, 140, -20 and -180. The name text sits 300
                // to the left of each slot's centre and the detail text 200 to the right, both as
                // children of the slot image.
                saveSlotImages[i] = NewImage("SaveSlot" + (i + 1), saveScreen.transform, new Vector2(0f, 300f - 160f * i), Color.white);
                saveSlotNameTexts[i] = NewText("SlotName", saveSlotImages[i].transform, new Vector2(-300f, 0f), $"SLOT {i + 1}", TextAnchor.MiddleLeft);
                saveSlotDetailTexts[i] = NewText("SlotDetail", saveSlotImages[i].transform, new Vector2(200f, 0f), "SAVED GAME", TextAnchor.MiddleLeft);
            }
            Text saveBackText = NewText("Back", saveScreen.transform, new Vector2(0f, -360f), "BACK");
            Text saveModeInstructionText = NewText("ModeInstruction", saveScreen.transform, new Vector2(600f, 440f), "-> DELETE");

            // Options: 0 fullscreen, 1 resolution, 2 music, 3 sfx, 4 gamepad, 5 keyboard, 6 back.
            Image optionsScreen = NewImage("OptionsScreen", root, Vector2.zero, panel);
            NewText("Header", optionsScreen.transform, new Vector2(0f, 440f), "OPTIONS");
            Text[] optionsOptions = NewOptions(optionsScreen.transform, 0f, 300f, 100f, TextAnchor.MiddleCenter,
                "FULLSCREEN", "1920*1080", "MUSIC:20", "SFX:20", "GAMEPAD CONTROLS", "KEYBOARD CONTROLS", "BACK");

            // Keyboard controls: 0-3 move, 4-9 buttons, 10 reset, 11 back; each label on its row.
            Image keyboardControlsScreen = NewImage("KeyboardControlsScreen", root, Vector2.zero, panel);
            Text[] keyboardControlsOptions = NewOptions(keyboardControlsScreen.transform, -500f, 440f, 76f, TextAnchor.MiddleLeft,
                "MOVE UP", "MOVE DOWN", "MOVE LEFT", "MOVE RIGHT", "JUMP", "ATTACK", "DASH", "PARRY", "SPECIAL 1", "SPECIAL 2", "RESET TO DEFAULT", "BACK");
            Text[] keyboardLabels = new Text[10];
            for (int i = 0; i < keyboardLabels.Length; i++)
            {
                // Label i shares the y of option i, 440 - 76i (JUMP at row 4 is at 136). Only rows
                // 0-9 get a label, so RESET TO DEFAULT and BACK at rows 10 and 11 have none.
                keyboardLabels[i] = NewText("Binding" + i, keyboardControlsScreen.transform, new Vector2(200f, 440f - 76f * i), "", TextAnchor.MiddleLeft);
            }

            // Gamepad controls: 0-5 buttons, 6 reset, 7 back.
            Image gamepadControlsScreen = NewImage("GamepadControlsScreen", root, Vector2.zero, panel);
            Text[] gamepadControlsOptions = NewOptions(gamepadControlsScreen.transform, -500f, 300f, 90f, TextAnchor.MiddleLeft,
                "JUMP", "ATTACK", "DASH", "PARRY", "SPECIAL 1", "SPECIAL 2", "RESET TO DEFAULT", "BACK");
            Text[] gamepadLabels = new Text[6];
            for (int i = 0; i < gamepadLabels.Length; i++)
            {
                // The same pairing at 300 - 90i, with labels only for the six buttons. RESET and
                // BACK, at rows 6 and 7, are left without one.
                gamepadLabels[i] = NewText("Binding" + i, gamepadControlsScreen.transform, new Vector2(200f, 300f - 90f * i), "", TextAnchor.MiddleLeft);
            }

            // Difficulty: 0 normal, 1 casual, 2 back.
            Image difficultySelectionScreen = NewImage("DifficultySelectionScreen", root, Vector2.zero, panel);
            NewText("Header", difficultySelectionScreen.transform, new Vector2(0f, 300f), "SELECT DIFFICULTY");
            Text[] difficultyOptions = NewOptions(difficultySelectionScreen.transform, 0f, 100f, 100f, TextAnchor.MiddleCenter, "NORMAL", "CASUAL", "BACK");

            // The cursor and the curtain are created last, so they are the canvas's last children.
            // Unity UI draws later siblings on top, which puts the cursor above the screens and
            // the curtain above everything.
            Image cursor = NewImage("Cursor", root, Vector2.zero, Color.white);
            Image curtain = NewImage("Curtain", root, Vector2.zero, new Color(0f, 0f, 0f, 1f));

            AudioClip confirmSound = Clip("Confirm");
            AudioClip selectSound = Clip("Select");
            AudioClip cancelSound = Clip("Cancel");
            AudioMixer audioMixer = new AudioMixer { name = "AudioMixer" };

            Field.Set(title, "audioSourceSfx", audioSourceSfx);
            Field.Set(title, "audioMixer", audioMixer);
            Field.Set(title, "curtain", curtain);
            Field.Set(title, "cursor", cursor);
            Field.Set(title, "confirmSound", confirmSound);
            Field.Set(title, "selectSound", selectSound);
            Field.Set(title, "cancelSound", cancelSound);
            Field.Set(title, "mainScreen", mainScreen);
            Field.Set(title, "saveScreen", saveScreen);
            Field.Set(title, "optionsScreen", optionsScreen);
            Field.Set(title, "keyboardControlsScreen", keyboardControlsScreen);
            Field.Set(title, "gamepadControlsScreen", gamepadControlsScreen);
            Field.Set(title, "difficultySelectionScreen", difficultySelectionScreen);
            Field.Set(title, "mainOptions", mainOptions);
            Field.Set(title, "optionsOptions", optionsOptions);
            Field.Set(title, "keyboardControlsOptions", keyboardControlsOptions);
            Field.Set(title, "gamepadControlsOptions", gamepadControlsOptions);
            Field.Set(title, "difficultyOptions", difficultyOptions);
            Field.Set(title, "saveSlotImages", saveSlotImages);
            Field.Set(title, "saveSlotNameTexts", saveSlotNameTexts);
            Field.Set(title, "saveSlotDetailTexts", saveSlotDetailTexts);
            Field.Set(title, "saveBackText", saveBackText);
            Field.Set(title, "saveModeInstructionText", saveModeInstructionText);
            // These four are the same Text objects as optionsOptions[0..3], not copies, so writing
            // through either field changes the visible option row.
            Field.Set(title, "optionsFullscreenText", optionsOptions[0]);
            Field.Set(title, "optionsResolutionText", optionsOptions[1]);
            Field.Set(title, "optionsMusicText", optionsOptions[2]);
            Field.Set(title, "optionsSfxText", optionsOptions[3]);

            string[] keyboardFields = { "controlsMoveUpText", "controlsMoveDownText", "controlsMoveLeftText", "controlsMoveRightText",
                "controlsJumpText", "controlsAttackText", "controlsDashText", "controlsParryText", "controlsSpecial1Text", "controlsSpecial2Text" };
            // The field names follow keyboard rows 0-9, so name i pairs with label i. A name added
            // without a matching label would index past the ten labels and throw.
            for (int i = 0; i < keyboardFields.Length; i++)
            {
                Field.Set(title, keyboardFields[i], keyboardLabels[i]);
            }
            string[] gamepadFields = { "controlsJumpGamepadText", "controlsAttackGamepadText", "controlsDashGamepadText",
                "controlsParryGamepadText", "controlsSpecial1GamepadText", "controlsSpecial2GamepadText" };
            // The same pairing for the six gamepad labels; the two arrays must keep the same
            // length and order.
            for (int i = 0; i < gamepadFields.Length; i++)
            {
                Field.Set(title, gamepadFields[i], gamepadLabels[i]);
            }

            Field.Set(title, "inputActionAsset", InputAsset);
            // The asset and the references made from it reach the same action objects, which are
            // the ones the PlayerInput on this object enables.
            SetInputReferences(title);
        });
    }

    /// <summary>The seven InputActionReference fields TitleScreenSystem and PlayerMovement share.</summary>
    private static void SetInputReferences(MonoBehaviour target)
    {
        // Each call creates new InputActionReference objects. The title and every level therefore
        // hold their own references, all pointing at the actions of the current InputAsset.
        Field.Set(target, "inputActionMove", Reference("Move"));
        Field.Set(target, "inputActionJump", Reference("Jump"));
        Field.Set(target, "inputActionAttack", Reference("Attack"));
        Field.Set(target, "inputActionParry", Reference("Parry"));
        Field.Set(target, "inputActionDash", Reference("Dash"));
        Field.Set(target, "inputActionSpecial1", Reference("Special"));
        Field.Set(target, "inputActionSpecial2", Reference("Special2"));
    }

    //====================================================================================
    // Levels
    //====================================================================================
    /// <summary>
    /// Any "Level..." scene: a ground box on layer 3 (top at y 0, from x -100 to 100), the main camera,
    /// and the player (tag Player, layer 7) standing on it at (0, 1) with its canvas (health bar, boss bar).
    /// </summary>
    public static void BuildLevel(string sceneName)
    {
        StandInHost.Build(() =>
        {
            GameObject ground = new GameObject("Ground");
            ground.layer = 3;
            ground.transform.position = new Vector3(0f, -1f, 0f);
            // The centre is at y -1 and the height is 2, so the box spans y -2 to 0.
            ground.AddComponent<BoxCollider2D>().size = new Vector2(200f, 2f);

            GameObject cameraObject = new GameObject("Main Camera");
            // Camera.main finds cameras by the MainCamera tag, so code that uses it gets this
            // camera.
            cameraObject.tag = "MainCamera";
            cameraObject.transform.position = new Vector3(0f, 1f, -8f);
            cameraObject.AddComponent<Camera>();

            GameObject playerObject = new GameObject("Player");
            playerObject.tag = "Player";
            playerObject.layer = 7;
            playerObject.transform.position = new Vector3(0f, 1f, 0f);
            // The collider is 2 tall and centred at y 1, so its bottom edge sits at y 0, exactly
            // on the ground's top.
            playerObject.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 2f);
            PlayerMovement player = playerObject.AddComponent<PlayerMovement>();

            // The canvas is a child of the player, so it moves and is destroyed with the player.
            // It is also added to Canvases.
            Canvas canvas = NewCanvas("Canvas", playerObject.transform);
            Image healthFrame = NewImage("HealthFrame", canvas.transform, new Vector2(-600f, 480f), new Color(0f, 0f, 0f, 1f));
            NewImage("HealthFill", healthFrame.transform, Vector2.zero, Color.red);
            Image bossHealthFrame = NewImage("BossHealthFrame", canvas.transform, new Vector2(0f, -440f), new Color(0f, 0f, 0f, 1f));
            NewImage("BossHealthFill", bossHealthFrame.transform, Vector2.zero, Color.red);
            NewText("BossName", bossHealthFrame.transform, new Vector2(0f, 50f), "");

            SetInputReferences(player);
        });
    }

    //====================================================================================
    // Lose animation
    //====================================================================================
    /// <summary>
    /// The lose-animation scene: LoseAnimationScreen with its texts, audio sources and one placeholder
    /// animation per area (prefabs made by RegisterAll).
    /// </summary>
    public static void BuildLoseAnimation()
    {
        StandInHost.Build(() =>
        {
            GameObject system = new GameObject("LoseAnimationScreen");
            AddPlayerInput(system);
            AudioSource audioSourceMain = system.AddComponent<AudioSource>();
            // The wet and random-pitch sources live on child objects. GetComponent<AudioSource> on
            // the system object therefore only finds audioSourceMain.
            AudioSource audioSourceWetSound = new GameObject("WetSound").AddComponent<AudioSource>();
            audioSourceWetSound.transform.SetParent(system.transform, false);
            AudioSource audioSourceRandomPitch = new GameObject("RandomPitch").AddComponent<AudioSource>();
            audioSourceRandomPitch.transform.SetParent(system.transform, false);
            LoseAnimationScreen screen = system.AddComponent<LoseAnimationScreen>();
            // Assigned during the build, so LoseScreen can be read as soon as Build returns.
            LoseScreen = screen;

            GameObject cameraObject = new GameObject("Main Camera");
            cameraObject.tag = "MainCamera";
            cameraObject.transform.position = new Vector3(0f, 0f, -10f);
            cameraObject.AddComponent<Camera>();

            Canvas canvas = NewCanvas("Canvas");
            Transform root = canvas.transform;
            Text gameoverText = NewText("GameoverText", root, new Vector2(0f, 380f), "GAME OVER");
            Text gameoverPromptText = NewText("GameoverPromptText", root, new Vector2(0f, -440f), "HOLD TO CONTINUE");
            Image upArrow = NewImage("UpArrow", root, new Vector2(880f, 200f), Color.white);
            Image downArrow = NewImage("DownArrow", root, new Vector2(880f, -200f), Color.white);
            Text instructionText = NewText("InstructionText", root, new Vector2(700f, -400f), "", TextAnchor.MiddleRight);
            // The curtain is created last, so it is drawn over the texts and arrows.
            Image curtain = NewImage("Curtain", root, Vector2.zero, new Color(0f, 0f, 0f, 1f));

            Field.Set(screen, "gameoverText", gameoverText);
            Field.Set(screen, "gameoverPromptText", gameoverPromptText);
            Field.Set(screen, "curtain", curtain);
            Field.Set(screen, "upArrow", upArrow);
            Field.Set(screen, "downArrow", downArrow);
            Field.Set(screen, "instructionText", instructionText);
            Field.Set(screen, "proceedEffect", proceedEffect);
            Field.Set(screen, "audioSourceMain", audioSourceMain);
            Field.Set(screen, "audioSourceWetSound", audioSourceWetSound);
            Field.Set(screen, "audioSourceRandomPitch", audioSourceRandomPitch);
            Field.Set(screen, "wetImpactSounds", new[] { Clip("WetImpact1"), Clip("WetImpact2"), Clip("WetImpact3") });
            Field.Set(screen, "confirmSound", Clip("Confirm"));
            // Every key is the exact LoseAnimationScreen field name, so this one loop puts all
            // twelve prefabs in their fields. The same prefab objects are handed over on every
            // load.
            foreach (KeyValuePair<string, GameObject> animation in loseAnimations)
            {
                Field.Set(screen, animation.Key, animation.Value);
            }
        });
    }

    /// <summary>
    /// One placeholder per event scene: a CubismModel with 20 parameters and an Animator that starts in
    /// Loop and moves to Finish on Proceed; its PlaceholderAnimation plays Finish for 1 s, then After.
    /// </summary>
    private static void BuildLoseAnimationPrefabs()
    {
        proceedEffect = MakePrefab("ProceedEffect");
        loseAnimations = new Dictionary<string, GameObject>();
        string[] fields = { "loseAnimationForest", "loseAnimationDeepForest", "loseAnimationHollow", "loseAnimationStructure",
            "loseAnimationMine", "loseAnimationPit", "loseAnimationDepth", "loseAnimationAbove",
            "animationHoodedGoblin", "animationAnimatedArmor", "animationMotherAlraune", "animationNoctideElite" };
        foreach (string field in fields)
        {
            // Only the first letter is raised: "loseAnimationForest" becomes the object name
            // "LoseAnimationForest", and "animationHoodedGoblin" becomes "AnimationHoodedGoblin".
            string name = char.ToUpperInvariant(field[0]) + field.Substring(1);
            loseAnimations[field] = MakePrefab(name, go =>
            {
                go.AddComponent<CubismModel>().AddParameters(20);
                Animator animator = go.AddComponent<Animator>();
                animator.currentState = "Loop";
                animator.AddTransition("Loop", "Proceed", "Finish");
                go.AddComponent<PlaceholderAnimation>();
            });
        }
    }

    //====================================================================================
    // Prefabs and addressables
    //====================================================================================
    /// <summary>
    /// A prefab placeholder: an asset GameObject (out of the scene, no lifecycle calls, kept across
    /// scene loads) filled by fill. Call it outside a build.
    /// </summary>
    public static GameObject MakePrefab(string name, Action<GameObject> fill = null)
    {
        GameObject go = new GameObject(name);
        // Deactivated first so that AddComponent inside fill does not run Awake or OnEnable on the
        // new components. The object is reactivated only after StandInHost.Prefab has taken it.
        go.SetActive(false);
        // With no fill the prefab is an empty object with only its name.
        fill?.Invoke(go);
        StandInHost.Prefab(go);
        go.SetActive(true);
        return go;
    }

    /// <summary>The assets EnemyMovementBase.Start loads by key, as blank placeholders.</summary>
    public static void RegisterAssets()
    {
        // The keys must match the paths EnemyMovementBase.Start loads exactly. Each RegisterAll
        // call registers new objects, including new prefabs, under the same keys.
        StandInHost.RegisterAsset("Assets/Shaders/WhiteShaderGraph.shadergraph", new Material { name = "WhiteShaderGraph" });
        StandInHost.RegisterAsset("Assets/Audio/RedAttack.wav", Clip("RedAttack"));
        StandInHost.RegisterAsset("Assets/Prefabs/SfxPlayer.prefab", MakePrefab("SfxPlayer", SfxPlayer));
        // Built with the same fill as SfxPlayer, so the two prefabs differ only in name and key.
        StandInHost.RegisterAsset("Assets/Prefabs/SfxPlayerDistanceLimit.prefab", MakePrefab("SfxPlayerDistanceLimit", SfxPlayer));
        StandInHost.RegisterAsset("Assets/Prefabs/Money.prefab", MakePrefab("Money", Money));
        StandInHost.RegisterAsset("Assets/Prefabs/BeatenEffect.prefab", MakePrefab("BeatenEffect"));
        StandInHost.RegisterAsset("Assets/Prefabs/RedWarning1.prefab", MakePrefab("RedWarning1"));
        StandInHost.RegisterAsset("Assets/Prefabs/RedWarning2.prefab", MakePrefab("RedWarning2"));
        StandInHost.RegisterAsset("Assets/Prefabs/StripEffect.prefab", MakePrefab("StripEffect"));
    }

    private static void SfxPlayer(GameObject go)
    {
        go.AddComponent<AudioSource>();
        go.AddComponent<SfxAudioPlayer>();
    }

    /// <summary>A coin on layer 10 with its sprite, a trail child and an effect child.</summary>
    private static void Money(GameObject go)
    {
        go.layer = 10;
        SpriteRenderer spriteRenderer = go.AddComponent<SpriteRenderer>();
        spriteRenderer.sprite = new Sprite { name = "Money" };
        GameObject trail = new GameObject("Trail");
        // Children are parented with worldPositionStays false, so they sit at the coin's origin.
        trail.transform.SetParent(go.transform, false);
        TrailRenderer trailRenderer = trail.AddComponent<TrailRenderer>();
        GameObject effect = new GameObject("Effect");
        effect.transform.SetParent(go.transform, false);
        ParticleSystem effectParticleSystem = effect.AddComponent<ParticleSystem>();
        // MoneyMovement is added after the renderers and the particle system exist, so Field.Set
        // has objects to point it at. This runs inside MakePrefab while the object is inactive, so
        // its Awake does not run here.
        MoneyMovement money = go.AddComponent<MoneyMovement>();
        Field.Set(money, "trailRenderer", trailRenderer);
        Field.Set(money, "spriteRenderer", spriteRenderer);
        Field.Set(money, "effectParticleSystem", effectParticleSystem);
    }
}
