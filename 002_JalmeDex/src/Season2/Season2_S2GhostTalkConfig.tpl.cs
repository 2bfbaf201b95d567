/*
 * Localized ghost talk text loaded per language from the GhostTalkLang folder: single lines for
 * leaders and for ghosts, plus grouped lines held in GhostTalkGroupSettting, whose three lists
 * carry no selection logic of their own.
 */
using CommonCode;
using System.Collections.Generic;
using UnityEngine;
namespace Season2 {

	[LangConfigPath("Config_S2/GhostTalkLang/")]
	[CreateAssetMenu(fileName = nameof(Season2GhostTalkConfig), menuName = "Season/" + nameof(Season2GhostTalkConfig))]
	public class Season2GhostTalkConfig : LangSingletonConfig<Season2GhostTalkConfig> {
		public List<string> leaderSingles = new List<string>();
		public List<string> ghostSingles = new List<string>();
		public List<GhostTalkGroupSettting> talkGroups = new List<GhostTalkGroupSettting>();
	}
	[System.Serializable]
	public class GhostTalkGroupSettting {
		public List<string> list1 = new List<string>();
		public List<string> list2 = new List<string>();
		public List<string> list3 = new List<string>();
	}
}
