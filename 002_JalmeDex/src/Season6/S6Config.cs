/*
 * Holds the season's configuration asset and refreshes it at initialization from hot-update text
 * files. OnInit reads s6_config.txt, s6_craft.txt and s6_floors.txt through SG_HotFix in turn. A
 * file that comes back empty leaves the serialized values in place; otherwise its JSON type is
 * parsed into the runtime form (S6ConfigData, S6CraftSet or the S6MapDataLevel list). The
 * remaining types are lookup helpers: goblin configs with 1-based level data, tiered costs for
 * depth changes and hole purchases, and a weighted roll for wave counts. The Json classes mirror
 * the runtime ones using plain ints and comma-separated strings.
 */
using System;
using System.Collections.Generic;
using JalmeDex;
using CommonCode;
using UnityEngine;

namespace Season6
{
    [CreateAssetMenu(fileName = "S6Config", menuName = "Season/S6Config")]
    [ConfigPath("Config_S6/S6Config")]
    public class S6Config : SingletonConfig<S6Config>
    {
        [Header("赛季版本号")]
        public int SeasonNum = 601;
        [Header("UI网格房间大小")]
        public int gridRoomSize = 10;
        [Header("视野半径")]
        public int viewRadius = 10;
        [Header("钻头长度")]
        public int drillBitLength = 15;
        [Header("炸弹半径")]
        public int bombRadius = 15;

        public List<RefGameObject> oreRoles = new List<RefGameObject>();
        public List<S6GoblinConfig> goblins = new List<S6GoblinConfig>();
        public S6ConfigData data = new S6ConfigData();

        public S6CraftSet craft = new S6CraftSet();

        public List<S6MapDataLevel> floors = new List<S6MapDataLevel>();

        protected override void OnInit()
        {
            HotReadData();
            HotReadCraft();
            HotReadUpData();
            HotReadFloors();
        }

        void HotReadData()
        {
            var configStr = SG_HotFix.Instance.SynRead("s6_config.txt");
            if (!string.IsNullOrEmpty(configStr))
            {
                // data is replaced by a freshly built S6ConfigData, so none of the serialized
                // asset's data values survive a successful read.
                var jsonData = JsonRW.loadStr<S6JsonConfigData>(configStr, false);
                data = jsonData.Parse();
            }
        }

        void HotReadCraft()
        {
            var configStr = SG_HotFix.Instance.SynRead("s6_craft.txt");
            if(!string.IsNullOrEmpty(configStr))
            {
                var jsonData = JsonRW.loadStr<S6JsonCraftFormula[]>(configStr, false);
                craft.LoadJsonFormulas(jsonData);
            }
        }

        void HotReadUpData()
        {
        }

        void HotReadFloors()
        {
            var str = SG_HotFix.Instance.SynRead("s6_floors.txt");
            if(!string.IsNullOrEmpty(str))
            {
                var json = JsonRW.loadStr<S6JsonMapDataLevel[]>(str, false);
                // Floors are cleared only once the file has been read and parsed, so an empty read
                // keeps the asset's floor list.
                floors.Clear();
                for (int i = 0; i < json.Length;++i)
                {
                    S6MapDataLevel level = new S6MapDataLevel(json[i]);
                    floors.Add(level);
                }
            }
        }

        /// <summary>
        /// Indexes past the end fall back to the last goblin config, so extra goblin slots reuse
        /// the final entry.
        /// </summary>
        public S6GoblinConfig GetGoblin(int index)
        {
            if (index<goblins.Count)
            {
                return goblins[index];
            }
            return goblins[goblins.Count-1];
        }

        /// <summary>
        /// Turns the zero-based floor into a depth, then scans from the end for the first level
        /// whose _floor is at most that depth. With levels at 1, 10 and 20, floor 14 (depth 15)
        /// gets the level at 10. Depths below every threshold get the first level, and an empty
        /// list gives null.
        /// </summary>
        public S6MapDataLevel GetDateLevel(int floor)
        {
            int depth = floor + 1;
            for (int i = floors.Count-1;i>=0;--i)
            {
                if(depth>= floors[i]._floor)
                {
                    return floors[i];
                }
            }

            if(floors.Count>0)
            {
                return floors[0];
            }

            return null;
        }
    }

    [Serializable]
    public class S6GoblinConfig
    {
        public DInt unlockDepth;
        public RefGameObject roleRef;
        public S6GoblinLvData[] lvs = new S6GoblinLvData[0];

        /// <summary>
        /// Level count; valid levels run from 1 to this value.
        /// </summary>
        public int maxLv {
            get {
                return lvs.Length;
            }
        }

