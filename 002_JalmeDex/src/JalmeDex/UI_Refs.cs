/*
 * A serializable set of inspector-assigned references: panels, dialogs, item description popups by
 * context, perk category parts, one effect, a base RectTransform and a keyed array. It has no
 * methods, so the code that reads these fields decides when each entry is used.
 */
using CommonCode;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex {
	/// <summary>
	/// Serializable lets Unity save and edit these fields when an instance is a field of a
	/// component or asset.
	/// </summary>
	[Serializable]
	public class UI_Refs {
		/// <summary>
		/// Unity stores serialized values by field name, so renaming any field here drops its
		/// assigned reference unless the old name is mapped.
		/// </summary>
		public RefGameObject _uiLevelLoading;
		public RefGameObject _uiCgMode;
		public RefGameObject _uiTopNavBar;
		public RefGameObject _uiBackpack;
		public RefGameObject _uiEquipChange;
		public RefGameObject _uiPlayerProps;
		public RefGameObject _uiForge;
		public RefGameObject _uiPerks;
		/// <summary>
		/// Item description popups come in variants per context, marked by the _SmeltEnd and _Shop
		/// suffixes, next to a plain one per item kind.
		/// </summary>
		public RefGameObject _uiDesc_ItemEquip;
		public RefGameObject _uiDesc_ItemEquip_SmeltEnd;
		public RefGameObject _uiDesc_ItemEquip_Shop;
		public RefGameObject _uiDesc_ItemRune;
		public RefGameObject _uiDesc_ItemRune_SmeltEnd;
		public RefGameObject _uiDesc_ItemRune_Shop;
		public RefGameObject _uiDesc_ItemBook;
		public RefGameObject _uiDesc_ItemBook_Shop;
		public RefGameObject _uiDesc_ItemGood;
		public RefGameObject _uiOnBossKilled;
		public RefGameObject _uiOnPlayerKilled;
		public RefGameObject _uiOnPlayerKilled_Endless;
		public RefGameObject _uiOnVipReach;
		public RefGameObject _uiBossTreasure;
		public RefGameObject _uiOfflineRes;
		public RefGameObject _uiMsgBox;
		public RefGameObject _uiMsgBox2;
		public RefGameObject _uiMsgBox_TimeLeft;
		public RefGameObject _uiGiftBox;
		public RefGameObject _uiPopInfo;
		public RefGameObject _uiDungeon;
		public RefGameObject _uiArena;
		public RefGameObject _uiArenaReadyBattle;
		public RefGameObject _uiArenaEndBattle;
		public RefGameObject _uiShop;
		/// <summary>
		/// The only plain RectTransform in the set; every other entry is a RefGameObject or the
		/// keyed array.
		/// </summary>
		public RectTransform _baseUiGO;
		public RefGameObject _uiPerksCategoryItem;
		public RefGameObject _uiPerksCategoryLine;
		public RefGameObject _uiPerksCategoryLineThick;
		public KeyRefGameObj[] _uiPerksCategoryArray;

		/// <summary>
		/// The only entry named as an effect (_fx_) rather than a UI panel.
		/// </summary>
		public RefGameObject _fx_telPort_endless;
		public RefGameObject _uiHandbook;
		public RefGameObject _uiMagicBook;
		public RefGameObject _uiSeasonAward;
		public RefGameObject _uiWaitEvent;
		public RefGameObject _uiReviewGuide;
		public RefGameObject _uiRogueLikeBossTreasure;
		public RefGameObject _uiSeasonRaceNickName;
		public RefGameObject _uiSeasonRaceBox;
		public RefGameObject _uiChangeRole;
		public RefGameObject _uiSeasonRaceReward;
		public RefGameObject _uiRevive;
		public RefGameObject _uiAnnouncement;
		public RefGameObject _uiGameActivity;
		public RefGameObject _uiTask;
		public RefGameObject _uiAreaGuide;
		public RefGameObject _uINovicesReward;
		public RefGameObject _uiRrightAge;
		public RefGameObject _uiAccountChange;
		public RefGameObject _uiAccountSwitch;
		public RefGameObject _uiSeasonReturnBox;
		public RefGameObject _uiAccountChangeMail;
		public RefGameObject _uiMsgBox_PrivacyPolicy;
		public RefGameObject _uiGameMode;
		public RefGameObject _uiMultipleRewardCanvas;
		public RefGameObject _uiMenu;
		public RefGameObject _uiBDRecommendation;
	}
}
