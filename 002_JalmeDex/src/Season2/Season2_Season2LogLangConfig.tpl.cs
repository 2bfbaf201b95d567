/*
 * Localized log text loaded per language from the LogLang folder, looked up by log type and by
 * department name through maps that OnInit rebuilds from the serialized lists.
 */
using CommonCode;
using System.Collections.Generic;
using UnityEngine;
namespace Season2 {

	[LangConfigPath("Config_S2/LogLang/")]
	[CreateAssetMenu(fileName = nameof(Season2LogLangConfig), menuName = "Season/" + nameof(Season2LogLangConfig))]
	public class Season2LogLangConfig : LangSingletonConfig<Season2LogLangConfig> {
		public List<Season2LogInfoSetting> infoSets = new List<Season2LogInfoSetting>();
		public List<Season2ActiveDeptLogInfoSetting> activeDeptInfoSets = new List<Season2ActiveDeptLogInfoSetting>();
		private Dictionary<LogType, Season2LogInfoSetting> _map = new Dictionary<LogType, Season2LogInfoSetting>();
		private Dictionary<string, Season2ActiveDeptLogInfoSetting> _activeDeptMap = new Dictionary<string, Season2ActiveDeptLogInfoSetting>();
		/// <summary>
		/// Clears and refills both maps, so a repeated key keeps the last entry in list order.
		/// </summary>
		protected override void OnInit() {
			_map.Clear();
			foreach (var item in infoSets) {
				_map[item.logType] = item;
			}
			_activeDeptMap.Clear();
			foreach (var item in activeDeptInfoSets) {
				_activeDeptMap[item.deptName] = item;
			}
		}
		/// <summary>
		/// Uses the dictionary indexer, so a log type with no entry throws KeyNotFoundException
		/// instead of returning null; GetActiveDeptInfoSet behaves the same for department names.
		/// </summary>
		public Season2LogInfoSetting GetInfoSet(LogType logType) {
			return _map[logType];
		}
		public Season2ActiveDeptLogInfoSetting GetActiveDeptInfoSet(string deptName) {
			return _activeDeptMap[deptName];
		}



	}
	[System.Serializable]
	public class Season2LogInfoSetting {
		public LogType logType;
		public List<string> desList = new List<string>();
		/// <summary>
		/// An index past the end returns the first description; an empty desList has no fallback
		/// and throws.
		/// </summary>
		public string GetDescription(int index) {
			if (index < desList.Count) {
				return desList[index];
			}
			return desList[0];
		}
	}
}
