/*
 * One card on the game-mode selection screen, set up in the inspector with a mode, sprites and
 * localization keys. It shows exactly one of three child views: the lock view when the mode is not
 * unlocked, otherwise the selected or unselected view by the inherited _isSelect flag. Start fills
 * the fixed texts and sprites once, and OnEnable rebuilds the progress-dependent extra line each
 * time the card is shown. Selecting goes through the Glb<Ui_GameMode> manager before the card
 * marks itself, and ui_btnGo near-pauses the game clock and opens the mode's screen through static
 * Ui_GameMode calls.
 */
using DG.Tweening;
using System;
using UnityEngine;
using CommonCode;

namespace JalmeDex { 
	public class Ui_GameMode_Mode : Ui_GameMode_AMode {

		[SerializeField] eGameMode _mode;
		[SerializeField] Sprite _bgSprite;
		[SerializeField] Sprite _bgLockSprite;
		[SerializeField] string _langName;
		[SerializeField] string _langDesc;
		[SerializeField] string _langRuleTitle;
		[SerializeField] string _langRuleMsg;
		[SerializeField] Ui_GameMode_ModeItem _notSelect;
		[SerializeField] Ui_GameMode_ModeItem _selectItem;
		[SerializeField] Ui_GameMode_ModeItem _lockItem;
		[SerializeField] GameObject _btnOk;
		[SerializeField] Animation _ani;

		/// <summary>
		/// Cached on first use from this object; only the SeasonRace mode reads it, in
		/// GetUnlockState.
		/// </summary>
		SCompet.SCEnterBttTab _scTab;
		SCompet.SCEnterBttTab scTab {
			get {
				if (_scTab == null) {
					_scTab = GetComponent<SCompet.SCEnterBttTab>();
				}
				return _scTab;
			}
		}
		public override string rModeName { get { return _langName; } }
		public override eGameMode rMode {
			get { return _mode; }
		}

		public override GameObject rBtnOk {
			get { return _btnOk; }
		}
		// Start is called before the first frame update
		void Start() {
			Game_SaveLoad.CheckGameModeOldDataConversion();
			_lockItem._bg.sprite = _bgLockSprite;

			_notSelect._bg.sprite = _bgSprite;

			_selectItem._bg.sprite = _bgSprite;

			// The lock view's name is the mode name followed by the formatted unlock text in
			// parentheses, e.g. level 30 goes into the {0} of ui_levelUnlock.
			int level = GetUnlockLevel();
			CommonCode.Ex.textSet(_lockItem._textName, CommonCode.Ex.local(_langName) + "(" + string.Format(CommonCode.Ex.local("ui_levelUnlock"),level) + ")", null);
			TextBestFitExtention.MyBestFit(_lockItem._textName);

			// The lock and unselected descriptions pass LangPack.rFontS as the font, while the
			// name texts and the selected description pass null.
			CommonCode.Ex.textSetLocal(_lockItem._textDesc, _langDesc, CommonCode.LangPack.rFontS);
			TextBestFitExtention.MyBestFit(_lockItem._textDesc);

			CommonCode.Ex.textSetLocal(_notSelect._textName, _langName, null);
			TextBestFitExtention.MyBestFit(_notSelect._textName);


			CommonCode.Ex.textSetLocal(_notSelect._textDesc, _langDesc, CommonCode.LangPack.rFontS);
			TextBestFitExtention.MyBestFit(_notSelect._textDesc);

			CommonCode.Ex.textSetLocal(_selectItem._textName, _langName, null);
			TextBestFitExtention.MyBestFit(_selectItem._textName);

			CommonCode.Ex.textSetLocal(_selectItem._textDesc, _langDesc, null);
			TextBestFitExtention.MyBestFit(_selectItem._textDesc);
		}
		/// <summary>
		/// Rebuilt on every enable, not in Start, because it reflects current progress such as
		/// arena rank, dungeon, depth or tickets.
		/// </summary>
		private void OnEnable() {
			string descEx = GetDescEx();
			CommonCode.Ex.textSetLocal(_notSelect._textDescEx, descEx, null);
			TextBestFitExtention.MyBestFit(_notSelect._textDescEx);
			CommonCode.Ex.textSetLocal(_selectItem._textDescEx, descEx, null);
			TextBestFitExtention.MyBestFit(_selectItem._textDescEx);
		}

