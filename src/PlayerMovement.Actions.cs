using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The second part of PlayerMovement: the members that enemies, bosses and level objects call, and
/// the start, health, boss bar, camera and save bookkeeping they rest on. The player's own controls
/// are not here.
/// </summary>
public partial class PlayerMovement
{
    // Set by TakeOverCamera: true holds only the camera's x on the point and lets y follow the player.
    private bool cameraTakenOverOnlyX;
    // Where the player was at the end of the previous frame, for GetVelocity.
    private Vector3 positionPrevFrame;

    private void Awake()
    {
        // Loaded here rather than in Start, so objects asking about the save in their own Start
        // (breakable walls, spell events, enemy rooms) already get answers.
        // A missing slot loads as the initialised save.
        saveData = SaveDataManager.Sanitize(SaveDataManager.Load(saveSlot));
        casualMode = saveData.casualMode;

        // A scene change puts the player where ChangeScene (or the loaded save) said, only once.
        if (movedArea)
        {
            transform.position = startPosition;
            movedArea = false;
        }
        respawnPosition = transform.position;
        positionPrevFrame = transform.position;
    }

    private void Start()
    {
        // SCENE OBJECTS LOOKED UP BY NAME (the level scene builder must make them):
        // - a child of the player with a Canvas component (any name, e.g. "Canvas");
        // - under that canvas:
        //   "HealthFill"      Image  the health bar; its rectTransform.localScale.x is the fill (0 to 1)
        //   "BossHealthFrame" Image  the boss bar's frame, enabled while the boss bar shows
        //   "BossHealthFill"  Image  the boss bar's fill; its rectTransform.localScale.x is the fill
        //   "BossName"        Text   the boss's name
        // - the main camera (Camera.main), which follows the player.
        canvas = GetComponentInChildren<Canvas>();
        healthFill = FindUI<Image>("HealthFill");
        bossHealthFrame = FindUI<Image>("BossHealthFrame");
        bossHealthFill = FindUI<Image>("BossHealthFill");
        bossName = FindUI<Text>("BossName");

        healthMax = 100 + saveData.healthShardCount * 10;
        health = healthMax;
        healthFillValue = 1f;
        healthFill.rectTransform.localScale = new Vector3(healthFillValue, 1f, 1f);

        HideBossHealth();

        cameraDistanceDefault = 8f;
        cameraDistanceTarget = cameraDistanceDefault;
        cameraDistance = cameraDistanceDefault;
        cameraPos = transform.position;
    }

    private T FindUI<T>(string uiName) where T : Component
    {
        foreach (T ui in canvas.GetComponentsInChildren<T>())
        {
            if (ui.name == uiName) return ui;
        }
        return null;
    }

    private void Update()
    {
        if (knocked)
        {
            knockedValue -= Time.deltaTime;
            if (knockedValue <= 0f) knocked = false;
        }
        if (invincibleFrame > 0f) invincibleFrame -= Time.deltaTime;

        healthFillValue = Mathf.SmoothDamp(healthFillValue, (float)health / healthMax, ref healthFillVelocity, 0.1f);
        healthFill.rectTransform.localScale = new Vector3(healthFillValue, 1f, 1f);

        if (bossHealthMax > 0)
        {
            bossHealthFillValue = Mathf.SmoothDamp(bossHealthFillValue, Mathf.Max(0f, (float)bossHealth / bossHealthMax), ref bossHealthFillVelocity, 0.1f);
            bossHealthFill.rectTransform.localScale = new Vector3(bossHealthFillValue, 1f, 1f);
        }
    }

    private void LateUpdate()
    {
        positionPrevFrame = transform.position;

        // The camera looks at the player, or at the taken-over point (only its x when asked so).
        Vector2 target = transform.position;
        if (cameraTakenOver)
        {
            target.x = cameraTakenOverPosition.x;
            if (!cameraTakenOverOnlyX) target.y = cameraTakenOverPosition.y;
        }
        cameraPos.x = Mathf.SmoothDamp(cameraPos.x, target.x, ref cameraVelocity.x, 0.2f);
        cameraPos.y = Mathf.SmoothDamp(cameraPos.y, target.y, ref cameraVelocity.y, 0.2f);
        cameraDistance = Mathf.SmoothDamp(cameraDistance, cameraDistanceTarget, ref cameraDistanceVelocity, 0.5f);

        // The camera looks along +z, so its distance from the play plane is minus its z.
        Camera.main.transform.position = new Vector3(cameraPos.x, cameraPos.y, -cameraDistance);
    }

