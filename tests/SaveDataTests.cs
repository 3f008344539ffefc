/*
 * Exercises SaveDataManager against an empty save folder. A numbered slot is written, found, read
 * back field by field and deleted, and the common save goes from absent to written. Sanitize is
 * then expected to pad null or short arrays to their full lengths while keeping every stored
 * value. LoadCommon is expected to answer an unparsable file with hasSave false rather than
 * throwing.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Slots and the common save saved, loaded, checked and deleted, and the save rules they rest on, through SaveDataManager.</summary>
public class SaveDataTests
{
    [Fact]
    public void SlotsAndCommonSave_SavedLoadedCheckedDeleted()
    {
        // The CheckExist and LoadCommon asserts below that expect nothing saved rely on this fresh
        // start.
        TestGame.Fresh();
        SaveData saveData = SaveDataManager.GetInitializedSaveData();
        Assert.Equal(AreaName.Forest, saveData.areaName);
        Assert.Empty(saveData.items);
        Assert.Equal(17, saveData.enemyRooms.Length);
        Assert.Equal(10, saveData.areaVisited.Length);

        saveData.areaName = AreaName.Pit;
        saveData.position = new Vector2(0f, 30.78f);
        saveData.abilities[0] = true;
        saveData.items.Add(ItemType.TheNails);
        saveData.itemsObtained[(int)ItemName.ForestHealthShard2] = true;
        // The second argument is the slot index; CheckExist(1) staying false shows that a save
        // reaches only the slot it names.
        SaveDataManager.Save(saveData, 2);

        Assert.True(SaveDataManager.CheckExist(2));
        Assert.False(SaveDataManager.CheckExist(1));
        SaveData loaded = SaveDataManager.Load(2);
        Assert.Equal(AreaName.Pit, loaded.areaName);
        // Exact float equality shows that 30.78 comes back without any rounding.
        Assert.Equal(30.78f, loaded.position.y);
        Assert.True(loaded.abilities[0]);
        Assert.Equal(new List<ItemType> { ItemType.TheNails }, loaded.items);
        // Each item has its own place: the second forest shard is not the goblin's.
        Assert.True(loaded.itemsObtained[(int)ItemName.ForestHealthShard2]);
        Assert.False(loaded.itemsObtained[(int)ItemName.HoodedGoblinHealthShard]);

        SaveDataManager.Delete(2);
        Assert.False(SaveDataManager.CheckExist(2));

        // No common save exists yet, so LoadCommon must return an object reporting no save rather
        // than fail.
        Assert.False(SaveDataManager.LoadCommon().hasSave);
        SaveDataCommon common = SaveDataManager.GetInitializedSaveDataCommon();
        Assert.Equal(16, common.eventScenesUnlocked.Length);
        common.eventScenesUnlocked[(int)EventAnimationName.Merchant] = true;
        SaveDataManager.SaveCommon(common);
        SaveDataCommon loadedCommon = SaveDataManager.LoadCommon();
        // hasSave is never set in this test, yet it reads true once SaveCommon has run.
        Assert.True(loadedCommon.hasSave);
        Assert.True(loadedCommon.eventScenesUnlocked[(int)EventAnimationName.Merchant]);
    }

    [Fact]
    public void Sanitize_GrowsNullAndShortArraysAndKeepsStoredValues()
    {
        TestGame.Fresh();
        SaveData saveData = new SaveData();
        // An eleven-entry array is shorter than the expected 17, with its last entry (index 10)
        // set, so growing it must keep that value.
        saveData.enemyRooms = new bool[] { false, false, false, false, false, false, false, false, false, false, true };
        saveData.abilities = new bool[] { true };

        // Sanitize returns the repaired object, so the result is reassigned. Fields left unset
        // here must come back filled: 10 events, 18 itemsObtained and a non-null items list.
        saveData = SaveDataManager.Sanitize(saveData);

        Assert.Equal(17, saveData.enemyRooms.Length);
        Assert.True(saveData.enemyRooms[10]);
        Assert.Equal(7, saveData.abilities.Length);
        Assert.True(saveData.abilities[0]);
        Assert.Equal(10, saveData.events.Length);
        Assert.Equal(18, saveData.itemsObtained.Length);
        Assert.NotNull(saveData.items);

        // The common save follows the same rule: a one-entry eventScenesUnlocked grows to 16 with
        // entry 0 kept, and hasSave is left as given.
        SaveDataCommon common = SaveDataManager.Sanitize(new SaveDataCommon { hasSave = true, eventScenesUnlocked = new bool[] { true } });
        Assert.Equal(16, common.eventScenesUnlocked.Length);
        Assert.True(common.eventScenesUnlocked[0]);
        Assert.True(common.hasSave);
    }

    [Fact]
    public void LoadCommon_ACorruptFileAnswersHasSaveFalse()
    {
        string dir = TestGame.Fresh();
        SaveDataManager.SaveCommon(SaveDataManager.GetInitializedSaveDataCommon());
        // A valid common save is written first so the folder holds a file, then every file is cut
        // off mid-JSON, so the load must hit a parse failure.
        foreach (string file in Directory.GetFiles(dir))
        {
            File.WriteAllText(file, "{\"hasSave\":tr");
        }

        Assert.False(SaveDataManager.LoadCommon().hasSave);
    }
}
