/*
 * A mode card that holds two Ui_GameMode_Mode children and forwards every card call to whichever
 * matches the current season competition's mode. nowMode picks it lazily and activates only that
 * child; RefreshShow clears the cache so the next access picks again. The card hides itself while
 * season competitions are locked or none is running by server time.
 */
using System;
using System.Collections;
using UnityEngine;

namespace JalmeDex {

	public class Ui_GameMode_RaceMode : Ui_GameMode_AMode {
		public Ui_GameMode_Mode rogueLike;
		public Ui_GameMode_Mode trial;

		Ui_GameMode_Mode _nowMode;
		SCompet.SCEnterBttTab _scTab;

		public SCompet.SCEnterBttTab scTab {
			get {
				if (_scTab == null) {
					_scTab = nowMode.GetComponent<SCompet.SCEnterBttTab>();
				}
				return _scTab;
			}
		}

		Ui_GameMode_Mode nowMode {
			get {
				if (_nowMode == null) {
					// Known mode strings are RogueLike and Trial; a null competition or any other
					// string falls back to rogueLike.
					DataNet.SeasonCompetEntity compet = NetSeasonRace.rInst.rCurCompet;
					if (compet != null) {
						switch (compet.mode) {
							case "RogueLike":
								_nowMode = rogueLike;
								break;
							case "Trial":
								_nowMode = trial;
								break;
						}
					}
					if (_nowMode == null) {
						_nowMode = rogueLike;
					}
					rogueLike.gameObject.SetActive(rogueLike == _nowMode);
					trial.gameObject.SetActive(trial == _nowMode);
				}
				return _nowMode;
			}
		}

		private void OnEnable() {
			// Reading nowMode activates the matching child before this object may deactivate
			// itself.
			_ = nowMode;
			if (!Check.isSeasonCompetUnlocked()) {
				gameObject.SetActive(false);
				return;
			}
			gameObject.SetActive(IsCompetRunning());
		}

		static bool IsCompetRunning() {
			DataNet.SeasonCompetEntity compet = NetSeasonRace.rInst.rCurCompet;
			if (compet == null) {
				return false;
			}
			// Server time is read as ticks; the strict comparisons treat the exact begin or end
			// moment as not running.
			DateTime now = new DateTime(Game_SaveLoad.rTimeOnServer);
			DateTime begin = DateTime.Parse(compet.beginTime);
			DateTime end = DateTime.Parse(compet.endTime);
			return begin < now && end > now;
		}

		public override eGameMode rMode {
			get { return nowMode.rMode; }
		}

		public override string rModeName {
			get { return nowMode.rModeName; }
		}

		public override GameObject rBtnOk {
			get { return nowMode.rBtnOk; }
		}

		public override void btnSelect() {
			nowMode.btnSelect();
		}

		public override bool GetUnlockState() {
			return nowMode.GetUnlockState();
		}

		public override void Refresh() {
			nowMode.Refresh();
		}

		public override void ui_btnGo() {
			nowMode.ui_btnGo();
		}

		public IEnumerator ReLoad() {
			// -1 means the request is pending, 0 success, 1 failure; after a failure it waits 0.5
			// real seconds and starts again, with no limit on retries.
			int code = -1;
			yield return NetSeasonRace.rInst.GetCompetList(() => { code = 0; }, () => { code = 1; });
			while (code < 0) {
				yield return null;
			}
			if (code == 1) {
				yield return new WaitForSecondsRealtime(0.5f);
				yield return ReLoad();
			} else {
				RefreshShow();
			}
		}

		public void RefreshShow() {
			// Both caches are cleared, nowMode before scTab, so the tab is fetched again from the
			// newly chosen child.
			_nowMode = null;
			_scTab = null;
			scTab.RefreshShow();
			gameObject.SetActive(IsCompetRunning());
		}
	}
}