    /// <summary>
    /// Returns true only when the hit was parried. The parry is part of the player's controls, which
    /// this file does not hold, so every hit lands. A knockdown hit (noFlinch, as EnemyMovementBase
    /// passes its knockdown flag) knocks the player for a while; nothing hurts while knocked or
    /// just after a hit.
    /// </summary>
    public bool GetHit(int damage, bool noFlinch, Vector2 direction, EnemyMovementBase attacker = null, bool parriable = true)
    {
        if (gameover || knocked || invincibleFrame > 0f) return false;

        health -= damage;
        invincibleFrame = 1f;

        if (noFlinch)
        {
            knocked = true;
            knockedValue = 1f;
        }

        if (health <= 0)
        {
            health = 0;
            GameOver();
        }

        return false;
    }

    private void GameOver()
    {
        gameover = true;
        // The save always holds the area of the current level, set by ChangeScene or the title screen.
        areaLastBeen = saveData.areaName;
        LoseAnimationScreen.lost = true;
        SceneManager.LoadScene("LoseAnimation");
    }

    public bool IsKnocked()
    {
        return knocked;
    }

    public Vector2 GetVelocity()
    {
        return (transform.position - positionPrevFrame) / Time.deltaTime;
    }

    public void SetBossName(string name)
    {
        bossName.text = name;
        bossName.enabled = true;
    }

    public void SetBossHealth(int health, int healthMax)
    {
        bossHealth = health;
        bossHealthMax = healthMax;
        bossHealthFrame.enabled = true;
        bossHealthFill.enabled = true;
    }

    public void HideBossHealth()
    {
        bossName.enabled = false;
        bossHealthFrame.enabled = false;
        bossHealthFill.enabled = false;
    }

    public void SetFixedCameraDistance(float distance)
    {
        cameraDistanceFixed = distance;
        cameraDistanceTarget = cameraDistanceFixed;
    }

    public void UnsetFixedCameraDistance()
    {
        cameraDistanceFixed = 0f;
        cameraDistanceTarget = cameraDistanceDefault;
    }

    /// <summary>
    /// Holds the camera on the point until ReleaseCamera. With x true only the camera's x is held and
    /// it keeps following the player up and down (the scrolling and arena boss fights).
    /// </summary>
    public void TakeOverCamera(Vector3 position, bool x = false)
    {
        cameraTakenOver = true;
        cameraTakenOverPosition = position;
        cameraTakenOverOnlyX = x;
    }

    public void ReleaseCamera()
    {
        cameraTakenOver = false;
    }

    /// <summary>
    /// Saves the destination's area (from the scene name, "Level" + AreaName; "LevelMineBoss" counts
    /// as Mine) and the position, then loads the scene, where Awake places the player there.
    /// </summary>
    public void ChangeScene(string scene, Vector2 position)
    {
        foreach (AreaName area in Enum.GetValues(typeof(AreaName)))
        {
            if (scene.StartsWith("Level" + area)) saveData.areaName = area;
        }
        saveData.position = position;
        SaveDataManager.Save(saveData, saveSlot);

        areaLastBeen = saveData.areaName;
        startPosition = position;
        movedArea = true;
        SceneManager.LoadScene(scene);
    }

    public void StartEvent(EventName eventName)
    {
        saveData.events[(int)eventName] = true;
        SaveDataManager.Save(saveData, saveSlot);
    }

    public void SetRespawnPosition(Vector3 position)
    {
        respawnPosition = position;
    }

    public bool IsBreakableObjectBroken(BreakableObjectName name)
    {
        return saveData.breakableObjects[(int)name];
    }

    public void RegisterBreakableObject(BreakableObjectName name)
    {
        saveData.breakableObjects[(int)name] = true;
        SaveDataManager.Save(saveData, saveSlot);
    }

    public bool IsSpellEventFinished(SpellEventName name)
    {
        return saveData.spellEvents[(int)name];
    }

    public void FinishSpellEvent(SpellEventName name)
    {
        saveData.spellEvents[(int)name] = true;
        SaveDataManager.Save(saveData, saveSlot);
    }

    /// <summary>
    /// Enemy rooms are kept in this player's save data, not written to the slot on their own, so a
    /// later save from here (ChangeScene, events) does not undo a cleared room.
    /// </summary>
    public bool IsEnemyRoomCleared(EnemyRoomName name)
    {
        return saveData.enemyRooms[(int)name];
    }

    public void ClearEnemyRoom(EnemyRoomName name)
    {
        saveData.enemyRooms[(int)name] = true;
        SaveDataManager.Save(saveData, saveSlot);
    }
}
