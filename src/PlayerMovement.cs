/*
 * Declares the state of a Unity MonoBehaviour that controls the player. It holds
 * inspector-assigned references to the animator, a Live2D Cubism model, colliders, layer masks,
 * particle effects, audio and input actions. It also holds private fields for walking, dashing,
 * jumping, combat, healing, UI, menus, camera, music and spells. The class is declared partial, so
 * any other declaration of it shares these fields. Fields with no initializer hold their type's
 * default: 0, false or null. The static fields belong to the type rather than to one instance, so
 * they keep their values when a scene is loaded and the player object is replaced.
 */
using System;
using System.Collections.Generic;
using Live2D.Cubism.Core;
using Live2D.Cubism.Framework.MouthMovement;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public partial class PlayerMovement : MonoBehaviour
{
    [SerializeField] private Animator animator;
    [SerializeField] private GameObject graphics;
    [SerializeField] private CubismModel model;
    [SerializeField] private Material energyFillMaterial, whiteMaterial;
    [SerializeField] private SpriteRenderer healingRingTarget;
    [SerializeField] private SpriteRenderer healingRing;
    [SerializeField] private SpriteRenderer powerStrikeRing;
    /// <summary>
    /// Each LayerMask is a bit set of Unity layers chosen in the inspector, so one mask can cover
    /// several layers at once.
    /// </summary>
    [SerializeField] private LayerMask blockLayerMask, hittableLayerMask, enemyLayerMask, hazardLayerMask, interactableLayerMask, moneyLayerMask,
        savePointLayerMask, spellEventLayerMask, respawnPositionLayerMask;
    /// <summary>
    /// These colliders refer to existing components assigned in the inspector; declaring them does
    /// not create or enable anything.
    /// </summary>
    [SerializeField] private BoxCollider2D normalAttackHitbox, normalAttackUpHitbox, normalAttackDownHitbox, ledgeGrabHitboxFront, ledgeGrabHitboxBack, 
        ledgeGrabSpaceHitbox, ledgeGrabSpaceHitboxDown, powerStrikeHitbox;
    [SerializeField] private ParticleSystem runEffect, dashEffect, healingEffect, powerStrikeReadyEffect;
    [SerializeField] private Material screenShakeEffect;
    [SerializeField] private GameObject slashEffect, hitEffect, landEffect, stripEffect, parryEffect1, parryEffect2,
        parryDistortionEffect, kineticBlast, kineticBlastEffect1, kineticBlastEffect2, powerStrikeEffect, powerStrikeEffect2, soulSurgeEffect1, soulSurgeEffect2, 
        soulSurgeBullet, airJumpEffect, magicFailEffect, energySphereFillEffectUI, energyFillEffect, healthUpgradeEffectUI, healingCompleteEffect, 
        saveCompleteEffect, exclamationSymbol, spellArrowSymbol, inventoryItemBase, mapIconBase, fastTravelPortalEffect, itemObtainEffect, shopItemBase;
    [SerializeField] private Sprite mapIconPlayer,  mapIconSavePoint, healthShardSprite,  memoSprite, theNailsSprite, knifeHoodedGoblinSprite;
    /// <summary>
    /// Separate AudioSource components let music, healing and money sounds each keep their own
    /// source settings, such as pitch and volume.
    /// </summary>
    [SerializeField] private AudioSource audioSourceMain, audioSourceMusic, audioSourceRandomPitch, audioSourceHealing, audioSourceMoney;
    [SerializeField] private AudioClip swingSound, parryActionSound, parrySound, damageSound, impreciseParrySound, kineticBlastSound,
        errorSound, dashSound, healingSound, moneySound, hitHazardSound,
        cancelSound, menuOpenSound, confirmSound, selectSound, jumpSound, ledgeGrabSound,
        spellSound1, spellSound2, spellSound3, spellSound4, spellCompleteSound, powerStrikeSound, powerStrikeReadySound;
    /// <summary>
    /// Each InputActionReference refers to an action in an input actions asset, and the action is
    /// reached through its action property.
    /// </summary>
    [SerializeField] private InputActionReference inputActionMove, inputActionJump, inputActionAttack, inputActionParry, inputActionDash, inputActionSpecial1, inputActionSpecial2;
    [SerializeField] private AudioMixer audioMixer;
    /// <summary>
    /// This field has no SerializeField attribute, so Unity does not fill it from the inspector; it
    /// stays null until code assigns it.
    /// </summary>
    private PlayerInput playerInput;
    private Vector2 cameraPos, cameraVelocity;
    private Vector3 originalLocalScale, localScaleAdditional;
    /// <summary>
    /// Both flags start false, so before any code sets them the player counts as facing left and
    /// not standing on a floor.
    /// </summary>
    private bool facingRight, onFloor;
    private Vector3 prevLandPosition;
    private Transform prevLandFloor;
    private Vector3 respawnPosition;
    // PLAYER CONTROLS
    private float moveVelocity;
    private float frictionFloor, frictionAir;
    private float fallVelocity, maxFallVelocity, minFallVelocity, gravity;
    // WALK
    private bool walking;
    private float walkSpeed, walkAcceleration;
    // DASH
    private bool dashingToRight, dashing;
    private float dashClock, dashTime, dashCooldownTime, dashSpeed, dashExitSpeed;
    private bool dashReady;
    // JUMP
    private float jumpStartSpeed;
    private bool jumping;
    private float fallStartSpeed, coyoteTime, coyoteTimeMax, jumpReservation;
    private bool jumpingDownPlatform;
    // COLLIDER
    private BoxCollider2D boxCollider2D;
    private float colliderWidth, colliderHeight, colliderCornerRounding;
    private Vector3 colliderOffset;
    // STATUS
    private bool knocked;
    private float knockedValue;
    private float hurtValue;
    /// <summary>
    /// These counters start at 0, and nothing in these declarations limits their range.
    /// </summary>
    private int health, healthMax, energy, energyMax, energyCount, energyCountMax;
    // ATTACK
    private int attackWay;
    private float attackWayClock;
    private bool attacking;
    private float attackReservation;
    private bool normalAttackReady;
    // EYE
    private float eyeValue, eyeTarget, eyeVelocity, blinkClock;
    // PARRY
    private bool parrying;
    private bool parryWindowPrecise, parryWindowImprecise;
    private float parryReservation;
    private bool parryReady;
    private float parryEffectCooldown;
    private float hitstopClock;
    // VISUAL
    private ParticleSystem.EmissionModule runEffectEmmission;
    private float whiteMaterialClock;
    /// <summary>
    /// Both arrays are null until assigned, and they are private without SerializeField, so Unity
    /// does not serialize them.
    /// </summary>
    private MeshRenderer[] meshes;
    private Material[] originalMaterials;
    // UI
    private Image healthFill, healthFillMask, healthFillBack, energyFillFlash;
    private Image[] energySpheres, energySpheresBlank;
    private Image bossHealthFrame, bossHealthFill;
    private Text bossName;
    // DIALOGUE
    private Image curtain;
    private Image dialogueBox;
    private Text dialogueText;
    // MENU
    private Image menuBack, menuFrame;
    private Image pauseScreenFrame;
    private Text[] pauseOptions;
    private Image pauseCursor;
    private Image mapScreenFrame, mapImageFrame, mapRawImage;
    private Text mapZoomInstructionText, mapFastTravelText;
    private Image abilityGainScreenFrame;
    private Text abilityGainNameText, abilityGainTutorialText;
    private Image inventoryScreenFrame;
    private Text inventoryNameText, inventoryDescriptionText;
    private Image inventoryMemoImage1;
    private Text rightTabButtonText, rightTabText, leftTabButtonText, leftTabText;
    private Image inventoryCursor;
    private Image shopScreenFrame, shopCursorImage;
    private Text shopItemDescriptionText;
    private Image shopUpArrow, shopDownArrow;
    private Text shopCostText, shopMoneyText;
    private Text notificationText, moneyText, fastTravelText, debugModeText;
    private Canvas canvas;
    private Coroutine screenShakeCoroutine;
    private float healthFillValue, healthFillVelocity;
    private float energyFillValue, energyFillVelocity;
    private int bossHealth, bossHealthMax;
    private float bossHealthFillValue, bossHealthFillVelocity;
    // ATTCK & DAMAGE
    private int normalAttackDamage, kineticBlastDamage, powerStrikeDamage, soulSurgeDamage;
    private float airAttackBounceStartSpeed, pogoStartSpeed;
    // HEALING
    private float healingClock;
    private bool healing;
    private ParticleSystem.EmissionModule healingEffectEmmission;
    private float healingTime;
    private int healingAmount;
    private int clothes;
    // SITUATION
    private bool gameover, hazardInv, movable;
    // DIALOGUE
    private int dialogueLineLengthLimit;
    // MISC.
    private float moneyGainRange;
    private int moneySoundPitch;
    private float moneySoundResetClock, moneySoundClock;
    private int moneySoundReserved;
    private float moneyAmount, moneyAmountTarget;
    private float lookdownClock;
    private SaveData saveData;
    private SaveDataCommon saveDataCommon;
    /// <summary>
    /// Being static, the slot belongs to the type rather than to a player instance, so it keeps its
    /// value across scene loads.
    /// </summary>
    public static int saveSlot;
    private float invincibleFrame;
    private GameObject exclamationSymbolInstance;
    private bool showExclamationSymbol;
    private Transform exclamationSymbolTarget;
    // CAMERA
    private bool cameraTakenOver;
    private Vector2 cameraTakenOverPosition;
    // MUSIC
    private AudioClip musicReserved;
    private float musicVolume, musicVolumeMax;
    private bool changingScene;
    // CONTROLS
    private enum ScreenType {Title, Dialogue, Menu, PauseMenu, Map, Gain, Inventory, Shop, Battle, Display, Controls, EnemyRoom, FastTravel};
    /// <summary>
    /// This field has no initializer, so it starts as Title until code assigns another screen.
    /// </summary>
    private ScreenType screenType;
    private string controlsUp, controlsDown, controlsJump, controlsAttack, controlsParry, controlsDash, controlsSpecial1, controlsSpecial2;
    // CAMERA
    private float cameraDistance, cameraDistanceDefault, cameraDistanceMin, cameraDistanceMax, cameraDistanceTarget, cameraDistanceVelocity;
    private float cameraMarginX, cameraMarginY;
    private float cameraDistanceCoef, cameraDistanceFixed;
    private float mapScale;
    // NOTIFICATION
    private bool showingNotification;
    // CONTROLS
    private string prevControlScheme;
    // LEDGE GRAB
    private int grabbingLedge;
    // SPELL
    private bool spelling;
    /// <summary>
    /// The Serializable attribute lets Unity store this struct's public fields when it is used in a
    /// serialized field. Because it is a value type, an element read from a List is a copy, and
    /// changing that copy leaves the list entry unchanged.
    /// </summary>
    [Serializable] private struct SpellInput
    {
        public InputActionReference inputAction;
        public int intKey;
        public int direction;
        public bool holding;

        /// <summary>
        /// Assigns all four fields from the arguments, in the order they are passed.
        /// </summary>
        public SpellInput(InputActionReference input, int keyNumber, int dir, bool hold)
        {
            inputAction = input;
            intKey = keyNumber;
            direction = dir;
            holding = hold;
        }
    }
    /// <summary>
    /// Neither list is created here, so both are null until assigned. Neither is serialized by
    /// Unity, since both are private and have no SerializeField attribute.
    /// </summary>
    List<SpellInput> spellInputs;
    List<SpellInput> portalSpell;
    private bool spellEnd;
    // SPELL2
    public static GameObject hitEffectForProjectiles;
    // WALL JUMP
    private float wallJumpCoyoteTime, wallJumpCoyoteTimeMax;
    private bool wallJumpToRight;
    // POWER STRIKE
    private float powerStrikeCharge, powerStrikeChargeChargeMax;
    private ParticleSystem.EmissionModule powerStrikeReadyEmmission;
    private bool powerStrikeReady;
    // CONVEYOR
    private int onConveyor;
    // ABILITY
    private bool airJumpReady;
    /// <summary>
    /// These three statics live on the type, so values written before a scene change are still
    /// there after the new scene's player object starts.
    /// </summary>
    public static AreaName areaLastBeen;
    public static Vector3 startPosition;
    public static bool movedArea;
    /// <summary>
    /// A SerializeField attribute on its own line applies to the whole declaration that follows, so
    /// all three intro objects become inspector fields.
    /// </summary>
    [SerializeField]
    private GameObject introGoblinKnocked, introGoblinAnother, introPillarBroken;
    [SerializeField]
    private CubismModel introAnimation;
    /// <summary>
    /// These mode flags default to false until code sets them.
    /// </summary>
    private bool inEnemyRoom;
    private bool healTutorialReady;
    private bool casualMode;
    private bool abilityUnlockedMode;
    private bool infiniteMagicMode;
    private bool startMaxMode;
    [SerializeField] private AudioClip introCrackSound, introCrackSound2;
}
