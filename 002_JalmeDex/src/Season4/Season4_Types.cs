using System;

namespace Season4
{
    public enum AffixBuffType
    {
        Mon,
        Ghost,
        Player,
        Friend,
    }

    /// <summary>
    /// None is 0, so a default-initialized field reads as None.
    /// </summary>
    public enum BattleState
    {
        None,
        Battle,
        Finished,
        Fail,
    }

    /// <summary>
    /// One edge joining two points, each stored as an int.
    /// </summary>
    [Serializable]
    public struct MapEdgeData
    {
        public int point1;
        public int point2;
    }

    /// <summary>
    /// Unnumbered members take values from 0 in order; reordering them changes any saved integer.
    /// </summary>
    public enum MapPointStatus
    {
        NotFound,
        Found,
        Occupied,
        // Other names the code uses for a point not found yet.
        Unknow = NotFound,
        None = NotFound,
        Missing = NotFound,
        Free = NotFound,
        NotExist = NotFound,
        Closed = NotFound,
    }

    public enum MapPointType
    {
        Start,
        Village,
        Tower,
        Fort,
        Castle,
        // Other names the code uses for a low point, which it pairs with Village like Start.
        Normal = Start,
        None = Start,
        Empty = Start,
        HomeTown = Start,
    }

    /// <summary>
    /// Members take values from 0 in declaration order.
    /// </summary>
    public enum S4EventRewardType
    {
        Gold,
        Phy,
        Postion,
        Item,
        // The season money that an event pays, under the name the reward code uses.
        Point = Gold,
    }

    /// <summary>
    /// Order fixes each member's integer value, so new log kinds belong at the end.
    /// </summary>
    public enum S4LogType
    {
        CreateClub,
        BeginMap,
        FinishArea0,
        FinishArea1,
        FinishArea2,
        FindCastle,
        TimeNotEnough,
        ShopNew,
        Battle,
        Ocp,
        FindDeTower,
        BuffAttackable,
        FortAttackable,
        Progress70,
        GetTowerBuff,
        ReceiveProxy,
        FinishProxy,
        LookPoint,
        Mark,
        LeaveClub,
        JoinClub,
    }

    public enum S4ShopItemType
    {
        Gold,
        Gem,
        Item,
        DungeonShard,
        S3Boss,
    }

    public enum S4TaskRewardType
    {
        Gold,
        Item,
    }

    /// <summary>
    /// Task kinds mix area tiers A0, A1 and A2 in one list; declaration order fixes each integer.
    /// </summary>
    public enum S4TaskType
    {
        A0Battle,
        A0Help,
        A0Proxy,
        EventPoint,
        ShopBuffActive,
        SpendInShop,
        A1Battle,
        A1Help,
        A1Proxy,
        A1BattleInDT,
        TotalMoney,
        A2Battle,
        A2Help,
        A2Proxy,
        A2BattleInDifDT,
    }

    public enum TowerType
    {
        Common,
        Buff,
        Debuff,
        // Other names the code uses for a point without a buff or debuff tower.
        None = Common,
        Com = Common,
    }
}
