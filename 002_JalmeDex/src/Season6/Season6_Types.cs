/*
 * Declares the sixth season's enums for affix buffs, craft costs, dig and fly directions, ore and
 * room kinds, and mining tools.
 */
using System;

namespace Season6
{
    /// <summary>
    /// Each member is a distinct power of two, so affixes combine with bitwise OR. For example, Mon
    /// | Ore is 1 + 8 = 9, and None (0) means no affix.
    /// </summary>
    [Flags]
    public enum S6AffixBuffType
    {
        None = 0,
        Mon = 1,
        Player = 2,
        Friend = 4,
        Ore = 8,
        Tower = 16,
        Goblin = 32,
    }

    public enum S6CraftNeedType
    {
        Item,
        Ore1,
        Ore2,
        Ore3,
        Ore4,
        Gold,
    }

    public enum S6DigRoleDirection
    {
        Top,
        Bottom,
        Left,
        Right,
    }

    public enum S6FlyObjDirection
    {
        Both,
        Left,
        Right,
        // Either side at random, the name the fly effect uses for Both.
        Accident = Both,
    }

    public enum S6OreType
    {
        Ore1,
        Ore2,
        Ore3,
        Ore4,
    }

    public enum S6RoomType
    {
        None,
        Mon,
        Ore,
        Tower,
    }

    public enum eS6MiningToolsType
    {
        hole,
        drillBit,
        bomb,
    }
}
