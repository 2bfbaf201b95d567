/*
 * Language-specific config that maps each log type to a list of description variants, built into a
 * dictionary at init for fast lookup.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Season4
{
    [LangConfigPath("Config_S4/LogLang/")]
    [CreateAssetMenu(fileName = "Season4LogLangConfig", menuName = "Season/Season4LogLangConfig")]
    public class Season4LogLangConfig : LangSingletonConfig<Season4LogLangConfig>
    {
        public List<Season4LogInfoSetting> infoSets = new List<Season4LogInfoSetting>();
        
        private Dictionary<S4LogType, Season4LogInfoSetting> _map = new Dictionary<S4LogType, Season4LogInfoSetting>();
        protected override void OnInit()
        {
            // The dictionary is rebuilt from infoSets on each init. If two settings share a
            // logType, the later one wins.
            _map.Clear();
            foreach (var set in infoSets)
            {
                _map[set.logType] = set;
            }
        }
        /// <summary>
        /// Returns null for a log type that has no setting.
        /// </summary>
        public Season4LogInfoSetting GetInfoSet(S4LogType logType)
        {
            Season4LogInfoSetting set = null;
            _map.TryGetValue(logType, out set);
            return set;
        }
    }
    [System.Serializable]
    public class Season4LogInfoSetting
    {
        public S4LogType logType;
        public List<string> desList = new List<string>();
        /// <summary>
        /// An index past the end falls back to the first entry, and an empty list throws.
        /// </summary>
        public string GetDescription(int index)
        {
            if (index < desList.Count)
            {
                return desList[index];
            }
            return desList[0];
        }
    }
}
