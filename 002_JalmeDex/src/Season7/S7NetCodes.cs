using DataNet;

namespace Season7
{
    /// <summary>
    /// Result codes of the gang calls, under the names the season uses; the values are the
    /// server's (DataNet.SystemCode).
    /// </summary>
    public enum DataRetCode
    {
        OK = SystemCode.SUCCESS,
        NETWORK_ERROR = SystemCode.FAILED,
        NOT_FIND_GANG = SystemCode.S7_GANG_NOT_EXIST,
        GANG_FIGHT_RECORD_NOT_FOUND = SystemCode.S7_GANGBATTLE_NOT_EXIST,
    }

    public enum GangErrorEnum
    {
        gangNotExists = SystemCode.S7_GANG_NOT_EXIST,
        gangMemberFull = SystemCode.S7_GANG_MAXLIMIT,
    }

    /// <summary>
    /// The gang's match state (matchInfo.status): 0 signing up, 1 matching, 2 in the gang war.
    /// </summary>
    public enum CompetitionStatus
    {
        COMPETITION_PREPARE = 0,
        COMPETITION_MATCHING = 1,
        COMPETITION_START = 2,
    }

    /// <summary>
    /// The gang war's day (battleInfo.battleStatus): 0 getting ready, 1 battle day, 2 over.
    /// </summary>
    public enum BattleStatus
    {
        BATTLE_PREPARE = 0,
        BATTLE_START = 1,
        BATTLE_END = 2,
    }
}
