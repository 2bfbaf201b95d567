/*
 * Plain JSON shapes for boss config, read by the LoadCfg methods in SWBossData.cs.
 */
using CommonCode;
using JalmeDex;
using UnityEngine;

namespace SeasonWildpark
{
    public class SWBossData_Json
    {
        public SWBossInfo_Json[] _bossInfo;
    }

    public class SWBossInfo_Json
    {
        public int _bossId;
        public float _time;
        public SWBossPropertyLevelInfo[] _bossPropertyInfo;
        public Json_Level _level;
        public string _bgm;
    }
}
