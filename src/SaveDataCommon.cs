using System;
using UnityEngine;

/// <summary>
/// Save data shared by every slot. hasSave stays false in data made for a missing or unreadable
/// file, so callers write a fresh one; eventScenesUnlocked is indexed by (int)EventAnimationName.
/// </summary>
[Serializable]
public class SaveDataCommon
{
    public bool hasSave;
    public bool[] eventScenesUnlocked;
}
