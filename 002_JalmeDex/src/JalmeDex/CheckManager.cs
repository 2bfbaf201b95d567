/*
 * Watches currencies, levels, season 6 resources and configured items for rises that did not come
 * through AddCount. Init stores a snapshot of each value. Legitimate gains reported through
 * AddCount raise that snapshot. Update calls Check once the earliest due time has passed, and
 * Check compares live values with the snapshots. A rise of at least banCount bans at once. A rise
 * of at least warningCount logs a warning and takes the new value as the snapshot, and enough
 * warnings ban. While a ban request is open, _isBan stops all checks until its callback clears the
 * flag.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using Season6;
using UnityEngine;

namespace JalmeDex
{
    public class CheckManager : MonoBehaviour
    {
        public enum eCheckType
        {
            item,
            gold,
            gem,
            coin,
            roleLv,
            level,
            ore,
            hole,
            drillBit,
            bomb,
            s6SweepCount,
        }

        /// <summary>
        /// One snapshot per watched value: the id (items only), the expected count, when it was
        /// last checked, and how many warnings it has raised.
        /// </summary>
        class CheckDataCache
        {
            public string id;
            public DInt curNum;
            public float lastTime;
            public DInt warningCount = 0;
        }

        static CheckManager _instance;
        /// <summary>
        /// On first access this creates a GameObject carrying the component, so Update runs without
        /// any scene setup.
        /// </summary>
        public static CheckManager instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject obj = new GameObject("CheckManager");
                    _instance = obj.AddComponent<CheckManager>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// This holds snapshots for every non-item type. Items go in _itemCache instead, with one
        /// entry per configured item id.
        /// </summary>
        private Dictionary<eCheckType, CheckDataCache> _cache = new Dictionary<eCheckType, CheckDataCache>();
        /// <summary>
        /// 因为ET的类型的id是动态，没有办法特化单路初始化
        /// </summary>
        private List<CheckDataCache> _itemCache = new List<CheckDataCache>();
        private bool _init = false;
        /// <summary>
        /// This is a realtimeSinceStartup value. Update skips Check until the clock reaches it.
        /// Starting at 0 means the first Update after Init runs Check.
        /// </summary>
        private float _lastCheck = 0;

        /// <summary>
        /// This is set when a ban request is sent and cleared by its callback. Update does nothing
        /// while it is true.
        /// </summary>
        private bool _isBan = false;
        public void Init()
        {
            // When checking is disabled in the config, _init stays false. Every later AddCount
            // then calls Init again and returns here.
            if (_init || !SingletonConfig<CheckCheatData>.instance._check)
            {
                return;
            }

            // This keeps the snapshots alive across scene loads.
            DontDestroyOnLoad(gameObject);
            _cache.Clear();
            _isBan = false;

            try
            {
                // 根据枚举，轮回初始化
                var eCheckTypeArray = Enum.GetValues(typeof(eCheckType));
                // Every enum member must be handled in InitType, or Check will throw
                // KeyNotFoundException for that type and AddCount will not track it.
                foreach (var type in eCheckTypeArray)
                {
                    InitType((eCheckType)type);
                }
                // This is reached only if every type was set up without throwing. An exception
                // leaves _init false, so the next AddCount retries the whole setup.
                _init = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each new snapshot starts with lastTime 0 and warningCount 0, so its first check runs as
        /// soon as the clock passes its invTime.
        /// </summary>
        private void InitType(eCheckType key)
        {
            switch (key)
            {
                case eCheckType.gem:
                    _cache[key] = new CheckDataCache() { curNum = (DInt)Game_SaveLoad.rwGem };
                    break;
                case eCheckType.gold:
                    _cache[key] = new CheckDataCache() { curNum = (DInt)Game_SaveLoad.rwGold };
                    break;
                case eCheckType.coin:
                    _cache[key] = new CheckDataCache() { curNum = (DInt)Game_SaveLoad.rwCoin };
                    break;
                case eCheckType.roleLv:
                    _cache[key] = new CheckDataCache() { curNum = (DInt)Game_SaveLoad.rwRoleLv };
                    break;
                case eCheckType.level:
                    _cache[key] = new CheckDataCache() { curNum = (DInt)Game_SaveLoad.rwReachLevel };
                    break;
                case eCheckType.ore:
                    // The ore snapshot is the sum over rock ids 0 to 3. Check recomputes the same
                    // sum, so the two figures stay comparable.
                    DInt num = 0;
                    for (int rockID = 0; rockID < 4; rockID++)
                    {
                        num += S6Data.Data.GetOreCount(rockID);
                    }
                    _cache[key] = new CheckDataCache() { curNum = num };
                    break;
                case eCheckType.hole:
                    _cache[key] = new CheckDataCache() { curNum = S6Data.Data.rwHole };
                    break;
                case eCheckType.drillBit:
                    _cache[key] = new CheckDataCache() { curNum = S6Data.Data.rwDrillBit };
                    break;
                case eCheckType.bomb:
                    _cache[key] = new CheckDataCache() { curNum = S6Data.Data.rwBomb };
                    break;
                case eCheckType.s6SweepCount:
                    _cache[key] = new CheckDataCache() { curNum = S6Data.Data.rwSweepCount };
                    break;
                case eCheckType.item:
                    InitItem();
                    break;
            }
        }

        /// <summary>
        /// One snapshot is built for each item entry in the config. The count is looked up by id.
        /// For "bosscard_12", the prefix is stripped and the 12 is parsed as the boss id; if
        /// parsing fails, the id becomes 0. Duplicate ids add duplicate entries, but Find always
        /// returns the first one.
        /// </summary>
        private void InitItem()
        {
            _itemCache.Clear();
            var array = SingletonConfig<CheckCheatData>.instance._info;
            foreach (var info in array)
            {
                if (info.type == eCheckType.item)
                {
                    int countValue = 0;
                    if (string.Equals(info.id, "voucher_skin_normal"))
                    {
                        countValue = Game_SaveLoad.GetSkinRewardKeys();
                    }
                    else if (info.id.StartsWith("bosscard_"))
                    {
                        int bossId = 0;
                        int.TryParse(info.id.Replace("bosscard_", ""), out bossId);
                        countValue = Game_SaveLoad.getEndlessBossCardNum(bossId);
                    }
                    else
                    {
                        countValue = Game_SaveLoad.getItemNumInAnyGroup(info.id);
                    }
                    _itemCache.Add(new CheckDataCache() { id = info.id, curNum = (DInt)countValue });
                }
            }
        }

        /// <summary>
        /// Legitimate gains are recorded here so Check does not flag them. For example, if the gold
        /// snapshot is 100 and AddCount(gold, 50) is called, it becomes 150, and a live value of
        /// 150 later gives an increase of 0. Unknown types and unknown item ids are ignored.
        /// </summary>
        public void AddCount(eCheckType type, int addValue, string id = "")
        {
            // While this save flag is set, no gains are recorded and Init is not triggered.
            if (Game_SaveLoad._rtIsFirstPopWindows) {
                return ;
            }
            if (!_init)
            {
                Init();
            }
            CheckDataCache cache = null;
            if (type == eCheckType.item)
            {
                cache = _itemCache.Find(val => val.id == id);
            }
            else
            {
                // Leaves cache null for a type that was never cached.
                _cache.TryGetValue(type, out cache);
            }

            if (cache == null)
            {
                return;
            }
            // A negative addValue lowers the snapshot, which records a legitimate loss.
            cache.curNum += addValue;
            Ex.log($"内存作弊检测数据变化-{type.ToString()}[id:{id}]:新增数量[{addValue}]，当前数量[{cache.curNum}]");
        }

        private void Update()
        {
            try
            {
                // Exceptions thrown by Check are swallowed here. A pass that throws therefore
                // leaves _lastCheck unchanged and is retried on the next frame.
                if (!_init || !SingletonConfig<CheckCheatData>.instance._check || _isBan)
                {
                    return;
                }
                if (_lastCheck > Time.realtimeSinceStartup)
                {
                    return;
                }
                Check();
            }
            catch
            {
            }
        }

        /// <summary>
        /// For each config entry that is due, this compares the live value with its snapshot and
        /// logs, warns or bans. Along the way it finds the earliest time any entry will be due
        /// next. For example, an entry with lastTime 10 and invTime 5 and another with lastTime 12
        /// and invTime 2 give 14. The pass does not stop after a ban; the remaining entries are
        /// still checked.
        /// </summary>
        private void Check()
        {
            // A value of 0 means no due time has been found yet.
            float minNextTime = 0;
            var checkArray = SingletonConfig<CheckCheatData>.instance._info;

            for (int i = 0; i < checkArray.Length; i++)
            {
                var info = checkArray[i];

                CheckDataCache cache = null;
                if (info.type == eCheckType.item)
                {
                    // An item whose id has no snapshot gives null and is skipped.
                    cache = _itemCache.Find(val => val.id == info.id);
                }
                else
                {
                    cache = _cache[info.type];
                }

                if (cache != null)
                {
                    float curTime = Time.realtimeSinceStartup;
                    // This also counts entries that are skipped below. For an entry that is due,
                    // the value found here is already in the past, and the update after the check
                    // cannot raise it. So any pass that checks something leaves _lastCheck in the
                    // past, and the next frame runs one more pass to find the real due time.
                    if (minNextTime == 0 || minNextTime > cache.lastTime + info.invTime)
                    {
                        minNextTime = cache.lastTime + info.invTime;
                    }

                    if (curTime - cache.lastTime < info.invTime)
                    {
                        continue;
                    }
                    // inc is the live value minus the snapshot. A positive inc is a gain that was
                    // not reported through AddCount. For example, a gem snapshot of 200 and a live
                    // value of 1200 give an inc of 1000.
                    DInt inc = 0;
                    DInt value = 0;
                    int tempValue;
                    switch (info.type)
                    {
                        case eCheckType.gem:
                            value = Game_SaveLoad.rwGem;
                            inc = Game_SaveLoad.rwGem - cache.curNum;
                            break;
                        case eCheckType.gold:
                            value = Game_SaveLoad.rwGold;
                            inc = Game_SaveLoad.rwGold - cache.curNum;
                            break;
                        case eCheckType.coin:
                            value = Game_SaveLoad.rwCoin;
                            inc = Game_SaveLoad.rwCoin - cache.curNum;
                            break;
                        case eCheckType.roleLv:
                            value = Game_SaveLoad.rwRoleLv;
                            inc = Game_SaveLoad.rwRoleLv - cache.curNum;
                            break;
                        case eCheckType.level:
                            value = Game_SaveLoad.rwReachLevel;
                            inc = Game_SaveLoad.rwReachLevel - cache.curNum;
                            break;
                        case eCheckType.ore:
                            DInt tempData = 0;
                            for (int rockID = 0; rockID < 4; rockID++)
                            {
                                tempData += S6Data.Data.GetOreCount(rockID);
                            }
                            value = tempData;
                            inc = tempData - cache.curNum;
                            break;
                        case eCheckType.hole:
                            value = S6Data.Data.rwHole;
                            inc = S6Data.Data.rwHole - cache.curNum;
                            break;
                        case eCheckType.bomb:
                            value = S6Data.Data.rwBomb;
                            inc = S6Data.Data.rwBomb - cache.curNum;
                            break;
                        case eCheckType.s6SweepCount:
                            value = S6Data.Data.rwSweepCount;
                            inc = S6Data.Data.rwSweepCount - cache.curNum;
                            break;
                        case eCheckType.item:
                            tempValue = 0;
                            if (string.Equals(info.id, "voucher_skin_normal"))
                            {
                                tempValue = Game_SaveLoad.GetSkinRewardKeys();
                            }
                            else if (info.id.StartsWith("bosscard_"))
                            {
                                int bossId = 0;
                                int.TryParse(info.id.Replace("bosscard_", ""), out bossId);
                                tempValue = Game_SaveLoad.getEndlessBossCardNum(bossId);
                            }
                            else
                            {
                                tempValue = Game_SaveLoad.getItemNumInAnyGroup(info.id);
                            }
                            value = (DInt)tempValue;
                            inc = (DInt)tempValue - cache.curNum;
                            break;
                    }
                    // ban记录
                    if (info.banCount > 0 && inc >= info.banCount)
                    {
                        string id1 = info.id.isNotNull() ? "[" + info.id + "]" : "";
                        var content = $"{info.type.ToString()}{id1},数量旧{cache.curNum}->数量新{value}";
                        Ex_DataNetOp.SendGameLog(DataNet.LogTag.Data, "内存修改", content, DataNet.LogScene.cheatCheck);
                        // The flag is raised before the request so Update stops at once. The
                        // callback passed to banAccount lowers it again.
                        _isBan = true;
                        Ex_DataNetOp.banAccount(content, null, () => {
                            _isBan = false;
                        });
                        Ex.logError($"内存作弊检测异常，请务必查明原因：{content}");
                    }
                    // 警告
                    else if (info.warningCount > 0 && inc >= info.warningCount)
                    {
                        cache.warningCount++;

                        string id1 = info.id.isNotNull() ? "[" + info.id + "]" : "";
                        var content = $"{info.type.ToString()}{id1},数量旧{cache.curNum}->数量新{value}";
                        Ex_DataNetOp.SendGameLog(DataNet.LogTag.Data, "内存修改警告", content, DataNet.LogScene.cheatCheck);
                         Ex.logError($"内存作弊检测异常，请务必查明原因：{content}");

                        // 警告到达一定
                        if (cache.warningCount >= info.banWarningCount)
                        {
                            var content2 = $"内存检测多次告警：{info.type.ToString()}{id1}，累积{cache.warningCount}";
                            Ex_DataNetOp.SendGameLog(DataNet.LogTag.Data, "内存修改", content2, DataNet.LogScene.cheatCheck);
                            _isBan = true;
                            Ex_DataNetOp.banAccount(content2, null, () => {
                                _isBan = false;
                            });
                        }
                        // Taking the live value as the new snapshot stops the same gain from being
                        // flagged again.
                        cache.curNum = value;
                    }
                    // lastTime moves forward for every entry that was checked, whatever the
                    // outcome.
                    cache.lastTime = curTime;
                    if (minNextTime == 0 || minNextTime > cache.lastTime + info.invTime)
                    {
                        minNextTime = cache.lastTime + info.invTime;
                    }
                }
            }


            // If no entries are configured, this stays 0, and Check runs on every frame.
            _lastCheck = minNextTime;
        }
    }
}
