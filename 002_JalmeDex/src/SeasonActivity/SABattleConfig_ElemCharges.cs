/*
 * Defines the battle settings for the elemental-charges mode: monster, trap and special-monster
 * counts per wave, stat scaling, spawn pools, energy and skill timings, and the prefab references
 * the fight uses. When the singleton starts up, it reads a hot-fix JSON text and, if the text
 * parses, copies it into _data through LoadCfg. LoadCfg turns the pools' prefab names into asset
 * references. EnterLevel loads the battle map and, once the level is ready, prepares the player
 * and the battle UI and starts the analytics timing.
 */
using CommonCode;
using JalmeDex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SeasonActivity
{
    [Serializable]
    public class WaveInfo_ElemCharges
    {
        public int monNum = 1;
        public int monHp = 10;
        public int mireTrapNum = 1;
        public int specialMonNum;
        public int specialMonHp;
        public eSAWavesType_ElemCharges waveType;
    }

    [Serializable]
    public class SABattleConfigInfo_ElemCharges
    {
        public float battleTotalTime;
        public WaveInfo_ElemCharges[] waveInfo;
        public MonPropertyInfo_ElemCharges monPropInfo;
        public MonPropertyInfo_ElemCharges bossPropInfo;
        public SARefRandPool monPool;
        public SARefRandPool bossPool;
        public MireTrapInfo_ElemCharges mireTrapInfo;

        /// <summary>
        /// These defaults hold only until LoadCfg runs, because LoadCfg copies the JSON object's
        /// values over all three fields.
        /// </summary>
        public int maxEnergyVal = 20;
        public float energyInvTime = 0.1f;
        public float skillCd = 3f;

        /// <summary>
        /// monPool and bossPool are replaced only when the JSON supplies a usable pool; otherwise
        /// they keep whatever the serialized asset already holds.
        /// </summary>
        public void LoadCfg(SABattleConfigJson_ElemCharges cfg)
        {
            // These fields are overwritten with no checks, so whatever the JSON object holds, null
            // included, replaces the asset's value.
            monPropInfo = cfg.monPropInfo;
            bossPropInfo = cfg.bossPropInfo;
            waveInfo = cfg.waveInfo;
            mireTrapInfo = cfg.mireTrapInfo;
            // Suppose the JSON pool has entries but none with a name. LoadRandPool then returns
            // null, and the ?? keeps the existing pool instead of clearing it.
            if (cfg.monPool != null) monPool = LoadRandPool(cfg.monPool) ?? monPool;
            if (cfg.bossPool != null) bossPool = LoadRandPool(cfg.bossPool) ?? bossPool;
            battleTotalTime = cfg.battleTotalTime;
            maxEnergyVal = cfg.maxEnergyVal;
            energyInvTime = cfg.energyInvTime;
            skillCd = cfg.skillCd;
        }

        /// <summary>
        /// Converts name/rate pairs into spawn entries. A name X becomes the prefab path
        /// "pfb/role/X", and each rate is copied unchanged with no normalising.
        /// </summary>
        private SARefRandPool LoadRandPool(SAStrRandData[] data)
        {
            List<SARefRandData> lists = new List<SARefRandData>();
            for (var i = 0; i < data.Length; i++)
            {
                var item = data[i];
                // Entries without a name are logged and skipped, so the built pool can be shorter
                // than the JSON array.
                if (item._val.isNull())
                {
                    Debug.LogError("SABattleConfigInfo_Sumo:怪物池异常，请检查配置！");
                    continue;
                }

                var obj = new CommonCode.RefGameObject();
                obj.rwAssetPath = $"pfb/role/{item._val}";
                var randData = new SARefRandData();
                randData._val = obj;
                randData._rate = item._rate;

                lists.Add(randData);
            }

            if (lists.Count > 0) {
                var pool = new SARefRandPool();
                pool._valArray = lists.ToArray();
                return pool;
            }

            // Null means no usable entry was found, and LoadCfg relies on it to keep its previous
            // pool.
            return null;
        }
    }

    public class SABattleConfigJson_ElemCharges
    {
        public float battleTotalTime;
        public int maxEnergyVal;
        public WaveInfo_ElemCharges[] waveInfo;
        public MonPropertyInfo_ElemCharges monPropInfo;
        public MonPropertyInfo_ElemCharges bossPropInfo;
        public SAStrRandData[] monPool;
        public SAStrRandData[] bossPool;
        public string[] specialBuffPool;
        public MireTrapInfo_ElemCharges mireTrapInfo;

        public float energyInvTime = 0.1f;
        public float skillCd = 3f;
    }

    [CreateAssetMenu(fileName = "SABattleConfig_ElemCharges", menuName = "SeasonActivity/SABattleConfig_ElemCharges")]
    [ConfigPath("Config/SABattleConfig_ElemCharges")]
    public class SABattleConfig_ElemCharges : SingletonConfig<SABattleConfig_ElemCharges>
    {
        [Serializable]
        public class SpecialMonDescInfo
        {
            public RefGameObject _role;
            public string _name;
            public string _desc;

            public RefGameObject _shieldFx;
        }

        public Data_Level _map;
        public SABattleConfigInfo_ElemCharges _data;
        public SpecialMonDescInfo[] _monHandBook;
        public RefGameObject _ui3DHpMsg;
        public RefGameObject _buffShield;
        public RefGameObject _buffShieldFx;
        public RefGameObject _buffCrystal;
        public RefGameObject _monCrystal;
        public RefGameObject[] _buffSpecialPool;
        public RefGameObject[] _monSpecialPool;
        public RefGameObject _crystalObj;
        public RefGameObject _trapObj;
        public RefGameObject _energyTower;
        public RefGameObject _ui3dWorld;
        public GameObject _ui3dHpMon;

        protected override void OnInit()
        {
            HotReadData();
        }

        private void HotReadData()
        {
            // Missing or empty text leaves the asset's serialized _data exactly as it was.
            var jsonStr = SingletonUnity<SG_HotFix>.Instance.SynRead("elemChargesBattleCfg.txt");
            if (jsonStr.isNotNull())
            {
                var json = JsonRW.loadStr<SABattleConfigJson_ElemCharges>(jsonStr);
                if (json == null) {
                    return;
                }

                // The asset may carry no battle data, so an empty object is created for LoadCfg to
                // fill. In that case the pools stay null unless the JSON supplies named entries.
                if (_data == null) {
                    _data = new SABattleConfigInfo_ElemCharges();
                }

                _data.LoadCfg(json);
            }
        }

        public void EnterLevel()
        {
            // The callback runs only after the switch to the Game_Level_SAElemCharge level
            // finishes, so the player and battle UI it touches belong to the new level.
            Game_Level.changeToLevel(_map, false, eGame_Level_Change.teleport, nameof(Game_Level_SAElemCharge), null, () =>
            {
                var role = Game_Level.rwInst.rPlayer;
                // A player may be absent, so its AI and revive flag are set only when it exists;
                // revive is turned on for this mode.
                if (role != null) {
                    if (role.rAi != null) {
                        role.rAi.to(true);
                    }
                    role.isCanRevive = true;
                }
                // The battle UI is switched on and made touchable again here, after the level
                // load.
                Glb<Ui_Battle>.Inst.gameObject.to(true);
                Glb<Ui_Battle>.Inst.wCanTouch = true;

                // 开启bi事件的持续时间
                var eventName = "activity_floor_Start";
                var para = new Dictionary<string, object>();
                para.Add("Floor_Type", "elemCharge");
                Game_ExFunc.SendBI(eventName, para);
                // Starts timing the floor-end analytics event right after the start event is sent.
                Game_ExFunc.BITimeEvent("activity_floor_End");
            }, true);
        }
    }
}
