/*
 * Holds the player's unlocked season properties and the ids equipped in their slots, stored as
 * JSON in one save field. A persistent GameObject is created on first access, and Unity runs Awake
 * during AddComponent, so the data is loaded before the instance is returned. GetUseSpSaveData
 * resolves the equipped slots to unlocked entries for stat and skill calculation, and Save writes
 * the whole entity back.
 */
using CommonCode;
using JalmeDex;

using System;
using System.Collections.Generic;
using UnityEngine;

namespace SeasonProperty
{
    public class SPSave : MonoBehaviour
    {
        private static SPSave _instance;
        [SerializeField]
        private SPSaveEntity _data;

        public static SPSave instance
        {
            get
            {
                if (_instance==null)
                {
                    GameObject go = new GameObject("SPSave");
                    _instance=go.AddComponent<SPSave>();
                }
                return _instance;
            }
        }

        public static bool rHasInstance
        {
            get
            {
                return instance != null;
            }
        }

        public static SPSaveEntity Data
        {
            get
            {
                if (instance)
                {
                    return instance._data;
                }
                return null;
            }
        }

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            ReLoad();
        }

        public void ReLoad()
        {
            Load();
        }

        /// <summary>
        /// Walks the slots in order and skips empty ids and ids with no unlocked entry. It returns
        /// null instead of an empty array, and callers test for that null.
        /// </summary>
        public SPSaveData[] GetUseSpSaveData()
        {
            List<SPSaveData> saveDatas = new List<SPSaveData>();
            for (int i = 0; i < _data._useProperty.Length; i++)
            {
                if (_data._useProperty[i].isNotNull())
                {
                    SPSaveData saveData = _data._unlockPropertyId.Find((val) =>
                    {
                        return val._id==_data._useProperty[i];
                    });
                    if (saveData!=null)
                    {
                        saveDatas.Add(saveData);
                    }
                }
            }
            if (saveDatas.Count<=0)
            {
                return null;
            }
            return saveDatas.ToArray();
        }

        public ArenaSPSaveData GetArenaSpSaveData()
        {
            SPSaveData[] sPSaveData= GetUseSpSaveData();
            if (sPSaveData==null)
            {
                return null;
            }
            // Tags the equipped properties with the current season id.
            return new ArenaSPSaveData() { _saveData = sPSaveData,
                                           _seasonNum = Vals_Season.Inst._seasonID };
        }

        public void Save()
        {
            if (_data == null)
            {
                return;
            }

            string str = JsonRW.saveStr(_data, false);
            Game_SaveLoad.rwSeasonProperty = str;
            Game_SaveLoad.save();
        }

        private void Load()
        {
            // A null load result is replaced by a fresh entity, so _data holds an entity after
            // loading.
            SPSaveEntity saveEntity = JsonRW.loadStr<SPSaveEntity>(Game_SaveLoad.rwSeasonProperty, false);
            if (saveEntity == null)
            {
                saveEntity = new SPSaveEntity();
            }
            _data = saveEntity;
        }
    }

    [Serializable]
    public class SPSaveEntity
    {
        public List<SPSaveData> _unlockPropertyId = new List<SPSaveData>();
        /// <summary>
        /// Four equip slots by default, each holding an id from _unlockPropertyId or an empty
        /// value.
        /// </summary>
        public string[] _useProperty = new string[4];
    }

    [Serializable]
    public class SPSaveData
    {
        public string _id="";
        /// <summary>
        /// Normalized rate that SPData turns into the property's actual value.
        /// </summary>
        public float _val;
    }

    /// <summary>
    /// 用于竞技场
    /// </summary>
    public class ArenaSPSaveData
    {
        public int _seasonNum;
        public SPSaveData[] _saveData;
    }

}
