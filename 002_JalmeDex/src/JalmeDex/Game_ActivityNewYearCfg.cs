/*
 * Holds the New Year boss event's settings and loads and saves each player's boss data.
 * Game_ActivityNewYearCfg keeps the unlock level, battle time and count, damage table and boss
 * list. It stores Game_ActivityNewYearData as a JSON string under the extraData sub-key of its
 * save key. Json_Game_ActivityNewYearCfg is the JSON-side form: Parse builds a new config from it,
 * while HotFix copies its values into an existing config in place.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex{
    [System.Serializable]
    public class Game_ActivityNewYearCfg : Game_Activity{
        private const string extraData_key = "extraData";
        public DamageActivitiesDataCfg[] _damageCfg;
        public int _unlockLv = 200;
        public float _totalTime = 60;
        public DInt _battleCount = 2;
        public List<NewYearBossDataLevel> _bosses = new List<NewYearBossDataLevel>();
        public Game_ActivityNewYearCfg(){
            _saveKey = "_key_NewYearActivities";
        }
        public bool IsOpen(){
            // Open only when the player's level reaches _unlockLv and the base activity is
            // running.
            return Game_SaveLoad.rwReachLevel >= _unlockLv && rIsStartingActivity;
        }
        /// <summary>
        /// Each call returns a new object, so changes persist only after being passed to SetData.
        /// </summary>
        public Game_ActivityNewYearData GetData(){
            var newYearJson = Game_SaveLoad.GetActivitiesData<string>(_saveKey, extraData_key, "");
            // No stored JSON yields empty data.
            if(string.IsNullOrEmpty(newYearJson))
            {
                return new Game_ActivityNewYearData();
            }
            Game_ActivityNewYearData loadNewYearData = null;
            try{
                loadNewYearData = JsonUtility.FromJson<Game_ActivityNewYearData>(newYearJson);
            }catch{
                loadNewYearData = new Game_ActivityNewYearData();
            }
            return loadNewYearData;
        }
        public void SetData(Game_ActivityNewYearData data){
            var newYearJson = JsonUtility.ToJson(data);
            Game_SaveLoad.SetActivitiesData<string>(_saveKey, extraData_key, newYearJson);
        }
    }

    [System.Serializable]
    public class Json_Game_ActivityNewYearCfg{
        public bool _activitySwitch = true;
        public int _code = 1;
        public string _startTime = "";
        public string _endTime = "";

        public DamageActivitiesDataCfg[] _damageCfg;
        public int _unlockLv = 200;
        public float _totalTime = 60;
        public int _battleCount = 2;
        public List<JsonNewYearBossDataLevel> _bosses = new List<JsonNewYearBossDataLevel>();
        public Game_ActivityNewYearCfg Parse(){
            var result = new Game_ActivityNewYearCfg();
            ParseBase(result);
            foreach(var boss in _bosses){
                // Each JSON boss becomes a new NewYearBossDataLevel appended in the same order.
                result._bosses.Add(boss.Parse());
            }
            return result;
        }
        public void HotFix(Game_ActivityNewYearCfg oldCfg){
            ParseBase(oldCfg);
            // JSON bosses past the end of the old list are ignored, and old bosses past the end of
            // the JSON list stay untouched.
            for(int i = 0; i < _bosses.Count; i++){
                if(i < oldCfg._bosses.Count){
                    _bosses[i].HotFix(oldCfg._bosses[i]);
                }
            }
        }
        /// <summary>
        /// Shared by Parse and HotFix. It copies the scalar fields and assigns the damage table
        /// array by reference.
        /// </summary>
        void ParseBase(Game_ActivityNewYearCfg cfg){
            cfg._activitySwitch = _activitySwitch;
            cfg._code = _code;
            cfg._startTime = _startTime;
            cfg._endTime = _endTime;
            cfg._unlockLv = _unlockLv;
            cfg._totalTime = _totalTime;
            cfg._battleCount = _battleCount;
            cfg._damageCfg = _damageCfg;
        }
    }
    [System.Serializable]
    public class NewYearBossDataLevel{
        public string _unLockTime;
        public Sprite _icon;
        public Data_Level _levelData;
        public List<string> _strengthSkills = new List<string>();
    }
    public class JsonNewYearBossDataLevel{
        public string _unLockTime;
        public string _icon;
        public Json_Level _levelData;
        public List<string> _strengthSkills = new List<string>();
        public NewYearBossDataLevel Parse(){
            var re = new NewYearBossDataLevel();
            re._unLockTime = _unLockTime;
            re._strengthSkills.AddRange(_strengthSkills);
            // Level data is built fresh from the JSON level.
            re._levelData = new Data_Level(_levelData);
            return re;
        }
        
        /// <summary>
        /// Updates only the unlock time and skills; level data keeps its earlier value. The skill
        /// list is cleared first so it matches the JSON list instead of growing.
        /// </summary>
        public void HotFix(NewYearBossDataLevel re){
            re._unLockTime = _unLockTime;
            re._strengthSkills.Clear();
            re._strengthSkills.AddRange(_strengthSkills);
        }
    }
}
