/*
 * Plays a defeat or event animation scene and then leaves it. Start loads the save data, picks the
 * animation from the static lost flag and the last area, and starts the Sequence coroutine.
 * Sequence spawns the Live2D prefab, records the scene as unlocked, and each frame drives the
 * curtain fade, the proceed input and the impact sounds until the player exits, then loads the
 * scene named by the slot save. Update turns Move and tab input into cameraPos and cameraZoom,
 * which LateUpdate copies onto model parameters for some scenes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class LoseAnimationScreen : MonoBehaviour
{
    [SerializeField] Text gameoverText;
    [SerializeField] Text gameoverPromptText;
    [SerializeField] Image curtain;
    [SerializeField] Image upArrow;
    [SerializeField] Image downArrow;
    [SerializeField] Text instructionText;
    [SerializeField] GameObject proceedEffect;
    [SerializeField] AudioSource audioSourceMain;
    [SerializeField] AudioSource audioSourceWetSound;
    [SerializeField] AudioSource audioSourceRandomPitch;
    [SerializeField] AudioClip[] wetImpactSounds;
    [SerializeField] AudioClip confirmSound;
    [SerializeField] GameObject loseAnimationForest;
    [SerializeField] GameObject loseAnimationDeepForest;
    [SerializeField] GameObject loseAnimationHollow;
    [SerializeField] GameObject loseAnimationStructure;
    [SerializeField] GameObject loseAnimationMine;
    [SerializeField] GameObject loseAnimationPit;
    [SerializeField] GameObject loseAnimationDepth;
    [SerializeField] GameObject loseAnimationAbove;
    [SerializeField] GameObject animationHoodedGoblin;
    [SerializeField] GameObject animationAnimatedArmor;
    [SerializeField] GameObject animationMotherAlraune;
    [SerializeField] GameObject animationNoctideElite;
    private SaveData saveData;
    private PlayerInput playerInput;
    /// <summary>
    /// Resting anchored position of the game-over text; Start records it and then lifts the text
    /// 200 units, so the Lerp in Sequence slides it back down.
    /// </summary>
    private Vector2 textOriginalPosition;
    /// <summary>
    /// Cubism model on the spawned prefab; parameter 0 drives the wet-sound volume and impact
    /// sounds, and other indexes are per-prefab camera controls set in LateUpdate.
    /// </summary>
    private Live2D.Cubism.Core.CubismModel model;
    private Animator loseAnimationAnimator;
    /// <summary>
    /// Static, so its value is read at Start rather than set here; true gives the game-over text
    /// and the hold-to-exit path, false gives the press-through path and skips the area lookup.
    /// </summary>
    public static bool lost = true;
    private bool showUpArrow = false;
    private bool showDownArrow = false;
    /// <summary>
    /// Hint flags; Sequence clears them for scenes without camera control, and Update clears both
    /// once camera input has totalled more than a second.
    /// </summary>
    private bool showCameraMoveInstructions = true;
    private bool showZoomInstructions = true;
    /// <summary>
    /// Camera position and zoom stay in -1..1 and change by one unit per second of held input, so
    /// crossing the full range takes two seconds.
    /// </summary>
    private float cameraPos = 0f;
    private float cameraZoom = 0f;
    private float movingCameraTime = 0f;
    private float slapSoundVolume = 1f;
    /// <summary>
    /// Arrow blink timer: it counts down from 1 at 1.5 per second and refills at 0, and the arrows
    /// hide while it is above 0.8, so each cycle is about 0.67 s with about 0.13 s hidden.
    /// </summary>
    private float blinkClock = 0f;
    /// <summary>
    /// Scene to play; its integer value also indexes eventScenesUnlocked.
    /// </summary>
    public static EventAnimationName animationName;
    private SaveDataCommon saveDataCommon;
    // Start is called before the first frame update
    void Start()
    {
        saveDataCommon = SaveDataManager.LoadCommon();
        // The sanitized copy replaces the loaded one, and Sequence later writes the unlock flag
        // into it.
        saveDataCommon = SaveDataManager.Sanitize(saveDataCommon);
        playerInput = gameObject.GetComponent<PlayerInput>();
        gameoverPromptText.enabled = false;
        // Kept so Sequence can load the scene this slot names when it ends.
        saveData = SaveDataManager.Load(PlayerMovement.saveSlot);
        textOriginalPosition = gameoverText.rectTransform.anchoredPosition;
        gameoverText.rectTransform.anchoredPosition = gameoverText.rectTransform.anchoredPosition + new Vector2(0f, 200f);
        // Starts silent; Sequence sets the volume every frame from how fast model parameter 0
        // moves.
        audioSourceWetSound.volume = 0f;
        if (lost)
        {
            // Only the defeat path maps the area to an animation; otherwise animationName keeps
            // the value it already holds.
            SetLoseAnimationName();
        }
        else
        {
            gameoverText.enabled = false;
        }
        // The coroutine runs up to its first yield here, so model and loseAnimationAnimator are
        // set before the first Update and LateUpdate.
        StartCoroutine(Sequence());
    }

    // Update is called once per frame
    void Update()
    {
        // Vertical input past a 0.2 dead zone moves the camera at one unit per second, and every
        // camera input also adds to movingCameraTime.
        if (playerInput.actions["Move"].ReadValue<Vector2>().y < -0.2f)
        {
            cameraPos -= Time.deltaTime;
            movingCameraTime += Time.deltaTime;
        }
        if (playerInput.actions["Move"].ReadValue<Vector2>().y > 0.2f)
        {
            cameraPos += Time.deltaTime;
            movingCameraTime += Time.deltaTime;
        }

        if (playerInput.actions["ChangeTabLeft"].IsPressed())
        {
            cameraZoom -= Time.deltaTime;
            movingCameraTime += Time.deltaTime;
        }
        if (playerInput.actions["ChangeTabRight"].IsPressed())
        {
            cameraZoom += Time.deltaTime;
            movingCameraTime += Time.deltaTime;
        }

        // Once more than a second of camera input has built up, both hints go off; nothing in this
        // class turns them back on.
        if (movingCameraTime > 1f)
        {
            showCameraMoveInstructions = false;
            showZoomInstructions = false;
        }
        if (cameraPos < -1f)
        {
            cameraPos = -1f;
        }
        if (cameraPos > 1f)
        {
            cameraPos = 1f;
        }
        // Exact comparison works because the clamps above assign exactly -1 or 1; the arrow
        // pointing toward an end hides once the camera reaches that end.
        if (cameraPos == -1f)
        {
            showDownArrow = false;
        }
        else
        {
            showDownArrow = true;
        }
        if (cameraPos == 1f)
        {
            showUpArrow = false;
        }
        else
        {
            showUpArrow = true;
        }
        if (cameraZoom < -1f)
        {
            cameraZoom = -1f;
        }
        if (cameraZoom > 1f)
        {
            cameraZoom = 1f;
        }

        // Everything is hidden first and re-enabled only where the flags allow, so clearing a flag
        // hides its element on the same frame.
        upArrow.enabled = false;
        downArrow.enabled = false;
        instructionText.enabled = false;
        if (showCameraMoveInstructions)
        {
            if (showUpArrow)
            {
                upArrow.enabled = true;
            }
            if (showDownArrow)
            {
                downArrow.enabled = true;
            }
            // During the first part of each blink cycle both arrows are hidden, which makes them
            // flash.
            if (blinkClock > 0.8f)
            {
                upArrow.enabled = false;
                downArrow.enabled = false;
            }
            if (blinkClock > 0f)
            {
                blinkClock -= Time.deltaTime * 1.5f;
            }
            else
            {
                blinkClock = 1f;
            }
        }
        if (showZoomInstructions)
        {
            instructionText.enabled = true;
            // The hint follows the active control scheme name, so it changes as soon as the player
            // switches devices.
            if (playerInput.currentControlScheme.Equals("Gamepad"))
            {
                instructionText.text = "LB ZOOM IN \nRB ZOOM OUT";
            }
            else
            {
                instructionText.text = "A KEY ZOOM IN \nD KEY ZOOM OUT";
            }
        }
    }

    /// <summary>
    /// Runs after the Animator has evaluated the frame, so these writes replace clip values for the
    /// same parameters; the indexes refer to each prefab's own parameter list, and unlisted scenes
    /// take no camera input.
    /// </summary>
    private void LateUpdate()
    {
        if (loseAnimationAnimator != null)
        {
            switch (animationName)
            {
                case EventAnimationName.Forest:
                    break;
                case EventAnimationName.DeepForest:
                    break;
                case EventAnimationName.Hollow:
                    break;
                case EventAnimationName.Structure:
                    model.Parameters[14].Value = cameraPos;
                    break;
                case EventAnimationName.Mine:
                    model.Parameters[11].Value = cameraPos;
                    model.Parameters[12].Value = cameraZoom;
                    break;
                case EventAnimationName.Pit:
                    model.Parameters[17].Value = cameraPos;
                    model.Parameters[16].Value = cameraZoom;
                    break;
                case EventAnimationName.Depth:
                    break;
                case EventAnimationName.Above:
                    break;
                case EventAnimationName.HoodedGoblin:
                    model.Parameters[9].Value = cameraPos;
                    model.Parameters[10].Value = cameraZoom;
                    break;
                case EventAnimationName.AnimatedArmor:
                    break;
                case EventAnimationName.BloomfolkMother:
                    break;
                case EventAnimationName.NoctideElite:
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Maps the last area to the scene of the same name; Start, Cave and any unlisted area leave
    /// animationName unchanged.
    /// </summary>
    private void SetLoseAnimationName()
    {
        switch (PlayerMovement.areaLastBeen)
        {
            case AreaName.Start:
                break;
            case AreaName.Forest:
                animationName = EventAnimationName.Forest;
                break;
            case AreaName.DeepForest:
                animationName = EventAnimationName.DeepForest;
                break;
            case AreaName.Hollow:
                animationName = EventAnimationName.Hollow;
                break;
            case AreaName.Structure:
                animationName = EventAnimationName.Structure;
                break;
            case AreaName.Mine:
                animationName = EventAnimationName.Mine;
                break;
            case AreaName.Pit:
                animationName = EventAnimationName.Pit;
                break;
            case AreaName.Depth:
                animationName = EventAnimationName.Depth;
                break;
            case AreaName.Above:
                animationName = EventAnimationName.Above;
                break;
            case AreaName.Cave:
                break;
            default:
                break;
        }
    }

    IEnumerator Sequence()
    {
        GameObject loseAnimationObject = null;
        Vector3 loseAnimationObjectPosition = Vector3.zero;
        // Each case picks the prefab and spawn position; cases without a position spawn at the
        // origin, and scenes without camera control also turn the hints off.
        switch (animationName)
        {
            case EventAnimationName.Forest:
                loseAnimationObject = loseAnimationForest;
                loseAnimationObjectPosition = new Vector3(-0.3f, -0.65f, 0f);
                showCameraMoveInstructions = false;
                showZoomInstructions = false;
                break;
            case EventAnimationName.DeepForest:
                slapSoundVolume = 0.2f;
                loseAnimationObject = loseAnimationDeepForest;
                loseAnimationObjectPosition = new Vector3(4.69f, -6.4f, 0f);
                showCameraMoveInstructions = false;
                showZoomInstructions = false;
                break;
            case EventAnimationName.Hollow:
                loseAnimationObject = loseAnimationHollow;
                loseAnimationObjectPosition = new Vector3(-1.32f, -2.41f, 0f);
                showCameraMoveInstructions = false;
                showZoomInstructions = false;
                break;
            case EventAnimationName.Structure:
                loseAnimationObject = loseAnimationStructure;
                loseAnimationObjectPosition = new Vector3(-0.3f, 1.9f, 0f);
                // Puts the text at a fixed spot for this scene, makes that the new rest position
                // and lifts it 200 units again, repeating Start's setup.
                gameoverText.rectTransform.anchoredPosition = new Vector2(1880f, -224f);
                textOriginalPosition = gameoverText.rectTransform.anchoredPosition;
                gameoverText.rectTransform.anchoredPosition = gameoverText.rectTransform.anchoredPosition + new Vector2(0f, 200f);
                showZoomInstructions = false;
                break;
            case EventAnimationName.Mine:
                loseAnimationObject = loseAnimationMine;
                loseAnimationObjectPosition = new Vector3(1.02f, 2.75f, 0f);
                break;
            case EventAnimationName.Pit:
                loseAnimationObject = loseAnimationPit;
                loseAnimationObjectPosition = new Vector3(1.02f, 2.75f, 0f);
                break;
            case EventAnimationName.Depth:
                loseAnimationObject = loseAnimationDepth;
                break;
            case EventAnimationName.Above:
                loseAnimationObject = loseAnimationAbove;
                break;
            case EventAnimationName.HoodedGoblin:
                loseAnimationObject = animationHoodedGoblin;
                loseAnimationObjectPosition = new Vector3(1f, 2.7f, 0f);
                break;
            case EventAnimationName.AnimatedArmor:
                loseAnimationObject = animationAnimatedArmor;
                loseAnimationObjectPosition = new Vector3(0.21f, -4.81f, 0f);
                showCameraMoveInstructions = false;
                showZoomInstructions = false;
                break;
            case EventAnimationName.BloomfolkMother:
                loseAnimationObject = animationMotherAlraune;
                loseAnimationObjectPosition = new Vector3(0f, -5.6f, 0f);
                showCameraMoveInstructions = false;
                showZoomInstructions = false;
                break;
            case EventAnimationName.NoctideElite:
                loseAnimationObject = animationNoctideElite;
                loseAnimationObjectPosition = new Vector3(1f, 2.7f, 0f);
                showCameraMoveInstructions = false;
                showZoomInstructions = false;
                break;
            default:
                break;
        }
        // The enum's integer value is the array index; the unlock is saved before the prefab is
        // spawned.
        saveDataCommon.eventScenesUnlocked[(int)animationName] = true;
        SaveDataManager.SaveCommon(saveDataCommon);
        GameObject generatedObject = Instantiate(loseAnimationObject, loseAnimationObjectPosition, Quaternion.identity);
        model = generatedObject.GetComponent<Live2D.Cubism.Core.CubismModel>();
        loseAnimationAnimator = model.transform.GetComponent<Animator>();
        float opacity = 1f;
        gameoverText.enabled = lost;
        // Last frame's parameter 0, so the change per frame can be measured.
        float movePrev = model.Parameters[0].Value;
        // Arms the impact sound; it is disarmed when the sound plays and re-armed once the
        // parameter backs away from the threshold.
        bool slapSoundReady = true;
        bool transitionReady = false;
        // 0 waits for a proceed press and 1 means Proceed was triggered; on the non-defeat path, 2
        // means the exit fade has begun.
        int sequence = 0;
        float elapsedTime = 0f;
        float pushingClock = 0f;
        bool loop = true;
        while (loop)
        {
            if (lost)
            {
                // Each frame the text moves 2×deltaTime of the remaining gap toward rest, about 3%
                // per frame at 60 fps, so it eases in.
                gameoverText.rectTransform.anchoredPosition = Vector2.Lerp(gameoverText.rectTransform.anchoredPosition, textOriginalPosition, Time.deltaTime * 2f);
                elapsedTime += Time.deltaTime;
                if (sequence == 0)
                {
                    // On the defeat path, a press counts only while the animator is in its Loop
                    // state.
                    if (loseAnimationAnimator.GetCurrentAnimatorStateInfo(0).IsName("Loop"))
                    {
                        if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                        {
                            Instantiate(proceedEffect, new Vector3(0f, -4f, 0f), Quaternion.identity);
                            audioSourceMain.PlayOneShot(confirmSound);
                            loseAnimationAnimator.SetTrigger("Proceed");
                            sequence = 1;
                        }
                    }
                }
                // Reaching Finish sets sequence back to 0, so the next Loop can be advanced again.
                if (loseAnimationAnimator.GetCurrentAnimatorStateInfo(0).IsName("Finish"))
                {
                    sequence = 0;
                }
                // The exit opens only after the opening fade has cleared: holding Attack or Jump
                // fills pushingClock, releasing drains it, and past 1.5 s the loop ends.
                if (transitionReady)
                {
                    if (playerInput.actions["Attack"].IsPressed() || playerInput.actions["Jump"].IsPressed())
                    {
                        pushingClock += Time.deltaTime;
                        if (pushingClock > 1.5f)
                        {
                            loop = false;
                        }
                    }
                    else
                    {
                        if (pushingClock > 0f)
                        {
                            pushingClock -= Time.deltaTime;
                        }
                    }
                    // The curtain darkens once the hold passes 0.5 s; a 1.0 s hold gives alpha 0.5
                    // and 1.5 s gives full black.
                    curtain.color = new Color(0f, 0f, 0f, Mathf.Max(pushingClock - 0.5f, opacity));
                }
                else
                {
                    // Opening fade: opacity drops 0.5 per second, so the scene clears from black
                    // in two seconds.
                    if (opacity > 0f)
                    {
                        opacity -= Time.deltaTime * 0.5f;
                        curtain.color = new Color(0f, 0f, 0f, opacity);
                    }
                    else
                    {
                        transitionReady = true;
                        curtain.color = new Color(0f, 0f, 0f, 0f);
                    }
                }
                // After 20 s on this screen the prompt text appears and stays.
                if (elapsedTime > 20f)
                {
                    gameoverPromptText.enabled = true;
                }
            }
            else
            {
                elapsedTime += Time.deltaTime;
                // On this path the first press triggers Proceed without checking the animator
                // state.
                if (sequence == 0)
                {
                    if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                    {
                        Instantiate(proceedEffect, new Vector3(0f, -4f, 0f), Quaternion.identity);
                        audioSourceMain.PlayOneShot(confirmSound);
                        loseAnimationAnimator.SetTrigger("Proceed");
                        sequence = 1;
                    }
                }
                // A press while the animator is in After starts the exit fade.
                if (loseAnimationAnimator.GetCurrentAnimatorStateInfo(0).IsName("After"))
                {
                    if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Jump"].WasPressedThisFrame())
                    {
                        Instantiate(proceedEffect, new Vector3(0f, -4f, 0f), Quaternion.identity);
                        audioSourceMain.PlayOneShot(confirmSound);
                        sequence = 2;
                    }
                }
                // pushingClock rises one per second and the curtain alpha follows it, so the loop
                // ends about 1.1 s after the exit press.
                if (sequence == 2)
                {
                    pushingClock += Time.deltaTime;
                    if (pushingClock > 1.1f)
                    {
                        loop = false;
                    }
                    Debug.Log(pushingClock);
                    curtain.color = new Color(0f, 0f, 0f, Mathf.Max(pushingClock, opacity));
                }
                else
                {
                    if (opacity > 0f)
                    {
                        opacity -= Time.deltaTime * 0.5f;
                        curtain.color = new Color(0f, 0f, 0f, opacity);
                    }
                    else
                    {
                        transitionReady = true;
                        curtain.color = new Color(0f, 0f, 0f, 0f);
                    }
                }
            }
            // Volume is 30 times the per-frame change of parameter 0; a change of 0.02 gives 0.6,
            // and a still model is silent.
            audioSourceWetSound.volume = Mathf.Abs(model.Parameters[0].Value - movePrev) * 30f;
            movePrev = model.Parameters[0].Value;
            // The impact sound fires once when parameter 0 passes 0.95 in magnitude and re-arms
            // only below 0.9, so small movement near the edge can't retrigger it; AnimatedArmor
            // uses the negative end and every other scene the positive end.
            if (animationName == EventAnimationName.AnimatedArmor)
            {
                if (slapSoundReady)
                {
                    if (model.Parameters[0].Value < -0.95f)
                    {
                        slapSoundReady = false;
                        PlayRandomPitchedSound(wetImpactSounds[UnityEngine.Random.Range(0, wetImpactSounds.Length)], slapSoundVolume);
                    }
                }
                else
                {
                    if (model.Parameters[0].Value > -0.9f)
                    {
                        slapSoundReady = true;
                    }
                }
            }
            else
            {
                if (slapSoundReady)
                {
                    if (model.Parameters[0].Value > 0.95f)
                    {
                        slapSoundReady = false;
                        PlayRandomPitchedSound(wetImpactSounds[UnityEngine.Random.Range(0, wetImpactSounds.Length)], slapSoundVolume);
                    }
                }
                else
                {
                    if (model.Parameters[0].Value < 0.9f)
                    {
                        slapSoundReady = true;
                    }
                }
            }
            yield return null;
        }
        // Leaves through the scene stored in the slot save loaded at Start.
        SaveDataManager.LoadScene(saveData);
    }

    /// <summary>
    /// Sets a random 0.9–1.1 pitch on the dedicated source before each one-shot, so repeated
    /// impacts sound different.
    /// </summary>
    private void PlayRandomPitchedSound(AudioClip audioClip, float volume = 1f)
    {
        audioSourceRandomPitch.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
        audioSourceRandomPitch.PlayOneShot(audioClip, volume);
    }
}
