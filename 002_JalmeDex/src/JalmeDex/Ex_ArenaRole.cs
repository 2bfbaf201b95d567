/*
 * Plain data holders for user, comment, save and arena-role records. Apart from the ItemComment
 * constructor they have no logic, only fields with a few initial values. ArenaRoleInfo_SubDataV2
 * extends the sub-data record with a SeasonInfoData block, and every sub-data record nests a
 * HistoricalSeasonInfo. SaveInfo and ArenaRoleInfo are marked [Serializable], so serializers that
 * honour that attribute include their public fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace JalmeDex
{
    public class UserInfo
    {
        public string _userName;
        public int _lv;
    }
    public class ItemComment
    {
        public int _id;
        public string _itemId;
        public string _userName;
        public string _msg;
        public int _thumbCount;
        public long _createTimeTicks;

        /// <summary>
        /// Copies each argument straight into its field in the order id, item id, user name,
        /// message, thumb count, creation ticks. Nothing is checked, so callers must keep that
        /// order, since the two strings after the id are easy to swap.
        /// </summary>
        public ItemComment(int id, string itemId,  string userName, string msg, int thunmCount, long creatTimeTicks)
        {
            _id = id;
            _itemId = itemId;
            _userName = userName;
            _msg = msg;
            _thumbCount = thunmCount;
            _createTimeTicks = creatTimeTicks;
        }
    }

    [Serializable]
    public class SaveInfo
    {
        public string _userName = "";
        public int _lv = 1;
        public float _vipLv = 0;
        public string _headid = "";//如果是自定义不用填
        public float _time;
        public int _createSeasonNum;
    }

    /// <summary>
    /// _exData and _historicalSeasonData are created with the object, so they start non-null; the
    /// arrays, _perks and the string fields start null until assigned.
    /// </summary>
    public class ArenaRoleInfo_SubData
    {
        public object[] _equips;
        public Hashtable _perks;
        public int _reachLv;
        public Hashtable _exData = new Hashtable();
        public string _dungeonProc;
        public int _exp;
        public int _s1AllRank;
        public int _s1SeasonRank;
        public object[] _skins;
        public Season2.S2EffectAddData _s2Value;
        public SeasonProperty.ArenaSPSaveData _spSaveData;
        public string _headid;
        public HistoricalSeasonInfo _historicalSeasonData = new HistoricalSeasonInfo();
    }
    
    public class ArenaRoleInfo_SubDataV2 :ArenaRoleInfo_SubData{
        public SeasonInfoData _seasonData = new SeasonInfoData();
    }
    
    public class SeasonInfoData
    {
        public int _sId;
        public int _sScore;
        public string[] _sCups;
    }
    public class HistoricalSeasonInfo
    {
        public int _newcomerRank;
        public string _allRankStr = string.Empty;
        public string _seasonRankStr = string.Empty;
        public List<string> _scompetCups = new List<string>(); //晋级赛奖杯信息
    }

    [Serializable]
    public class  ArenaRoleInfo
    {
        /// <summary>
        /// Both ids start at -1 rather than 0, so a fresh record can be told apart from one that
        /// holds id 0.
        /// </summary>
        public int _id = -1;
        public int _userId = -1;
        public string _roleName;
        public int _arenaLv;
        public int _arenaScore;
        public string _arenaTag;
        public int _roleLv;
        public string _roleData;
        public bool _isSelf;
        public string _serverName;
    }


}
