/*
 * Converts one floor's JSON settings into the runtime S6MapDataLevel. The constructor builds the
 * nested Data_Level first, then MyParse copies the plain numbers and decodes the packed strings.
 * These are "min,max" pairs into Vector2Int or Vector2, semicolon-separated "name,weight" lists
 * for pit areas, comma lists for ore weights and boss rooms, and a list of monster reset entries.
 * GetMonResetDatas later looks up reset data by role type.
 */
using CommonCode;
using JalmeDex;
using System;
using System.Collections.Generic;
using UnityEngine;
using Ex = CommonCode.Ex;

namespace Season6
{
    [System.Serializable]
    public class PitAreaWeightDoamin
    {
        public string _pit;
        public float _weight;
    }
    
    [System.Serializable]
    public class S6MapDataLevel
    {
        /// <summary>
        /// _floor is the depth threshold that S6Config.GetDateLevel compares against.
        /// </summary>
        public int _floor;
        public DInt _goblinCount = 1;
        [Header("每多少层增加1级怪物等级")]
        public int _monLvAddPerDepth = 5;
        public float _pitRate;
        public float _spaceOreRate;
        public float[] _spaceOreWeights;
        public List<PitAreaWeightDoamin> _pitAreaWeights = new List<PitAreaWeightDoamin>();
        public int _monPerRoom;
        public Vector2Int _affixCount = new Vector2Int(1, 1);
        public float _oreRoomRate = 0.1f;
        public Vector2Int _oreRoleCount = new Vector2Int(3, 5);
        public Vector2Int _oreRoleTotalCount = new Vector2Int(8, 12);
        [Header("每层增加的矿物总数量范围的上下限,float型")]
        public Vector2 _oreRoleTotalCountAdd;
        [Header("矿石角色死亡后得到的矿石数量")]
        public Vector2Int _oreRoleReward = new Vector2Int(2,5);
        [Header("矿机死亡后得到的矿石数量")]
        public Vector2Int _towerReward = new Vector2Int(2,5);
        public RefGameObject[] _bossRooms;
        public Data_Level _levelData;
        public List<EndlessMonResetData> _monResetDatas = new List<EndlessMonResetData>();
        
        public S6MapDataLevel(S6JsonMapDataLevel jsonLevel)
        {
            // Data_Level is built from the nested JSON before the other fields are copied.
            _levelData = new Data_Level(jsonLevel._levelData);
            MyParse(jsonLevel);
        }