		public override void Refresh() {
			// A locked mode shows only the lock view, whatever _isSelect holds.
			if(!GetUnlockState()) {
				_lockItem.gameObject.SetActive(true);
				_notSelect.gameObject.SetActive(false);
				_selectItem.gameObject.SetActive(false);
				return;
			}

			_notSelect.gameObject.SetActive(!_isSelect);
			// The new badge is updated only on the unselected view and only when a badge Image is
			// assigned.
			if(!_isSelect && _notSelect._new) {
				_notSelect._new.gameObject.SetActive(Game_SaveLoad.GetGameModeNewUiState(_mode.ToString()));
			}
			_selectItem.gameObject.SetActive(_isSelect);
			_lockItem.gameObject.SetActive(false);
		}

		/// <summary>
		/// Modes not listed here return false and so always show as locked.
		/// </summary>
		public override bool GetUnlockState() {
			switch (_mode) {
				case eGameMode.Dungeon:
					return Check.isDungeonUnlocked();
				case eGameMode.Arena:
					return Check.isArenaUnlocked();
				case eGameMode.S6:
					return Check.isS6Unlocked();
				case eGameMode.S4:
					return Check.isS4Unlocked();
				case eGameMode.S3:
					return Check.isS3Unlocked();
				case eGameMode.SeasonRace:
					return scTab.CanShow();
				default:
					break;
			}
			return false;
		}

		public string GetDescEx() {
			// The key is built from the enum name, e.g. ui_gameMode_descEx_Arena, and each case
			// fills its {0} with a value in colour e4c326.
			string descEx = CommonCode.Ex.local("ui_gameMode_descEx_" + _mode.ToString());

			switch (_mode) {
				case eGameMode.Arena: {
					descEx = string.Format(descEx, CommonCode.Ex.local(CommonCode.Ex.rich( CommonCode.Ex.local("ui_arenaRank" + Game_SaveLoad.rArenaLv.ToString()), "e4c326")));
					return descEx;
				}
				case eGameMode.Dungeon: {
					descEx = string.Format(descEx, CommonCode.Ex.rich(Vals.Inst.GetDungeonUnlockedName(), "e4c326"));
					return descEx;
				}
				case eGameMode.S6:
					// Shows one more than the stored maximum depth, e.g. maxDepth 4 displays 5.
					descEx = string.Format(descEx, CommonCode.Ex.rich( (Season6.S6Data.Data.maxDepth+1).ToString(), "e4c326"));
					return descEx;
				case eGameMode.S4:
					// The S4 line is empty unless the player has a club, is on the same map as
					// last time and is in battle.
					if(!Season4.Season4Data.Data.HasClub() || !Season4.Season4Data.Data.IsSameToLastMap() || !Season4.Season4Data.Data.IsInBattle()) {
						return "";
					}
					descEx = string.Format(descEx, CommonCode.Ex.rich(Season4.Season4Data.Data.MaximumUnlockArea().ToString(), "e4c326"));
					return descEx;
				case eGameMode.S3:
					// Uses the last boss in the config; the value is the lowest ticket count among
					// bosses linking to it, divided by that boss's cost.
					string bossName = SingletonConfig<Season3.Season3BattleConfig>.instance.bosses[SingletonConfig<Season3.Season3BattleConfig>.instance.bosses.Count - 1]._bossName;
					S3BossDataLevel cost = SingletonConfig<Season3.Season3BattleConfig>.instance.GetBossDataLevel(bossName);
					int canKill = 0;
					foreach (var item in SingletonConfig<Season3.Season3BattleConfig>.instance.bosses) {
						if (item._linkBosses.Contains(bossName)) {
							int numTmp = Season3.Season3Dao.GetBossTicketCount(item._bossName);
							// canKill at 0 counts as not yet set, so the first linked count is
							// taken; e.g. counts 5 then 3 give 3, and with cost 2 the integer
							// division shows 1.
							if (canKill == 0 || canKill > numTmp) {
								canKill = numTmp;
							}
						}
					}
					descEx = string.Format(descEx, CommonCode.Ex.rich((canKill/ cost._cost).ToString(), "e4c326"));
					return descEx;
				default:
					break;
			}
			return "";
		}

