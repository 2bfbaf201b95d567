/*
 * Stores dungeon loot tables per level name and looks them up for a level. Inst loads one prefab
 * and caches it in a static field; FindAwardData and FindAdvData scan its DungeonAwardData for the
 * first entry whose _id equals the level name. DungeonAwardData can be built from the Json_
 * classes. That step turns each type string into eItemType and each drop-count string into
 * RandIntPack weight lists, while the advanced data passes through as is. Dungeon_shard separately
 * maps shard keys to names.
 */
using System;
using CommonCode;
using UnityEngine;


namespace JalmeDex
{
    [Serializable]
    public class Dungeon_shard
    {
        [SerializeField] KeyValStr[] _shardNames;

        /// <summary>
        /// The key must have an entry: the result of find is dereferenced with no null check.
        /// </summary>
        public string getShardName(string key)
        {
            return _shardNames.find(val => val._key == key)._val;
        }
    }

    public class Vals_Dungeon : MonoBehaviour
    {
        static Vals_Dungeon _buf;
        public DungeonAwardData _cfg;

        public static Vals_Dungeon Inst
        {
            get
            {
                if (_buf == null)
                {
                    _buf = ResLoader.Load<Vals_Dungeon>("Vals_Dungeon");
                }
                return _buf;
            }
        }

        /// <summary>
        /// Returns the award list of the first config entry with this id, or null when no entry
        /// matches.
        /// </summary>
        public DungeonAward[] FindAwardData(string levelName)
        {
            foreach (var dungeonAward in _cfg._data)
            {
                if (dungeonAward._id == levelName)
                {
                    return dungeonAward._DungeonAward;
                }
            }

            return null;
        }

        /// <summary>
        /// Same lookup as FindAwardData, but over the advanced table.
        /// </summary>
        public AdvDungeonDataCfg[] FindAdvData(string levelName)
        {
            foreach (var dungeonAward in _cfg._advData)
            {
                if (dungeonAward._id == levelName)
                {
                    return dungeonAward._DungeonAward;
                }
            }

            return null;
        }

        [Serializable]
        public class DungeonAwardData
        {
            public DungeonAwardCfg[] _data;
            public AdvDungeonCfg[] _advData;

            /// <summary>
            /// Builds the runtime form by creating one DungeonAward per JSON award and calling Init
            /// on it. _advData is assigned by reference, not copied.
            /// </summary>
            public DungeonAwardData(Json_DungeonAwardData cfg)
            {
                _data = new DungeonAwardCfg[cfg._data.Length];
                for (int i = 0; i < cfg._data.Length; i++)
                {
                    _data[i] = new DungeonAwardCfg();
                    _data[i]._id = cfg._data[i]._id;
                    _data[i]._DungeonAward = new DungeonAward[cfg._data[i]._DungeonAward.Length];
                    for (int j = 0; j < cfg._data[i]._DungeonAward.Length; j++)
                    {
                        _data[i]._DungeonAward[j] = new DungeonAward();
                        _data[i]._DungeonAward[j].Init(cfg._data[i]._DungeonAward[j]);
                    }
                }
                _advData = cfg._advData;
            }
        }

        [Serializable]
        public class DungeonAwardCfg
        {
            public string _id;
            public DungeonAward[] _DungeonAward;
        }

        [Serializable]
        public class Json_DungeonAwardData
        {
            public Json_DungeonAwardCfg[] _data;
            public AdvDungeonCfg[] _advData;
        }
        
        [Serializable]
        public class Json_DungeonAwardCfg
        {
            public string _id;
            public Json_DungeonAward[] _DungeonAward;
        }

        [Serializable]
        public class Json_DungeonAward
        {
            public string _type;
            public bool _isHighType;
            public DungeonLoot[] _loots;
            public string[] _baseDropNum;
            public int _baseRate;
        }

        [Serializable]
        public class DungeonLoot
        {
            public string _loot;
            public int _rate;
        }

        [Serializable]
        public class DungeonAward
        {
            public eItemType _type;
            // 品质是否大于系统设定的最低高星品质 给服务器上传用的
            public bool _isHighType;
            public DungeonLoot[] _loots;
            public RandIntPack[] _baseDropNum;
            public int _baseRate;
            /// <summary>
            /// Parses each _baseDropNum string as comma-separated value-rate pairs after removing
            /// spaces. Example: "1-60, 2-40" becomes two RandValInt entries, value 1 with rate 60
            /// and value 2 with rate 40, with getVal reading index 0 as the value and index 1 as
            /// the rate.
            /// </summary>
            public void Init(Json_DungeonAward cfg)
            {
                _type = cfg._type.toEnum<eItemType>();
                _isHighType = cfg._isHighType;
                // The loot array is shared with the JSON object, not copied.
                _loots = cfg._loots;
                _baseDropNum = new RandIntPack[cfg._baseDropNum.Length];
                for (int i = 0; i < cfg._baseDropNum.Length; i++)
                {
                    // Writes the stripped string back into cfg, so Init changes the source JSON
                    // object.
                    cfg._baseDropNum[i] = cfg._baseDropNum[i].Replace(" ", "");
                    var dropStrings = cfg._baseDropNum[i].Split(',');
                    _baseDropNum[i] = new RandIntPack();
                    _baseDropNum[i]._valList = new RandValInt[dropStrings.Length];
                    for (int j = 0; j < dropStrings.Length; j++)
                    {
                        var dropString = dropStrings[j].Split('-');
                        _baseDropNum[i]._valList[j] = new RandValInt();
                        _baseDropNum[i]._valList[j]._val = dropString.getVal(0, 1);
                        _baseDropNum[i]._valList[j]._rate = dropString.getVal(1, 1);
                    }
                }
                _baseRate = cfg._baseRate;
            }
        }
        
        [Serializable]
        public class AdvDungeonCfg
        {
            public string _id;
            public AdvDungeonDataCfg[] _DungeonAward;
        }

        [Serializable]
        public class AdvDungeonDataCfg
        {
            public string _type;
            public bool _isHighType;
            public AdvDungeonAwardDataCfg[] _award;
            /// <summary>
            /// Field initializers give a fresh instance one base drop and an empty base loot id.
            /// </summary>
            public int _baseDropNum = 1;
            public string _baseLoot = "";
        }

        [Serializable]
        public class AdvDungeonAwardDataCfg
        {
            public int _unlockConditions;
            public string _unlockShardID;
            public DungeonLoot[] _loots;
            public int _dropNum;
        }
    }
}
