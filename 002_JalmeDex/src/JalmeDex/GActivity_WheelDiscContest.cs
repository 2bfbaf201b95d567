/*
 * Manages the wheel-disc contest activity. Its config is loaded and hot-updated like the other
 * activity assets, and on top of that the class owns the player's save and builds the board.
 * GetSaveData loads the save, or creates one through InitSave, and can cache it so that Save
 * writes later edits back until ReleaseSave drops the cache. ResetMap fills every board cell from
 * the boss stage matching the current boss HP: fixed cells first, then the rest by weighted draws
 * without replacement. AddDice changes the dice counts, saves and logs the change.
 */
using System.Collections.Generic;
using System.Linq;
using CommonCode;
using UnityEngine;
using Ex = CommonCode.Ex;

namespace JalmeDex
{
    [CreateAssetMenu(fileName = "GActivity_WheelDiscContest", menuName = "GameActivity/GActivity_WheelDiscContest")]
    public class GActivity_WheelDiscContest : ScriptableObject
    {
        private static GActivity_WheelDiscContest _instance;

        /// <summary> 地图格子数量 </summary>
        [SerializeField] int _mapGridNum = 35;

        public static GActivity_WheelDiscContest instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance =
                        ResLoader.Load<GActivity_WheelDiscContest>("Config/GameActivity/GActivity_WheelDiscContest");
                    _instance.Init();
                    // Clearing the cache here means a freshly loaded instance has no cached save,
                    // so the first GetSaveData reads from storage.
                    _instance._saveData = null;
                }