        private void MyParse(S6JsonMapDataLevel jsonLevel)
        {
            this._floor = jsonLevel._floor;
            this._goblinCount = jsonLevel._goblinCount;
            this._monLvAddPerDepth = jsonLevel._monLvAddPerDepth;
            this._pitRate = jsonLevel._pitRate;
            this._spaceOreRate = jsonLevel._spaceOreRate;
            this._monPerRoom = jsonLevel._monPerRoom;
            this._oreRoomRate = jsonLevel._oreRoomRate;
            // _oreRoleCount, _oreRoleTotalCount and _affixCount each need two comma-separated
            // ints, so "3,5" gives (3, 5). Only _oreRoleTotalCountAdd is skipped when absent,
            // keeping its default.
            var strs = jsonLevel._oreRoleCount.Split(',');
            this._oreRoleCount = new Vector2Int(int.Parse(strs[0]), int.Parse(strs[1]));
            if(jsonLevel._oreRoleTotalCount==null)
            {
                Debug.LogError("_oreRoleTotalCount未配置");
            }
            strs = jsonLevel._oreRoleTotalCount.Split(',');
            this._oreRoleTotalCount = new Vector2Int(int.Parse(strs[0]), int.Parse(strs[1]));
            if(jsonLevel._oreRoleTotalCountAdd==null)
            {
                Debug.LogError("_oreRoleTotalCountAdd未配置");
            }
            else
            {
                strs = jsonLevel._oreRoleTotalCountAdd.Split(',');
                this._oreRoleTotalCountAdd = new Vector2(float.Parse(strs[0]), float.Parse(strs[1]));
            }
             
            strs = jsonLevel._affixCount.Split(',');
            this._affixCount = new Vector2Int(int.Parse(strs[0]), int.Parse(strs[1]));
            // Always four slots: "1,2" fills (1, 2, 0, 0), entries past the fourth are ignored,
            // and an empty string leaves all four at 0.
            this._spaceOreWeights = new float[4];

            if (!string.IsNullOrEmpty(jsonLevel._spaceOreWeights))
            {
                var weightStrs = jsonLevel._spaceOreWeights.Split(',');
                var len = Mathf.Min(weightStrs.Length, _spaceOreWeights.Length);
                for (int i = 0; i < len;++i)
                {
                    _spaceOreWeights[i] = float.Parse(weightStrs[i]);
                }
            }

            _pitAreaWeights.Clear();
            // Pit entries are separated by semicolons and each reads "name,weight", so "a,2;b,3"
            // gives two weighted pit names.
            var pitWeightStrs = jsonLevel._pitAreaWeights.Split(';');
            foreach(var pitWeightStr in pitWeightStrs)
            {
                var strs2 = pitWeightStr.Split(',');
                var domain = new PitAreaWeightDoamin();
                domain._pit = strs2[0];
                domain._weight = float.Parse(strs2[1]);
                _pitAreaWeights.Add(domain);
            }

            if (Ex.isNotNull(jsonLevel._bossRooms))
            {
                // Spaces after commas are removed before splitting, so "r1, r2" and "r1,r2" both
                // give two boss room prefabs under pfb/map/.
                var nameStrs = jsonLevel._bossRooms.Trim().Replace(", ",",").Split(',');
                _bossRooms = new RefGameObject[nameStrs.Length];
                for (int i = 0; i < nameStrs.Length; ++i)
                {
                    string name = nameStrs[i];
                    var path = $"pfb/map/{name}";
                    var refObj = new RefGameObject();
                    refObj.rwAssetPath = path;
                    _bossRooms[i] = refObj;
                }
            }

            
            // Parsed reset entries are appended to the existing list rather than replacing it.
            if(jsonLevel._monResetDatas!=null)
            {
                for (int i = 0; i < jsonLevel._monResetDatas.Count; ++i)
                {
                    _monResetDatas.Add(jsonLevel._monResetDatas[i].Parse());
                }
            }

            // Reward ranges are optional; an empty string keeps the default of (2, 5).
            if (!string.IsNullOrEmpty(jsonLevel._oreRoleReward))
            {
                var strs2 = jsonLevel._oreRoleReward.Split(',');
                var min = int.Parse(strs2[0]);
                var max = int.Parse(strs2[1]);
                _oreRoleReward = new Vector2Int(min, max);
            }
            
            
            if (!string.IsNullOrEmpty(jsonLevel._towerReward))
            {
                var strs2 = jsonLevel._towerReward.Split(',');
                var min = int.Parse(strs2[0]);
                var max = int.Parse(strs2[1]);
                _towerReward = new Vector2Int(min, max);
            }
        }

        /// <summary>
        /// Returns the property array of the first reset entry whose role type matches, or null
        /// when none does.
        /// </summary>
        public Game_Role_Property[] GetMonResetDatas(eRoleType type)
        {
            foreach (var resetData in _monResetDatas)
            {
                if (resetData._roleType == type)
                {
                    return resetData._restDatas;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Mirrors S6MapDataLevel as read from JSON, with ranges and lists kept as strings for MyParse
    /// to decode.
    /// </summary>
    [Serializable]
    public class S6JsonMapDataLevel
    {
        public int _floor;
        public int _goblinCount;
        public int _monLvAddPerDepth = 5;
        public float _pitRate;
        public float _spaceOreRate;
        public string _spaceOreWeights;
        public string _pitAreaWeights;
        public string _affixCount;
        public int _monPerRoom;
        public float _oreRoomRate;
        public string _oreRoleCount;
        public string _oreRoleTotalCount;
        public string _oreRoleTotalCountAdd;
        [Header("矿石角色死亡后得到的矿石数量")]
        public string _oreRoleReward;
        [Header("矿机死亡后得到的矿石数量")]
        public string _towerReward;
        public string _bossRooms;
        public Json_Level _levelData;
        public List<JsonEndlessMonResetData> _monResetDatas = new List<JsonEndlessMonResetData>();
    }
}
