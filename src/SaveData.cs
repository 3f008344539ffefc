/*
 * Serializable snapshot of player progress: area and position, counters for shards, fragments,
 * upgrades, nails and money, boolean flag arrays for unlocks and world state, the collected item
 * list, and a casual-mode switch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SaveData
{
    public AreaName areaName;
    public Vector2 position;
    public int healthShardCount;
    public int cellFragmentCount;
    public int attackUpgrade;
    public int nailCount;
    public int money;
    public bool[] abilities;
    public bool[] enemyRooms;
    public bool[] events;
    public bool[] spells;
    public bool[] spellEvents;
    public bool[] hiddenAreas;
    public bool[] breakableObjects;
    public List<ItemType> items;

    public bool[] itemsObtained;
    public bool[] eventFlags;
    public bool[] areaVisited; 
    public bool casualMode;
}