		/// <summary>
		/// Dungeon reads its level from the first dungeon entry, the others from _exVals cast to
		/// int; unknown modes give 0.
		/// </summary>
		public int GetUnlockLevel() {
			switch (_mode) {
				case eGameMode.Dungeon:
					return Vals.Inst.getDungeon(0)._unlockOnClearLv;
				case eGameMode.Arena:
					return (int)Vals.Inst._exVals._unlockArenaOnClear; 
				case eGameMode.S6:
					return (int)Vals.Inst._exVals._unlockS6OnClear; 
				case eGameMode.S4:
					return (int)Vals.Inst._exVals._unlockS4OnClear;
				case eGameMode.S3:
					return (int)Vals.Inst._exVals._unlockS3OnClear;
				case eGameMode.SeasonRace:
					return (int)Vals.Inst._exVals._unlockSeasonRaceOnClear; 
				default:
					break;
			}
			return 0;
		}

		public override void ui_btnGo() {
			// A locked mode only shows a tip with its localized name and unlock level and opens
			// nothing.
			if(!GetUnlockState()) {
				int level = GetUnlockLevel();
				Ex.showTip(string.Format(CommonCode.Ex.local("tip_levelUnlock"), CommonCode.Ex.local(_langName), level));
				return;
			}
			// Game time is nearly stopped while DOTween's global scale is set to 1; SeasonRace
			// opens nothing here but still gets this slowdown.
			Time.timeScale = 0.0001f;
			DOTween.timeScale = 1;


			switch (_mode) {
				case eGameMode.Dungeon:
					Ui_GameMode.OpenDungeonUi();
					break;
				case eGameMode.Arena:
					Ui_GameMode.OpenArenaUi();
					break;
				case eGameMode.S6:
					Ui_GameMode.OpenS6Ui();
					break;
				case eGameMode.S4:
					Ui_GameMode.OpenS4Ui();
					break;
				case eGameMode.S3:
					Ui_GameMode.OpenS3Ui();
					break;
				case eGameMode.SeasonRace:
					break;
			}
		}

		public override void btnSelect() {
			if(!GetUnlockState()) {
				int level = GetUnlockLevel();
				Ex.showTip(string.Format(CommonCode.Ex.local("tip_levelUnlock"), CommonCode.Ex.local(_langName), level));
				DOTween.timeScale = 1;
				// Killing earlier tweens first keeps repeated taps from stacking shakes;
				// SetUpdate(true) runs the shake on unscaled time, so it plays even when timeScale
				// is near zero.
				_lockItem.transform.DOKill();
				_lockItem.transform.DOShakePosition(1.0f, 10, 100, 90, false, true).SetUpdate(true);
				return;
			}
			// Already selected: return early, so the manager call and the save write happen only
			// when the selection changes.
			if (_isSelect) return;
			
			// The manager is told first, before this card sets its own flag, and only when an
			// instance exists.
			if (Glb<Ui_GameMode>.hasInst) {
				Glb<Ui_GameMode>.Inst.RefreshSelectState(this);
			}

			_isSelect = true;
			// Clears the stored new flag for this mode, so the badge stays off on later refreshes.
			Game_SaveLoad.SetGameModeNewUiState(_mode.ToString(), false);
			Refresh();
		}

		public void btnRule() {
			// With no manager instance the rule button does nothing.
			if (Glb<Ui_GameMode>.hasInst) {
				Glb<Ui_GameMode>.Inst.ShowRuleView(_langRuleTitle,_langRuleMsg);
			}
		}
	}
}