                return _instance;
            }
        }

        [SerializeField] private Game_ActivityWheelDiscContest _info;

        /// <summary>
        /// Non-null only between GetSaveData(true) and ReleaseSave; while it is null, Save writes
        /// nothing.
        /// </summary>
        private WheelDiscContestSave _saveData;

        private void Init()
        {
            try
            {
                HotReadData();
            }
            catch
            {
            }
        }

        private void HotReadData()
        {
            string data = SG_HotFix.Instance.SynRead("wheelDiscContest.txt");
            if (data.isNotNull())
            {
                var cfg = JsonRW.loadStr<Game_ActivityWheelDiscContest>(data, false);
                if (cfg == null)
                {
                    return;
                }

                _info = cfg;
            }
        }

        public static Game_ActivityWheelDiscContest rInfo { get { return instance._info; } }

        public int rMapGridNum
        {
            get { return _mapGridNum; }
        }

        public void Editor()
        {
            _info.ClearAllActivityData();
        }

        /// <summary> 获取存档,无存档会进行初始化并存档 </summary>
        /// <param name="cacheSave">   true:会对存档进行内存缓存，调用ReleaseSave()后释放 </param>
        /// <returns> 对事件存档的引用 </returns>
        public WheelDiscContestSave GetSaveData(bool cacheSave = true)
        {
            WheelDiscContestSave saveData = null;
            //存档处理
            if (_saveData == null)
            {
                saveData = _info.LoadData();
                if (saveData == null)
                {
                    // With no save yet, a new one is built and written to storage directly,
                    // whether or not the cache is set.
                    saveData = InitSave();
                    _info.SaveData(saveData);
                    Game_SaveLoad.save(false);
                }

                // With cacheSave false the save is returned uncached, and Save will not write
                // changes made to it.
                if (cacheSave)
                {
                    _saveData = saveData;
                }
            }
            else
            {
                saveData = _saveData;
            }

            return saveData;
        }

        /// <summary> 本地存档 </summary>
        public void Save(bool saveToServer = false)
        {
            if (_saveData == null)
            {
                return;
            }

            _info.SaveData(_saveData);
            Game_SaveLoad.save(saveToServer);
        }

        /// <summary> 释放缓存的存档 </summary>
        public void ReleaseSave()
        {
            _saveData = null;
        }

        /// <summary> 初始化存档数据 </summary>
        public WheelDiscContestSave InitSave()
        {
            WheelDiscContestSave saveData = new WheelDiscContestSave();
            // The starting boss HP, _atk and _fatalRate come from the battle config, and
            // _bossMinHp starts equal to the starting HP.
            saveData.rwBossHp = _info.rBattleCfg._bossHp;
            saveData._bossMinHp = saveData.rwBossHp;
            saveData._atk = _info.rBattleCfg._atk;
            saveData._fatalRate = _info.rBattleCfg._fatalRate;
            //初始地图
            saveData = ResetMap(saveData);

            return saveData;
        }

        /// <summary> 根据当前boss血量重置地图 </summary>
        public WheelDiscContestSave ResetMap(WheelDiscContestSave saveData)
        {
            //所有的地图索引
            List<int> allMapIndex = new List<int>();
            WheelDiscContestCommPropData[] mapData =
                new WheelDiscContestCommPropData[_mapGridNum];
            for (int i = 0; i < _mapGridNum; i++)
            {
                allMapIndex.Add(i);
            }

            //当前boss血量的关卡配置
            var curStageCfg = GetBossStageCfg(saveData.rwBossHp, saveData._map == null);
            //遍历此血量关卡的指定地图数据进行生成
            foreach (var tmpMapCfg in curStageCfg._mapDesignatedCfg)
            {
                // An index that is already filled, or that lies outside 0 to _mapGridNum-1, is not
                // in the list, so that entry is skipped and the first entry for a cell wins.
                if (allMapIndex.Contains(tmpMapCfg._mapIndex))
                {
                    //当前索引地图随机对应的地图数据
                    WheelDiscContestMapPropData tmpMapPropCfg =
                        RandMapPropData(new List<WheelDiscContestMapPropData>(tmpMapCfg._propData));
                    //生成指定索引的地图信息(需要new一份，防止引用引起问题)
                    mapData[tmpMapCfg._mapIndex] = tmpMapPropCfg.deepClone();
                    //移除此部分索引
                    allMapIndex.Remove(tmpMapCfg._mapIndex);
                }
            }

            //遍历配置随机出此关卡的地图数据列表
            List<WheelDiscContestMapPropData> tmpRandCfg = new List<WheelDiscContestMapPropData>();
            foreach (var tmpCfg in curStageCfg._mapRandomCfg)
            {
                for (int i = 0; i < tmpCfg._num; i++)
                {
                    // Each random entry is added _num times, so its count caps how many cells it
                    // can fill. For example, entries with _num 20 and 10 give a pool of 30, which
                    // covers 35 cells minus 5 designated ones.
                    tmpRandCfg.Add(tmpCfg._propData);
                }
            }

            //根据配置与没有指定索引的地图下标，生成对应地图数据
            for (int i = 0; i < allMapIndex.Count; i++)
            {
                // Each free cell takes one weighted draw from what is left in the pool and then
                // consumes one copy of the drawn entry.
                WheelDiscContestMapPropData tmpMapPropCfg = RandMapPropData(tmpRandCfg);
                mapData[allMapIndex[i]] = tmpMapPropCfg.deepClone();
                //还需要移除单次随机配置，防止下次随机重用
                tmpRandCfg.Remove(tmpMapPropCfg);
            }

            //生成地图数据
            saveData._map = mapData;

            return saveData;
        }

        /// <summary> 进行权重随机道具数据 </summary>
        public WheelDiscContestMapPropData RandMapPropData(List<WheelDiscContestMapPropData> propDataList)
        {
            //权重总和
            int rateSum = 0;
            foreach (WheelDiscContestMapPropData tmpData in propDataList)
            {
                rateSum += tmpData._rate;
            }

            //随机结果
            int randNum = Random.Range(0, rateSum);
            //随机结果获取
            int compareNum = 0;
            foreach (WheelDiscContestMapPropData tmpData in propDataList)
            {
                compareNum += tmpData._rate;
                if (randNum < compareNum)
                {
                    return tmpData;
                }
            }

            // Reached when the list is empty or all rates are zero, because Random.Range(0, 0)
            // returns 0 and no running sum exceeds it.
            return null;
        }

        public WheelDiscContestBossStageConfig GetBossStageCfg(int bossHp, bool isFirstMap = false)
        {
            WheelDiscContestBossStageConfig cfg = null;
            if (isFirstMap)
            {
                // The first map uses the stage marked by a negative _bossHp, whatever the current
                // HP is.
                cfg = _info.rBossStageCfg.find((val) => { return val._bossHp < 0; });
            }
            else
            {
                foreach (var tmpCfg in _info.rBossStageCfg)
                {
                    // Picks the smallest _bossHp that is still at least the current HP. For
                    // example, stages at 100, 500 and 1000 with HP 300 select 500; with equal
                    // thresholds the later entry wins because of >=.
                    if (bossHp <= tmpCfg._bossHp)
                    {
                        if (cfg == null || cfg._bossHp >= tmpCfg._bossHp)
                        {
                            cfg = tmpCfg;
                        }
                    }
                }
            }
            //血量配置错误，返回最高级血量配置关卡
            if (cfg == null)
            {
                cfg = _info.rBossStageCfg.find((val) => { return val._bossHp < 0; });
            }

            return cfg;
        }

        /// <summary>
        /// Uses the same matching as GetBossStageCfg but returns a one-based position in the stage
        /// list; the result is 0 when nothing matches and no stage has a negative _bossHp.
        /// </summary>
        public int GetBossStageCfgIndex(int bossHp, bool isFirstMap = false)
        {
            int index = -1;
            if (isFirstMap)
            {
                index = _info.rBossStageCfg.findIndex((val) => { return val._bossHp < 0; });
            }
            else
            {
                int i = 0;
                foreach (var tmpCfg in _info.rBossStageCfg)
                {
                    if (bossHp <= tmpCfg._bossHp)
                    {
                        if (index < 0 || _info.rBossStageCfg[index]._bossHp >= tmpCfg._bossHp)
                        {
                            index = i;
                        }
                    }

                    i++;
                }
            }

            //血量配置错误，返回最高级血量配置关卡
            if (index < 0)
            {
                index = _info.rBossStageCfg.findIndex((val) => { return val._bossHp < 0; });
            }

            // Adding one turns the zero-based index into a one-based stage number, and turns a
            // failed findIndex result of -1 into 0.
            return index + 1;
        }

        public void AddDice(int num, bool isHigh)
        {
            int oldNum = 0;
            int newNum = 0;
            
            //判断缓存存档存在，此操作的时间存档设置为缓存，操作结束进行存档后再释放
            bool releaseSave = _saveData == null;
            // GetSaveData(true) leaves _saveData set, and the SaveData call below relies on that.
            var saveData = GetSaveData(true);
            if (isHigh)
            {
                oldNum = saveData._highDiceNum;
                saveData._highDiceNum += num;
                newNum = saveData._highDiceNum;
            }
            else
            {
                oldNum = saveData._diceNum;
                saveData._diceNum += num;
                newNum = saveData._diceNum;
            }

            _info.SaveData(_saveData);
            Game_SaveLoad.save(true);
            if (releaseSave)
            {
                // The cache is dropped only if this call created it, so a save the caller had
                // cached stays cached.
                ReleaseSave();
            }

            // The log records the old, added and new counts; for example, 3 dice plus 2 logs old
            // 3, change 2, new 5.
            Ex_DataNetOp.SendGameLog(DataNet.LogTag.Resource,isHigh?"遥控骰子":"普通骰子",$"老:{oldNum},变量:{num},新:{newNum}",DataNet.LogScene.WheelDiscContest);
        }
    }
}
