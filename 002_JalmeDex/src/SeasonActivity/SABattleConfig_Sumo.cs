/*
 * Sumo battle configuration. JSON read from a hot-fix file is converted into runtime data: pool
 * entries become prefab references and wave types keep their weights. OnInit loads the file,
 * GetWaveType then draws a wave type by weight once the special-wave threshold is reached, and
 * EnterLevel switches to the sumo map and, once it has loaded, readies the player and the battle
 * UI.
 */
using CommonCode;
using JalmeDex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SeasonActivity
{
    [Serializable]
    public class TimeBattleInfo_Sumo
    {
        public float _battleTotalTime;//活动总时长
        public float _maxBattleTotalTime;//活动总时长最大上限
        public float _maxCombatTime;//路数最大时间存储
        public float _awardTime;//获取奖励时增加的活动总时长
        public float _playerDeadTime;//广播时长
    }

    [Serializable]
    public class WaveInfo_Sumo
    {
        public string _type;
        public int _rate;
        public eSAWavesType_Sumo rType => _type.toEnum<eSAWavesType_Sumo>("");
        public RefGameObject _ref;
        /// <summary>
        /// Builds the runtime entry from its JSON form; _ref is always created but gets an asset
        /// path only when one is given.
        /// </summary>
        public WaveInfo_Sumo(WaveInfoJson_Sumo cfg)
        {
            _type = cfg._type;
            _rate = cfg._rate;
            _ref = new RefGameObject();
            if (cfg._refPath.isNotNull())
            {
                _ref.rwAssetPath = cfg._refPath; 
            }
        }
    }
[Serializable]
public class WaveInfoJson_Sumo
{
    public string _type;
    public int _rate;
    public string _refPath;
}
[Serializable]
public class SABattleConfigInfo_Sumo
{
    //怪物属性
    public MonPropertyInfo_Sumo _monPropInfo;
    public MonPropertyInfo_Sumo _bossPropInfo;
    public MonNumInfo_Sumo _monNumInfo;
    public int _monTypeNum;
    public SARefRandPool _monPool;
    public SARefRandPool _bossPool;
    //普通怪数值作为倍率使用
    public int _enterSpecialWave;

    //拆分通用
    public TimeBattleInfo_Sumo _timeInfo;
    public WaveInfo_Sumo[] _waveInfo;
    /// <summary>
    /// Assignments share references with the parsed JSON object. Pools are converted only when
    /// present, while _waveInfo must be non-null or the Length read throws.
    /// </summary>
    public void LoadCfg(SABattleConfigJson_Sumo cfg)
        {
            _monPropInfo = cfg._monPropInfo;
            _bossPropInfo = cfg._bossPropInfo;
            _monNumInfo = cfg._monNumInfo;
            _timeInfo = cfg._timeInfo;
            _enterSpecialWave = cfg._enterSpecialWave;
            _monTypeNum = cfg._monTypeNum;
            if (cfg._monPool != null)
                _monPool = LoadRandPool(cfg._monPool);
            if (cfg._bossPool != null)
                _bossPool = LoadRandPool(cfg._bossPool);
            // Rebuilds the wave array each load, replacing any earlier one.
            _waveInfo = new WaveInfo_Sumo[cfg._waveInfo.Length];
            for (int i = 0; i < cfg._waveInfo.Length; i++)
            {
                _waveInfo[i] = new WaveInfo_Sumo(cfg._waveInfo[i]);
            }
         }
        /// <summary>
        /// 随机获取波次类型
        /// </summary>
        /// <param name="beginWave"></param>
        /// <returns></returns>
        public eSAWavesType_Sumo GetWaveType(int beginWave)
        {
            // Waves below _enterSpecialWave are always Normal.
            if(beginWave< _enterSpecialWave)
                return eSAWavesType_Sumo.Normal;
            else
            {
                int sum = 0;
                foreach (var waveinfo in _waveInfo)
                {
                    sum += waveinfo._rate;
                }
                // Integer Random.Range excludes its upper bound, so randResult lies in [0, sum).
                // With rates 50, 30 and 20, a roll of 65 passes the first cumulative total of 50
                // and stops at 80, which picks the second type. If every rate is 0, the roll is 0,
                // no total exceeds it, and Normal is returned.
                int randResult = UnityEngine.Random.Range(0, sum);
                sum = 0;
                foreach (var waveinfo in _waveInfo)
                {
                    sum += waveinfo._rate;
                    if (sum > randResult)
                    {
                        return waveinfo.rType;
                    }
                }
                return eSAWavesType_Sumo.Normal;
            }
        }
    private SARefRandPool LoadRandPool(SAStrRandData[] data)
    {
        List< SARefRandData> _valArray = new List< SARefRandData>();
        for (int i = 0; i < data.Length; i++)
        {
            SAStrRandData cData = data[i];
            // Entries with no value are logged and skipped instead of added.
            if (cData._val.isNull())
                Debug.LogError("SABattleConfigInfo_Sumo:怪物池异常，请检查配置！");
            else
            {
                RefGameObject wData = new RefGameObject();
                // Pool values are prefab names under pfb/role.
                wData.rwAssetPath = string.Format("pfb/role/{0}", cData._val);
                SARefRandData rData=new SARefRandData();
                rData._val = wData;
                rData._rate = cData._rate;
                _valArray.Add(rData);
            }
        }
        // Returns null when no valid entry remains, so the matching pool field ends up null.
        if (_valArray.Count > 0)
            return new SARefRandPool() { _valArray = _valArray.ToArray() };
        else
            return null;
    }
}
public class SABattleConfigJson_Sumo
{
    //怪物属性
    public MonPropertyInfo_Sumo _monPropInfo;
    public MonPropertyInfo_Sumo _bossPropInfo;
    public MonNumInfo_Sumo _monNumInfo;
    public SAStrRandData[] _monPool;
    public SAStrRandData[] _bossPool;
    //普通怪数值作为倍率使用
    public int _enterSpecialWave;

    //拆分通用
    public TimeBattleInfo_Sumo _timeInfo;
    public int _monTypeNum;
    public WaveInfoJson_Sumo[] _waveInfo;
}

[ConfigPath("Config/SABattleConfig_Sumo")]
[CreateAssetMenu(fileName = "SABattleConfig_Sumo", menuName = "SeasonActivity/SABattleConfig_Sumo")]
public class SABattleConfig_Sumo : SingletonConfig<SABattleConfig_Sumo>
{
    #region 配置
    public Data_Level _map;
    public float _outDistance=200;
    public SABattleConfigInfo_Sumo _data;
    //属性减免技能
    public RefGameObject _damageReductionSkill;
    public RefGameObject _effMap;
    public RefGameObject _effKill;
    #endregion

    protected override void OnInit()
    {
        HotReadData();
    }

    private void HotReadData()
    {
        string dan_cfg = SingletonUnity<SG_HotFix>.Instance.SynRead("sumoBattleCfg.txt");
        if (dan_cfg.isNotNull())
        {
            SABattleConfigJson_Sumo _cfg = JsonRW.loadStr<SABattleConfigJson_Sumo>(dan_cfg);
            if (_cfg == null)
            {
                return ;
            }
            // Loads into the existing data object when there is one, and creates it only if it is
            // absent.
            if(_data==null)
                _data = new SABattleConfigInfo_Sumo();
            _data.LoadCfg(_cfg);
        }
    }

    public void EnterLevel()
    {
        Game_Level.changeToLevel(_map, false, eGame_Level_Change.teleport, "Game_Level_SASumo", null, () =>
        {
            Game_Role player = Game_Level.rwInst.rPlayer;
            if (player != null)
            {
                // Turns the player's AI back on and allows revival in this mode.
                if (player.rAi != null) player.rAi.to(true);
                player.isCanRevive = true;
            }
            Glb<Ui_Battle>.Inst.gameObject.to(true);
            Glb<Ui_Battle>.Inst.wCanTouch = true;

            // 埋点 开始活动关卡
            string main_event_d = "activity_floor_Start";
            Dictionary<string, object> main_event_map = new Dictionary<string, object>();
            main_event_map.Add("Floor_Type", "sumo");
            Game_ExFunc.SendBI(main_event_d, main_event_map);
            Game_ExFunc.BITimeEvent("activity_floor_End"); //结束活动
        }, true);
    }
}
}
