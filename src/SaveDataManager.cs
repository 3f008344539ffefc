using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Keeps one JSON file per save slot and one common file under Application.persistentDataPath,
/// written and read with JsonUtility. Array sizes follow the enums that index them (largest value
/// plus one), so a save written before an enum grew is filled up by Sanitize.
/// </summary>
public static class SaveDataManager
{
    private static string GetSlotPath(int slot)
    {
        return Path.Combine(Application.persistentDataPath, "SaveData" + slot + ".json");
    }

    private static string GetCommonPath()
    {
        return Path.Combine(Application.persistentDataPath, "SaveDataCommon.json");
    }

    public static void Save(SaveData saveData, int slot)
    {
        File.WriteAllText(GetSlotPath(slot), JsonUtility.ToJson(saveData));
    }

    /// <summary>
    /// A missing slot gives the initialised save, since callers in a level index its arrays
    /// straight away.
    /// </summary>
    public static SaveData Load(int slot)
    {
        if (!CheckExist(slot))
        {
            return GetInitializedSaveData();
        }
        return JsonUtility.FromJson<SaveData>(File.ReadAllText(GetSlotPath(slot)));
    }

    public static bool CheckExist(int slot)
    {
        return File.Exists(GetSlotPath(slot));
    }

    public static void Delete(int slot)
    {
        File.Delete(GetSlotPath(slot));
    }

    public static SaveData GetInitializedSaveData()
    {
        SaveData saveData = new SaveData();
        saveData.areaName = AreaName.Forest;
        saveData.items = new List<ItemType>();
        return Sanitize(saveData);
    }

    /// <summary>
    /// Grows null or short arrays to their enum's size, keeping every stored value.
    /// </summary>
    public static SaveData Sanitize(SaveData saveData)
    {
        saveData.abilities = Grow(saveData.abilities, GetEnumSize<AbilityName>());
        saveData.enemyRooms = Grow(saveData.enemyRooms, GetEnumSize<EnemyRoomName>());
        saveData.events = Grow(saveData.events, GetEnumSize<EventName>());
        saveData.spells = Grow(saveData.spells, GetEnumSize<SpellName>());
        saveData.spellEvents = Grow(saveData.spellEvents, GetEnumSize<SpellEventName>());
        saveData.hiddenAreas = Grow(saveData.hiddenAreas, GetEnumSize<HiddenAreaName>());
        saveData.breakableObjects = Grow(saveData.breakableObjects, GetEnumSize<BreakableObjectName>());
        saveData.itemsObtained = Grow(saveData.itemsObtained, GetEnumSize<ItemName>());
        saveData.eventFlags = Grow(saveData.eventFlags, GetEnumSize<EventFlag>());
        saveData.areaVisited = Grow(saveData.areaVisited, GetEnumSize<AreaName>());
        if (saveData.items == null)
        {
            saveData.items = new List<ItemType>();
        }
        return saveData;
    }

    public static void SaveCommon(SaveDataCommon saveDataCommon)
    {
        File.WriteAllText(GetCommonPath(), JsonUtility.ToJson(saveDataCommon));
    }

    /// <summary>
    /// A missing or unreadable file gives data with hasSave false.
    /// </summary>
    public static SaveDataCommon LoadCommon()
    {
        SaveDataCommon saveDataCommon = null;
        if (File.Exists(GetCommonPath()))
        {
            try
            {
                saveDataCommon = JsonUtility.FromJson<SaveDataCommon>(File.ReadAllText(GetCommonPath()));
            }
            catch (Exception e)
            {
                Debug.Log("Common save data could not be read: " + e.Message);
            }
        }
        if (saveDataCommon == null)
        {
            saveDataCommon = new SaveDataCommon();
            saveDataCommon.hasSave = false;
        }
        return saveDataCommon;
    }

    public static SaveDataCommon GetInitializedSaveDataCommon()
    {
        SaveDataCommon saveDataCommon = new SaveDataCommon();
        saveDataCommon.hasSave = true;
        return Sanitize(saveDataCommon);
    }

    public static SaveDataCommon Sanitize(SaveDataCommon saveDataCommon)
    {
        saveDataCommon.eventScenesUnlocked = Grow(saveDataCommon.eventScenesUnlocked, GetEnumSize<EventAnimationName>());
        return saveDataCommon;
    }

    /// <summary>
    /// Opens the level of the saved area with the player at the saved position; the statics in
    /// PlayerMovement carry both into the new scene.
    /// </summary>
    public static void LoadScene(SaveData saveData)
    {
        PlayerMovement.areaLastBeen = saveData.areaName;
        PlayerMovement.startPosition = saveData.position;
        PlayerMovement.movedArea = true;
        SceneManager.LoadScene("Level" + saveData.areaName);
    }

    private static bool[] Grow(bool[] array, int size)
    {
        if (array == null)
        {
            return new bool[size];
        }
        if (array.Length < size)
        {
            bool[] grown = new bool[size];
            array.CopyTo(grown, 0);
            return grown;
        }
        return array;
    }

    private static int GetEnumSize<T>() where T : struct, Enum
    {
        int size = 0;
        foreach (T value in Enum.GetValues(typeof(T)))
        {
            size = Math.Max(size, Convert.ToInt32(value) + 1);
        }
        return size;
    }
}
