/// <summary>
/// Declares the named integer constants that the rest of the program uses for events, items,
/// abilities, areas, rooms and flags. Enums without explicit values number their members from 0 in
/// declaration order. EventName, ItemName, BreakableObjectName and EnemyRoomName instead give each
/// member a number by hand, out of order. In each of those four, the numbers form an unbroken run
/// from 0 with no repeats.
/// </summary>
public enum SpellEventName
{
    HollowPortal1,
    HollowPortal2,
    /// <summary>
    /// PortalSpawn and PortalSpawn2 are aliases for the values 0 and 1 of the two members above, so
    /// comparisons treat each pair as equal, and which of the two names Enum.ToString returns for
    /// such a value is not specified.
    /// </summary>
    PortalSpawn = HollowPortal1,
    PortalSpawn2 = HollowPortal2
}

public enum EventAnimationName
{
    /// <summary>
    /// These names do not line up by value with AreaName: DeepForest is 1 here but 2 there, so
    /// casting one enum to the other gives a different name.
    /// </summary>
    Forest,
    DeepForest,
    Hollow,
    Structure,
    Mine,
    Pit,
    Depth,
    Above,
    HoodedGoblin,
    AnimatedArmor,
    BloomfolkMother,
    NoctideElite,
    Illuvians,
    Golems,
    Batholith,
    Merchant
}

public enum EventName
{
    Intro = 0,
    HealTutorial = 1,
    Shop = 2,
    Pillar = 4,
    DelugeFight = 8,
    HoodedGoblin = 3,
    AnimatedArmorWin = 5,
    BloomfolkMotherWin = 6,
    NoctideEliteWin = 7,
    Ending = 9
}

public enum State
{
    Idle,
    Fighting,
    Watching,
    Inactive
}

public enum ItemType
{
    HealthShard,
    EnergyCellShard,
    MagicConcentrator,
    TheNails,
    FragmentOfTheNail,
    HoodedGoblinKnife
}

/// <summary>
/// Values are set by hand. A new member without a number takes the previous member's value plus
/// one, so one appended after HoodedGoblinHealthShard would get 17, ForestHealthShard2's value.
/// </summary>
public enum ItemName
{
    ForestHealthShard1 = 1,
    ForestHealthShard2 = 17,
    DeepForestHealthShard1 = 14,
    /// <summary>
    /// As the member with value 0, PitHealthShard1 is what an unset ItemName field holds by
    /// default.
    /// </summary>
    PitHealthShard1 = 0,
    ShopHealthShard1 = 8,
    ShopHealthShard2 = 9,
    ShopEnergyCell1 = 10,
    ShopEnergyCell2 = 11,
    ShopConcentrator1 = 12,
    ShopConcentrator2 = 13,
    BloomfolkMotherNail = 2,
    NoctideEliteNail = 3,
    GolemAdminNail = 4,
    BatholithNail = 5,
    KnightNail = 6,
    FinalNail = 7,
    HoodedGoblinKnife = 15,
    HoodedGoblinHealthShard = 16
}

public enum ShopItemName
{
    HealthShard1,
    HealthShard2,
    EnergyCellFragment1,
    EnergyCellFragment2,
    MagicConcentrator1,
    MagicConcentrator2
}

public enum AbilityName
{
    KineticBlast,
    BoltDescent,
    SoulSurge,
    WallJump,
    AirJump,
    PhaseDash,
    PowerStrike
}

public enum PlayerAttackType
{
    NormalAttack,
    KineticBlast,
    PowerStrike,
    SoulSurge
}

public enum AreaName
{
    Forest,
    Cave,
    DeepForest,
    Hollow,
    Structure,
    Mine,
    Pit,
    Depth,
    Above,
    Start
}

public enum BreakableObjectName
{
    ForestBreakableWall1 = 0,
    ForestKineticBlastWall1 = 7,
    DeepForestBreakableWall1 = 8,
    DeepForestBloomfolk1 = 1,
    DeepForestBloomfolk2 = 2,
    DeepForestBloomfolk3 = 4,
    DeepForestBloomfolk4 = 5,
    DeepForestKineticBlastWall1 = 3,
    DeepForestKineticBlastWall2 = 6,
    HollowBreakableWall1 = 9,
    HollowBreakableWall2 = 10,
    HollowBreakableWall3 = 11,
    StructureBreakableWall1 = 12,
    MineBreakableWall1 = 15,
    MinePowerStrikeWall1 = 13,
    MinePowerStrikeWall2 = 14,
    PitBreakableWall1 = 16
}

public enum HiddenAreaName
{
    Forest1,
    DeepForest1
}

public enum EnemyRoomName
{
    /// <summary>
    /// Intro is listed first but holds 11; the value 0, and so the default, belongs to Forest1.
    /// </summary>
    Intro = 11,
    Forest1 = 0,
    DeepForest1 = 3,
    AnimatedArmor = 1,
    AlrauneQueen = 2,
    Hollow1 = 4,
    Hollow2 = 5,
    NoctideElite = 6,
    Structure1 = 8,
    GolemAdmin = 7,
    Mine1 = 9,
    RockPiercer = 10,
    Pit1 = 12,
    Batholith = 13,
    Deluge = 16,
    BloomfolkStalker = 14,
    Bandersnatch = 15,
}
public enum EventFlag
{
    HoodedGoblinFirst,
    HoodedGoblinFinished
}

public enum SpellName
{
    Portal
}