        /// <summary>
        /// Levels are 1-based: level 1 reads lvs[0], zero or below gives null, and levels past the
        /// end clamp to the last entry.
        /// </summary>
        public S6GoblinLvData GetLvData(int lv)
        {
            if (lv <= 0)
            {
                return null;
            }
            if (lv <= lvs.Length)
            {
                return lvs[lv - 1];
            }
            return lvs[lvs.Length - 1];
        }

        /// <summary>
        /// Counts levels from the start until the first whose unlockDepth exceeds depth. With
        /// unlock depths 1, 5 and 10 and a depth of 7, the result is 2; a depth below the first
        /// unlock gives 0.
        /// </summary>
        public int GetCanUpMaxLv(int depth)
        {
            int maxLv = 0;
            for (var i = 0; i < lvs.Length; i++)
            {
                if (depth < lvs[i].unlockDepth)
                {
                    break;
                }
                maxLv = i + 1;
            }

            return maxLv;
        }
    }

    [Serializable]
    public class S6GoblinLvData
    {
        public DInt unlockDepth;
        public int recommendDepth;
        public DInt monLv;
        public DInt quality;
        public float exPower;
        [Header("该级升级需要的矿石")]
        public DInt[] needOres = new DInt[4];
    }

    [Serializable]
    public class JsonS6GoblinLvData
    {
        public int unlockDepth;
        public int recommendDepth = 1;
        public int monLv;
        public int quality;
        public float exPower;
        public string needOres;

        public S6GoblinLvData Parse()
        {
            var lvData = new S6GoblinLvData();
            lvData.recommendDepth = recommendDepth;
            lvData.monLv = monLv;
            lvData.unlockDepth = unlockDepth;
            lvData.quality = quality;
            lvData.exPower = exPower;
            // The array length follows the string, not the default of four: "10,20,30,40" gives
            // four costs, while "10,20" gives only two.
            var oreStrs = needOres.Split(',');
            lvData.needOres = new DInt[oreStrs.Length];
            for (int j = 0; j < oreStrs.Length; j++)
            {
                lvData.needOres[j] = int.Parse(oreStrs[j]);
            }
            return lvData;
        }
    }

    [Serializable]
    public class JsonS6GoblinConfig
    {
        public int unlockDepth;
        public string roleRef;
        public JsonS6GoblinLvData[] lvs;

        public S6GoblinConfig Parse()
        {
            var newData = new S6GoblinConfig();
            newData.unlockDepth = unlockDepth;
            // Role prefabs live under pfb/role/, so the stored name is prefixed with that folder.
            var path = $"pfb/role/{roleRef}";
            newData.roleRef = new RefGameObject();
            newData.roleRef.rwAssetPath = path;
            newData.lvs = new S6GoblinLvData[lvs.Length];
            for (int i = 0; i < lvs.Length; i++)
            {
                newData.lvs[i] = lvs[i].Parse();
            }
            return newData;
        }
    }

    [Serializable]
    public class S6OldGoblinUpNeed
    {
        public int[] needOres = new int[4];
    }

    [System.Serializable]
    public class S6ChangeDepthCostDomain
    {
        public DInt depth;
        public DInt cost;
    }
    
    [Serializable]
    public class S6ConfigData
    {
        public List<S6ChangeDepthCostDomain> changeDepthCosts = new List<S6ChangeDepthCostDomain>();
        public DInt resetGoblinLvCost = 200;
        [Header("补偿次数")]
        public DInt compensateNum = 100;
        public float compentsateOreRate = 0.3f;
        public DInt maxDepth = 1000;
        public int initHole = 100;
        public DInt maxHole = 500;
        public DInt maxDrillBit = 500;
        public DInt maxBomb = 500;
        public DInt weekRewardHole = 100;
        public DInt refreshAffixCost = 100;
        [Header("矿物与矿机数量比例")]
        public float OreTowerCountRate = 5;
        public Vector2Int pitSize = new Vector2Int(5, 9);
        [Tooltip("在矿区上的矿概率")]
        public float pitFindOreRate = 0.5f;
        public DInt holeNumPerBuy = 20;
        public DInt[] buyHoleCosts = new DInt[0];

        /// <summary>
        /// Buy counts past the table reuse its last cost, and an empty table makes buying free.
        /// With costs 10, 20 and 50, buyCount 0 costs 10 and buyCount 5 costs 50.
        /// </summary>
        public int GetBuyHoleCost(int buyCount)
        {
            if(buyHoleCosts.Length==0)
            {
                return 0;
            }

            if(buyCount>=buyHoleCosts.Length)
            {
                return buyHoleCosts[buyHoleCosts.Length-1];
            }

            return buyHoleCosts[buyCount];
        }

