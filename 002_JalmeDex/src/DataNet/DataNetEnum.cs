/*
 * Enums for the data and network layer: account and channel kinds, gate result codes, club proxy
 * replies, gang rules and fight settings, log categories and stronghold sides. Most members use
 * default numbering from 0, so their declaration order is their value. ChannelTag,
 * EnterGangCondtion, GangFightDefensePos and LogScene fix their values explicitly.
 */
namespace DataNet
{
    public enum AccountType
    {
        Local,
        System,
        Third,
    }

    public enum ChannelTag
    {
        LOCAL = 1,
        LORROFEN = 2,
        HAIWAI = 3,
    }

    /// <summary>
    /// Result codes of the net gate as the game checks them; the values are the server's SystemCode,
    /// NoNet is only reported locally.
    /// </summary>
    public enum NetGateErrorCode
    {
        NoNet = -1,
        /// <summary>
        /// Each remaining member takes its value from SystemCode, so a server result number can be
        /// cast straight to this enum and compared.
        /// </summary>
        Success = SystemCode.SUCCESS,
        TimeOut = SystemCode.TIME_OUT,
        PermissSessionFail = SystemCode.NO_LOGIN,
        ArchiveUserIdError = SystemCode.ROLEID_NOT_MATCH,
    }

    public enum ClubProxyStatus
    {
        None,
        Agree,
        Refuse,
    }

    public enum EnterGangCondtion
    {
        PLAYENTER = 1,
        FREEENTER = 2,
        NOTENTER = 3,
    }

    public enum GangFightDBType
    {
        NONE,
        CONSERVATIVE,
        AGILE,
        TIMID,
        STANCE,
        TREAT,
    }

    public enum GangFightDefensePos
    {
        VANGUARD = 1,
        SECONDVANGUARD = 2,
        MAINSTAY = 3,
    }

    public enum GangIdentity
    {
        MASTER,
        ASSISTANTMASTER,
        MEMBER,
    }

    public enum GangUpLogType
    {
        CREATE,
        ENTERGANG,
        EXITGANG,
        REFUSEGANGAPPLAY,
        KICKOUT,
        BANMEMBER,
    }

    public enum LogScene
    {
        None = 0,
        Loading = 1,
        Battle = 2,
        Skill = 3,
        Shop = 4,
        Pack = 5,
        IAP = 6,
        S1 = 7,
        S2 = 8,
        S3 = 9,
        S4 = 10,
        S6 = 11,
        cheatCheck = 12,
        testMod = 13,
        /// <summary>
        /// The values jump from 13 to 17 here, so LogScene values cannot be used as a dense index
        /// from 0.
        /// </summary>
        SeasonWildpark = 17,
        WheelDiscContest = 18,
    }

    public enum LogSourceType
    {
        None,
        Gems,
        Golds,
        Coins,
        Keys,
        Shards,
        RebelGift,
        Ore,
        Hoe,
        Smelt,
    }

    public enum LogTag
    {
        Info,
        Resource,
        Error,
        Action,
        Process,
        Data,
    }

    public enum StrongholdType
    {
        MYSTRONGHOLD,
        ENEMYSTRONGHOLD,
    }
}
