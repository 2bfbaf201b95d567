/*
 * Holds the season-two battle tuning asset: timing and spawn limits in data, a global weighted
 * monster pool, and per map-level settings that carry their own totem, boss and ghost-level
 * weights. A caller picks the setting for the current map level with GetBattleLvSet and then draws
 * prefabs or a ghost level from it. Every draw sums the weights, rolls Random.Range over that
 * total, and walks the list again until the running sum passes the roll. The ghost-level draw also
 * reads endless-mode progress from Game_SaveLoad and Vals_Season, so its odds change with saved
 * state.
 */
using CommonCode;
using FENNERA;
using JalmeDex;
using System.Collections.Generic;
using UnityEngine;

namespace Season2 {
	[ConfigPath("Config_S2/" + nameof(Season2BattleConfig))]
	[CreateAssetMenu(fileName = nameof(Season2BattleConfig), menuName = "Season/"+ nameof(Season2BattleConfig))]
	public class Season2BattleConfig : SingletonConfig<Season2BattleConfig> {
		/// <summary>
		/// Loads the prefab through ResLoader on every get; this class keeps no reference to the
		/// result.
		/// </summary>
		public GhostCageGroup ghostCageGroup {
			get {
				return ResLoader.Load<GhostCageGroup>("Prefabs_S2/cageGroup");
			}
		}
		[System.Serializable]
		public class Season2BattleConfigData {
			public float battleReadyTime;
			public float battleTotalTime = 120;
			public float cagePercent = 100;
			public float monsterWaveInterval = 10;
			public int maxMonster = 20;
			public float bossPercet = 20;
		}
		[System.Serializable]
		public class MonsterWeigthDomain {
			public RefGameObject monRef = new RefGameObject();
			public float weight = 1;
		}
		public Season2BattleConfigData data = new Season2BattleConfigData();
		// 按地图区域刷新的设置
		[System.Serializable]
		public class S2BattleLvSetting {
			public int minMapLv = 201;// 地图区域等级范围
			public int maxMapLv = 300;
			public int totemCount = 1;
			public List<MonsterWeigthDomain> totems = new List<MonsterWeigthDomain>();
			public List<MonsterWeigthDomain> bosses = new List<MonsterWeigthDomain>();
			[Header("各等级幽灵权重")]
			public List<float> ghostLvWeights = new List<float> { 1,1,1,1,1,1};
			/// <summary>
			/// Picks a ghost level from 1 to ghostLvWeights.Count by weight. The sixth weight
			/// (index 5) is multiplied by 1 plus the special-ghost add rate, but only once the
			/// saved endless record level has reached the minimum level of the SpecialGhost mod;
			/// below that the rate stays 0. Example: six weights of 1 and a rate of 0.5 give a
			/// total of 6.5, so a roll of 5.2 first passes the running sum at index 5 and returns
			/// level 6.
			/// </summary>
			public int RandomGhostLv(out bool special) {
				var nowEndlessRecordLevel = Game_SaveLoad.rwEndlessRecordLevel;
				var specailGhostLv = Vals_Season.Inst.endlessModSet.GetMinLv(EndlessEventMod.SpecialGhost);
				float specailGhostRate = 0;
				if (nowEndlessRecordLevel >= specailGhostLv) {
					specailGhostRate = Game_SaveLoad.GetEndlessEventModeAddRate(EndlessEventMod.SpecialGhost);
				}


				special = false;
				// Stays 1 when no running sum exceeds the roll, for example when every weight is
				// zero.
				int randomLv = 1;
				float allWeiths = 0;
				for (int i = 0; i < ghostLvWeights.Count; i++) {
					if (i == 5) {
						allWeiths += ghostLvWeights[i] *(1+ specailGhostRate);
					}
					else {
						allWeiths += ghostLvWeights[i];
					}
				}
				var randomWeight = Random.Range(0, allWeiths);
				float tempWeights = 0;
				// Must apply the same index-5 boost as the first loop, or the running sums would
				// not end at the total the roll was drawn from.
				for (int i = 0; i < ghostLvWeights.Count; i++) {
					if (i == 5) {
						tempWeights += ghostLvWeights[i] * (1 + specailGhostRate);
					} else {
						tempWeights += ghostLvWeights[i];
					}
					if (randomWeight < tempWeights) {
						randomLv = i + 1;
						break;
					}
				}
				// special marks a pick of the last listed level, which is level 6 only when the
				// list holds exactly six weights.
				if (randomLv == ghostLvWeights.Count) {
					special = true;
				}

				return randomLv;
			}
			/// <summary>
			/// Weighted pick of a totem prefab from its loaded reference. Example: weights 1 and 3
			/// give a total of 4, and a roll of 2.5 first passes the running sum at the second
			/// entry. The chosen prefab is expected to carry a GhostTotem component.
			/// </summary>
			public GhostTotem RandomOneTotemPre() {
				GameObject monPre = null;
				float allWeights = 0;
				foreach (var monset in totems) {
					allWeights += monset.weight;
				}
				var randomWeight = Random.Range(0, allWeights);
				float tempWeights = 0;
				for (int i = 0; i < totems.Count; i++) {
					tempWeights += totems[i].weight;
					if (randomWeight < tempWeights) {
						monPre = totems[i].monRef.loaded;
						break;
					}
				}
				return monPre.GetComponent<GhostTotem>();
			}
			/// <summary>
			/// Same weighted walk over bosses; returns null when no entry is hit, such as with an
			/// empty list.
			/// </summary>
			public GameObject RandomBossPre() {
				GameObject monPre = null;
				float allWeights = 0;
				foreach (var monset in bosses) {
					allWeights += monset.weight;
				}
				var randomWeight = Random.Range(0, allWeights);
				float tempWeights = 0;
				for (int i = 0; i < bosses.Count; i++) {
					tempWeights += bosses[i].weight;
					if (randomWeight < tempWeights) {
						monPre = bosses[i].monRef.loaded;
						break;
					}
				}
				return monPre;
			}
		}
		public List<MonsterWeigthDomain> monsters = new List<MonsterWeigthDomain>();
		public List<S2BattleLvSetting> mapLvs = new List<S2BattleLvSetting>();
		

		/// <summary>
		/// Returns the first setting whose inclusive minMapLv to maxMapLv range holds mapLv, so
		/// overlapping ranges resolve by list order. Example: ranges 201-300 and 301-400 with mapLv
		/// 450 match nothing and fall back to the last entry; the result is null only when mapLvs
		/// is empty.
		/// </summary>
		public S2BattleLvSetting GetBattleLvSet(int mapLv) {
			S2BattleLvSetting result = null;
			for (int i = 0; i < mapLvs.Count; i++) {
				var item = mapLvs[i];
				if (item.minMapLv <= mapLv && item.maxMapLv >= mapLv) {
					result = item;
					break;
				}
			}
			if (result == null && mapLvs.Count > 0) {
				result = mapLvs[mapLvs.Count - 1];
			}
			return result;
		}
		/// <summary>
		/// Weighted pick from the global monsters pool, independent of map level; null when the
		/// pool is empty or all weights are zero.
		/// </summary>
		public GameObject RandomMonsterPre() {
			GameObject monPre = null;
			float allWeights = 0;
			foreach (var monset in monsters) {
				allWeights += monset.weight;
			}
			var randomWeight = Random.Range(0, allWeights);
			float tempWeights = 0;
			for (int i = 0; i < monsters.Count; i++) {
				tempWeights += monsters[i].weight;
				if (randomWeight < tempWeights) {
					monPre = monsters[i].monRef.loaded;
					break;
				}
			}
			return monPre;
		}
	}
}