        /// <summary>
        /// Returns the cost of the first entry whose depth is at least depthOffset, so entries
        /// listed in ascending order act as upper bounds. With (5, 10) and (20, 30), an offset of 3
        /// costs 10, 12 costs 30, and 40 also costs 30 through the final fallback. No entries means
        /// no cost.
        /// </summary>
        public int GetChangeDepthCost(int depthOffset)
        {
            if(changeDepthCosts.Count==0)
            {
                return 0;
            }
            for (int i = 0;i<changeDepthCosts.Count; ++i)
            {
                var domain = changeDepthCosts[i];
                if(depthOffset<=domain.depth)
                {
                    return domain.cost;
                }
            }
            return changeDepthCosts[changeDepthCosts.Count-1].cost;
        }
    }

    [Serializable]
    public class S6WaveCountWeightDomain
    {
        public float  count1;
        public float  count2;
        public float  count3;
        public float  count4;

        /// <summary>
        /// One tower or none always yields one wave. Otherwise count3 and count4 join the weight
        /// total only when there are more than two or more than three towers. With count1 of 1,
        /// count2 of 3 and two towers, the roll spans 0 to 4, and a roll of 2.5 returns 2.
        /// </summary>
        public int CalWaveCount(int nowTowerCount)
        {
            if(nowTowerCount<=1)
            {
                return 1;
            }
            float totalWeight = count1 + count2;
            if(nowTowerCount>2)
            {
                totalWeight += count3;
            }
            if(nowTowerCount>3)
            {
                totalWeight += count4;
            }
            float n = UnityEngine.Random.Range(0, totalWeight);
            float weight = count1;
            if(n<weight)
            {
                return 1;
            }
            weight += count2;
            if (n < weight)
            {
                return 2;
            }
            weight += count3;
            if (n < weight)
            {
                return 3;
            }
            return 4;
        }
    }

    [Serializable]
    public class S6JsonChangeDepthCostDomain
    {
        public int depth;
        public int cost;
        public S6ChangeDepthCostDomain Parse()
        {
            // Copies the plain ints into the DInt fields of the runtime entry.
            return new S6ChangeDepthCostDomain() { depth = depth, cost = cost };
        }
    }

    [Serializable]
    public class S6JsonConfigData
    {
        public List<S6JsonChangeDepthCostDomain> changeDepthCosts = new List<S6JsonChangeDepthCostDomain>();
        public int resetGoblinLvCost = 200;
        public int compensateNum = 100;
        public float compentsateOreRate = 0.3f;
        public int maxDepth = 1000;
        public int initHole = 100;
        public int maxHole = 500;
        public int maxBomb = 500;
        public int maxDrillBit = 500;
        public int weekRewardHole = 100;
        public int refreshAffixCost = 100;
        public float OreTowerCountRate = 5;
        public string pitSize;
        public float pitFindOreRate = 0.5f;
        public int holeNumPerBuy = 20;
        public string buyHoleCosts;

        /// <summary>
        /// Expects "x,y": "5,9" gives (5, 9).
        /// </summary>
        Vector2Int ParseVector2Int(string str)
        {
            var strs = str.Split(',');
            return new Vector2Int(int.Parse(strs[0]), int.Parse(strs[1]));
        }

        public S6ConfigData Parse()
        {
            S6ConfigData newData = new S6ConfigData();

            foreach(var domain in changeDepthCosts)
            {
                newData.changeDepthCosts.Add(domain.Parse());
            }

            newData.resetGoblinLvCost = resetGoblinLvCost;
            newData.compensateNum = compensateNum;
            newData.compentsateOreRate = compentsateOreRate;
            newData.maxDepth = maxDepth;
            newData.initHole = initHole;
            newData.maxHole = maxHole;
            newData.maxDrillBit = maxDrillBit;
            newData.maxBomb = maxBomb;
            newData.weekRewardHole = weekRewardHole;
            newData.refreshAffixCost = refreshAffixCost;
            newData.OreTowerCountRate = OreTowerCountRate;
            newData.pitSize = ParseVector2Int(pitSize);
            newData.pitFindOreRate = pitFindOreRate;
            newData.holeNumPerBuy = holeNumPerBuy;
            // When the string is empty, the new data keeps its zero-length cost array, which
            // GetBuyHoleCost treats as free.
            if (!string.IsNullOrEmpty(buyHoleCosts))
            {
                var strs = buyHoleCosts.Split(',');
                newData.buyHoleCosts = new DInt[strs.Length];
                for (int i = 0; i < strs.Length; ++i)
                {
                    newData.buyHoleCosts[i] = int.Parse(strs[i]);
                }
            }

            return newData;
        }
    }
}
