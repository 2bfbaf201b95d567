/*
 * Turns the Marksman battle JSON, read from a hot-fix file at init, into runtime config. Monster
 * names become role prefab references, skill names become skill or buff prefab references, and
 * each difficulty's wave count comes from the length of its monster-count list. The singleton then
 * serves lookups by difficulty and monster property id, plus weighted skill draws, all of which
 * read _data's arrays directly. EnterLevel switches to the activity map and, in the change
 * callback, readies the player, the battle UI and the start analytics event.
 */
using CommonCode;
using JalmeDex;
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace SeasonActivity
{
    [Serializable]
    public class SABattleConfigInfo_Marksman
    {
        public MonPropertyInfo_Marksman[] _propertyInfo;
        public eSADifficultyMode[] _curHasDifficultyMode;
        public SABattleConfigDifficulty_Marksman[] _difficultyData;
        public SASkillInfo_Marksman[] _skillInfo;

        /// <summary>
        /// Rebuilds every array from cfg except _propertyInfo, whose array reference is shared with
        /// the JSON object. Each call replaces what an earlier call or the asset had stored.
        /// </summary>
        public void LoadCfg(SABattleConfigInfo_Marksman_Json cfg) 
        {
            _propertyInfo = cfg._propertyInfo;
            _difficultyData = new SABattleConfigDifficulty_Marksman[cfg._difficultyData.Length];
            _skillInfo = new SASkillInfo_Marksman[cfg._skillInfo.Length];
            for (int i = 0; i < cfg._skillInfo.Length; i++)
            {
                _skillInfo[i] = new SASkillInfo_Marksman(cfg._skillInfo[i]);
            }
            // Records each difficulty once. Duplicate entries stay in _difficultyData, but GetData
            // returns only one of them. For Hard, Easy, Hard, _curHasDifficultyMode holds two
            // modes sorted by enum value.
            List<eSADifficultyMode> list = new List<eSADifficultyMode>();
            for (int i = 0; i < cfg._difficultyData.Length; i++)
            {
                _difficultyData[i] = new SABattleConfigDifficulty_Marksman();
                _difficultyData[i]._difficultyType = cfg._difficultyData[i]._difficultyType;
                if (!list.Contains(_difficultyData[i].rDifficultyType))
                {
                    list.Add(_difficultyData[i].rDifficultyType);
                }
                _difficultyData[i]._battleData = new SABattleConfigData_Marksman();
                // The pool constructor turns each monster name into a role prefab path and reads
                // that prefab through RefGameObject.loaded to check its AI component.
                _difficultyData[i]._battleData._monPool = new SAMonRandPool_Marksman(cfg._difficultyData[i]._battleData._monPool);
                _difficultyData[i]._battleData._bossPool = new SAMonRandPool_Marksman(cfg._difficultyData[i]._battleData._bossPool);
                _difficultyData[i]._battleData._monCount = cfg._difficultyData[i]._battleData._monCount;
                // _maxWave is derived rather than read, so a _monCount of {3,5,8} means three
                // waves.
                _difficultyData[i]._battleData._maxWave = _difficultyData[i]._battleData._monCount.Length;
                _difficultyData[i]._battleData._monTypeNum = cfg._difficultyData[i]._battleData._monTypeNum;
                _difficultyData[i]._battleData._specialEnterWave = cfg._difficultyData[i]._battleData._specialEnterWave;
                _difficultyData[i]._battleData._wavesInfo = cfg._difficultyData[i]._battleData._wavesInfo;
                _difficultyData[i]._battleData._hp = cfg._difficultyData[i]._battleData._hp;
                _difficultyData[i]._battleData._fullScore = cfg._difficultyData[i]._battleData._fullScore;
                _difficultyData[i]._battleData._fullScoreDis = cfg._difficultyData[i]._battleData._fullScoreDis;
                _difficultyData[i]._battleData._monInitDis = cfg._difficultyData[i]._battleData._monInitDis;
            }
            list.Sort();
            _curHasDifficultyMode = list.ToArray();
        }
    }
    [Serializable]
    public class SABattleConfigDifficulty_Marksman
    {
        public string _difficultyType;
        public SABattleConfigData_Marksman _battleData;

        public eSADifficultyMode rDifficultyType => _difficultyType.toEnum<eSADifficultyMode>();
    }
    [Serializable]
    public class SABattleConfigData_Marksman
    {
        // 总波数
        public int _maxWave;
        // 怪物hp
        public int _hp;
        // 满分得分
        public float _fullScore;
        // 满分距离
        public float _fullScoreDis;
        // 怪物出生点距离
        public float _monInitDis;
        // 怪物池
        public SAMonRandPool_Marksman _monPool;
        // boss池
        public SAMonRandPool_Marksman _bossPool;
        // 怪物数量
        public int[] _monCount;
        public int _monTypeNum;
        // 指定一个波数出首领
        public int _specialEnterWave;
        public SAWavesInfo_Marksman[] _wavesInfo;

        /// <summary>
        /// Takes a 1-based wave and requires _monCount to have at least one entry.
        /// </summary>
        public int GetMonCount(int wave) 
        {
            // With _monCount {3,5,8}: wave 1 maps to index 0 and gives 3; wave 5 maps to 4, is
            // clamped to 2 and gives 8; wave 0 maps to -1, is clamped to 0 and gives 3.
            wave--;
            wave = CommonCode.Ex.max(CommonCode.Ex.min(wave, _monCount.Length - 1), 0);
            return _monCount[wave];
        }
    }
    [Serializable]
    public class SABattleConfigInfo_Marksman_Json
    {
        public MonPropertyInfo_Marksman[] _propertyInfo;
        public SABattleConfigDifficulty_Marksman_Json[] _difficultyData;
        public SASkillInfo_Marksman_Json[] _skillInfo;
    }
    [Serializable]
    public class SABattleConfigDifficulty_Marksman_Json
    {
        public string _difficultyType;
        public SABattleConfigData_Marksman_Json _battleData;

        public eSADifficultyMode rDifficultyType => _difficultyType.toEnum<eSADifficultyMode>();
    }
    [Serializable]
    public class SABattleConfigData_Marksman_Json
    {
        // 怪物hp
        public int _hp;
        // 满分得分
        public float _fullScore;
        // 满分距离
        public float _fullScoreDis;
        // 怪物出生点距离
        public float _monInitDis;
        // 怪物池
        public SAMonStrRandData_Marksman[] _monPool;
        // boss池
        public SAMonStrRandData_Marksman[] _bossPool;
        // 怪物数量
        public int[] _monCount;
        public int _monTypeNum;
        // 指定一个波数出首领
        public int _specialEnterWave;
        public SAWavesInfo_Marksman[] _wavesInfo;

        public int GetMonCount(int wave)
        {
            // Unlike the runtime version, the wave here is used as a 0-based index without
            // decrementing, so wave 1 reads _monCount[1].
            wave = CommonCode.Ex.max(CommonCode.Ex.min(wave, _monCount.Length - 1), 0);
            return _monCount[wave];
        }
    }

    [CreateAssetMenu(fileName = "SABattleConfig_Marksman", menuName = "SeasonActivity/SABattleConfig_Marksman")]
    [ConfigPath("Config/SABattleConfig_Marksman")]
    public class SABattleConfig_Marksman : SingletonConfig<SABattleConfig_Marksman>
    {
        public Data_Level _map;
        public SABattleConfigInfo_Marksman _data;

        public RefGameObject _buffMoveSpdUp;
        public RefGameObject _ui3DScoreMsg;
        public RefGameObject _ui3DHpMsg;
        public RefGameObject _effMonCreat;
        public RefGameObject _effMonDoor;
        public RefGameObject _effReach;
        public RefGameObject _effMap;
        public RefGameObject _effMonTeleportsBegin;
        public RefGameObject _effMonTeleportsBeginMask;
        public RefGameObject _effDoubleScore;
        protected override void OnInit()
        {
            HotReadData();
        }

        /// <summary>
        /// A missing or unparsable file leaves _data as serialized in the asset.
        /// </summary>
        private void HotReadData()
        {
            string data = SingletonUnity<SG_HotFix>.Instance.SynRead("marksmanBattleCfg.txt");

            if (CommonCode.Ex.isNotNull(data))
            {
                SABattleConfigInfo_Marksman_Json obj = JsonRW.loadStr<SABattleConfigInfo_Marksman_Json>(data);
                if (obj is null) return;
                // _data is created only when absent; LoadCfg then overwrites its arrays either
                // way.
                if (_data == null) { _data = new SABattleConfigInfo_Marksman(); }
                _data.LoadCfg(obj);
            }
        }

        public void EnterLevel()
        {
            // The player, AI and UI setup runs inside the callback given to changeToLevel, after
            // the level object exists, because it reads Game_Level.rwInst.rPlayer.
            Game_Level.changeToLevel(_map, false, eGame_Level_Change.teleport, "Game_Level_SAMarksman", null, new Action(() => {
                Game_Role player = Game_Level.rwInst.rPlayer;
                if (player != null)
                {
                    if (player.rAi != null)
                    {
                        player.rAi.to(true);
                    }
                    // Lets the player revive in this activity, whatever the previous level had
                    // set.
                    player.isCanRevive = true;
                }
                Glb<Ui_Battle>.Inst.gameObject.to(true);
                // The battle UI is shown and made touchable here, so input works once the map is
                // active.
                Glb<Ui_Battle>.Inst.wCanTouch = true;

                string eventName = "activity_floor_Start";
                Dictionary<string, object> _eventData = new Dictionary<string, object>() { { "Floor_Type", "marksman" } };
                // 打点 活动开始
                Game_ExFunc.SendBI(eventName, _eventData);
                Game_ExFunc.BITimeEvent("activity_floor_End");
            }), true);
        }
        public SABattleConfigData_Marksman GetData(eSADifficultyMode difficultyMode)
        {
            // Returns null when no entry has the mode, so callers must check for it.
            SABattleConfigDifficulty_Marksman _configData = _data._difficultyData.find((val) => { return val.rDifficultyType == difficultyMode; });
            if (_configData != null) { return _configData._battleData; }
            return null;
        }

        public SASkillInfo_Marksman RandSkill()
        {
            // Weighted draw: with rates {2,3,5} the total is 10, and Random.Range(0,10) gives 0 to
            // 9. A roll of 4 passes 2 and stops below 5, picking the second skill.
            int total = 0;
            foreach (var info in _data._skillInfo) 
            { 
                total += info._rate; 
            }
            int rate = UnityEngine.Random.Range(0, total);
            total = 0;
            foreach (var info in _data._skillInfo)
            {
                total += info._rate;
                if (rate < total)
                {
                    return info;
                }
            }
            // Reached when all rates are zero, since the roll of 0 is never below a running total
            // of 0.
            return null;
        }

        public MonPropertyInfo_Marksman GetPropertyInfo(string id) 
        {
            // Matches the _propertyId carried by a monster pool entry against
            // MonPropertyInfo_Marksman._id.
            return _data._propertyInfo.find((val) => { return val._id == id; });
        }
    }

    [Serializable]
    public class SAMonCountInfo_Marksman 
    {
        public int _wave;
        public int _monCount;
    }

    [Serializable]
    public class SAMonInfo_Marksman 
    {
        public RefGameObject _mon;
        public string _propertyId;
    }

    [Serializable]
    public class SAMonStrInfo_Marksman
    {
        public string _mon;
        public string _propertyId;
    }

    [Serializable]
    public class SAMonRandData_Marksman: SARandData<SAMonInfo_Marksman>
    {

    }

    [Serializable]
    public class SAMonRandPool_Marksman : SARandPool<SAMonRandData_Marksman, SAMonInfo_Marksman>
    {
        /// <summary>
        /// Converts string-named entries into prefab references while keeping each entry's _rate
        /// unchanged.
        /// </summary>
        public SAMonRandPool_Marksman(SAMonStrRandData_Marksman[] cfg)
        {
            List<SAMonRandData_Marksman> tempMonCfg = new List<SAMonRandData_Marksman>();
            for (int i = 0; i < cfg.Length; i++)
            {
                SAMonStrRandData_Marksman monCfg = cfg[i];
                // A null entry is logged and skipped, so the pool can be shorter than cfg.
                if (monCfg == null) 
                {
                    Debug.LogError("SABattleConfigInfo_Marksman:怪物池异常，请检查配置！");
                    continue;
                }
                RefGameObject refMon = new RefGameObject();
                // The JSON _mon value is a name under the role prefab folder, not a full path.
                refMon.rwAssetPath = $"pfb/role/{monCfg._val._mon}";

                SAMonRandData_Marksman newMonCfg = new SAMonRandData_Marksman();
                newMonCfg._val = new SAMonInfo_Marksman();
                newMonCfg._val._mon = refMon;
                newMonCfg._val._propertyId = monCfg._val._propertyId;
                newMonCfg._rate = monCfg._rate;
                // An entry whose prefab lacks Game_RoleAi_Mon is only logged and is still added to
                // the pool.
                if (refMon.loaded.GetComponent<Game_RoleAi_Mon>() == null)
                {
                    Debug.LogError("怪物：[" + monCfg._val._mon + "]AI可能存在问题，请检查预设AI组件！");
                }
                tempMonCfg.Add(newMonCfg);
            }
            // _valArray is replaced only when at least one entry survived; otherwise it keeps
            // whatever the base pool held.
            if (tempMonCfg.Count > 0) { _valArray = tempMonCfg.ToArray(); }
        }
    }

    [Serializable]
    public class SAMonStrRandData_Marksman : SARandData<SAMonStrInfo_Marksman>
    {

    }

    [Serializable]
    public class SAMonStrRandPool_Marksman : SARandPool<SAMonStrRandData_Marksman, SAMonStrInfo_Marksman>
    {

    }

    [Serializable]
    public class SASkillInfo_Marksman
    {
        public string _skillId;
        public RefGameObject _skill;
        public int _rate;
        public string _langName;
        public string _langDesc;
        public float _skillCD;
        public float _skillTime;

        /// <summary>
        /// _skill stays null when isNotNull rejects cfg._skill.
        /// </summary>
        public SASkillInfo_Marksman(SASkillInfo_Marksman_Json cfg) 
        {
            _skillId = cfg._skillId;
            _rate = cfg._rate;
            _skillCD = cfg._skillCD;
            _skillTime = cfg._skillTime;
            _langName = cfg._langName;
            _langDesc = cfg._langDesc;
            if (CommonCode.Ex.isNotNull(cfg._skill))
            {
                RefGameObject refSkill = new RefGameObject();
                // The folder is chosen by substring. If the name holds both words, the later buff
                // check wins; if it holds neither, the reference has no path set.
                if (cfg._skill.Contains("skill")) 
                { 
                    refSkill.rwAssetPath = $"pfb/skill/{cfg._skill}"; 
                }
                if (cfg._skill.Contains("buff"))
                {
                    refSkill.rwAssetPath = $"pfb/buff/{cfg._skill}";
                }
                _skill = refSkill;
            }
        }
    }
    public class SASkillInfo_Marksman_Json
    {
        public string _skillId;
        public string _skill;
        public int _rate;
        public string _langName;
        public string _langDesc;
        public float _skillCD;
        public float _skillTime;
    }

    [Serializable]
    public class SAWavesInfo_Marksman
    {
        public string _type;
        public int _rate;
        /// <summary>
        /// Converted from _type on every read rather than cached.
        /// </summary>
        public eSAWavesType_Marksman rType => _type.toEnum<eSAWavesType_Marksman>();
    }
}
