/*
 * Drives the top tab bar that switches between the dungeon, arena and season screens (S3, S4, S6).
 * Selecting a tab first switches off every object in _btnList and stores the new _tabIndex. It
 * then calls all five Refresh methods, and each of them turns on exactly one state object for its
 * tab: selected, unselected, locked, or the variant shown until that tab's guide flag is set. The
 * tab's screen is then opened, and the button handlers also fire _bttClickEvent. Enabling the bar
 * turns camera culling off and may preload the arena map; disabling it turns culling back on,
 * releases the season canvases and schedules an asset unload.
 */
namespace JalmeDex
{
	using CommonCode;
	using DG.Tweening;
	using Season2;
	using Season3;
	using Season4;
	using Season6;
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public class Ui_TopNavBar_Dungeon : Ui_Generic
	{
		/// <summary>
		/// Reads the shared Glb slot that onInit fills with this instance.
		/// </summary>
		public static Ui_TopNavBar_Dungeon Inst => Glb<Ui_TopNavBar_Dungeon>.Inst;

		[SerializeField]
		private GameObject _btnDungeon;
		[SerializeField]
		private GameObject _btnDungeonUnSel;
		[SerializeField]
		private GameObject _btnArena;
		[SerializeField]
		private GameObject _btnArenaUnSel;
		[SerializeField]
		private GameObject _btnArenaLocked;
		[SerializeField]
		private GameObject _btnArenaunlock;

		[SerializeField]
		private GameObject _btnSeason;
		[SerializeField]
		private GameObject _btnSeasonUnSel;
		[SerializeField]
		private GameObject _btnSeasonLocked;
		[SerializeField]
		private GameObject _btnSeasonLock;
		[SerializeField]
		private GameObject _btnS4;
		[SerializeField]
		private GameObject _btnS4UnSel;
		[SerializeField]
		private GameObject _btnS4Locked;
		[SerializeField]
		private GameObject _btnS4Lock;
		[SerializeField]
		private GameObject _btnS6;
		[SerializeField]
		public GameObject _btnS6UnSel;
		[SerializeField]
		private GameObject _btnS6Locked;
		[SerializeField]
		private GameObject _btnS6Lock;

		/// <summary>
		/// Holds every state object of every tab. It is only used to switch them all off before the
		/// Refresh methods turn the right ones back on.
		/// </summary>
		private List<GameObject> _btnList = new List<GameObject>();
		/// <summary>
		/// Tab codes compared by the Refresh methods: 0 dungeon, 1 arena, 2 S3, 3 S4, 6 S6.
		/// </summary>
		private int _tabIndex = 0;
		/// <summary>
		/// Subscribers run when a tab button is pressed. They are dropped in OnDisable, so they
		/// must be added again after each enable.
		/// </summary>
		public Action _bttClickEvent;

		protected override void onInit()
		{
			Glb<Ui_TopNavBar_Dungeon>.Inst = this;
			this._btnList.Add(this._btnDungeon);
			this._btnList.Add(this._btnDungeonUnSel);
			this._btnList.Add(this._btnArena);
			this._btnList.Add(this._btnArenaUnSel);
			this._btnList.Add(this._btnArenaLocked);
			this._btnList.Add(this._btnArenaunlock);
			this._btnList.Add(this._btnSeason);
			this._btnList.Add(this._btnSeasonUnSel);
			this._btnList.Add(this._btnSeasonLocked);
			this._btnList.Add(this._btnSeasonLock);
			this._btnList.Add(this._btnS4);
			this._btnList.Add(this._btnS4UnSel);
			this._btnList.Add(this._btnS4Locked);
			this._btnList.Add(this._btnS4Lock);
			this._btnList.Add(this._btnS6);
			this._btnList.Add(this._btnS6UnSel);
			this._btnList.Add(this._btnS6Locked);
			this._btnList.Add(this._btnS6Lock);
		}

		/// <summary>
		/// Stays false until the first OnEnable completes, so the arena preload below is skipped on
		/// the very first enable.
		/// </summary>
		private bool _isRealOpen;

		private void OnEnable()
		{
			// Culling stays off while the bar is visible; OnDisable switches it back on.
			Glb<Game_CamMgr>.Inst.setCull(false);
			// If the season became unlocked while the locked variant is still showing, swap it for
			// the unselected or hinted variant, chosen by the "_hint_unlockSeason" guide flag.
			if (Check.isSeasonUnlocked() && this._btnSeasonLocked.activeInHierarchy) {
				Ex_GameObject.to(this._btnSeasonLocked, false);
				if (Game_SaveLoad.isGuideComplete("_hint_unlockSeason", false)) {
					Ex_GameObject.to(this._btnSeasonUnSel, true);
					Ex_GameObject.to(this._btnSeasonLock, false);
				} else {
					Ex_GameObject.to(this._btnSeasonLock, true);
					Ex_GameObject.to(this._btnSeasonUnSel, false);
				}
			}
			if (this._isRealOpen && Game_SaveLoad.rwNeedPreReload) {
				var ui = Glb.glbInst(Vals.Inst._ui_refs._uiArena.loaded).GetComponent<Ui_Arena>();
				if (ui != null) {
					ui.preLoadArenaMap();
				}
			}
			this._isRealOpen = true;
		}

		private void OnDisable()
		{
			// Guarded because the camera manager may already be gone when this object is disabled.
			if (Glb<Game_CamMgr>.hasInst) {
				Glb<Game_CamMgr>.Inst.setCull(true);
			}
			// During application quit only culling is restored; nothing else is released or
			// scheduled.
			if (Glb._isQuiting) {
				return;
			}
			// Clears the shared interrupt callback and this bar's click subscribers, so neither
			// outlives the bar.
			Ui_Generic._opOnInterrupt = null;
			this._bttClickEvent = null;
			Season4Canvas.Release();
			S6Canvas.Release();
			Season3Canvas.Release();
			try {
				// Invoke's delay runs in scaled time, so when it fires depends on Time.timeScale
				// at that moment.
				base.Invoke("ReleaseResources", 1f);
			} catch {
			}
		}

		private void ReleaseResources()
		{
			Resources.UnloadUnusedAssets();
		}

		public void ui_btnDungeon()
		{
			// Needed because the Refresh methods only activate objects; without this loop the
			// previous tab's state objects would stay visible.
			foreach (GameObject btn in this._btnList) {
				Ex_GameObject.to(btn, false);
			}
			this._tabIndex = 0;
			this.RefreshDungeon();
			this.RefreshArenaBtt();
			this.RefreshS3Btt();
			this.RefreshS4Btt();
			this.RefreshS6Btt();
			// Game time is scaled almost to a stop, while DOTween's global scale is set back to 1.
			Time.timeScale = 0.0001f;
			DOTween.timeScale = 1f;
			Game_CamMgr rInst = Glb<Game_CamMgr>.Inst;
			if (rInst != null) {
				rInst.setCull(false);
				rInst.enabled = true;
			}
			// Subscribers run before the dungeon screen object is activated.
			this._bttClickEvent?.Invoke();
			Glb.glbInst(Vals.Inst._ui_refs._uiDungeon.loaded).SetActive(true);
		}

		public void ui_btnArena()
		{
			foreach (GameObject btn in this._btnList) {
				Ex_GameObject.to(btn, false);
			}
			this._tabIndex = 1;
			this.RefreshDungeon();
			this.RefreshArenaBtt();
			this.RefreshS3Btt();
			this.RefreshS4Btt();
			this.RefreshS6Btt();
			Time.timeScale = 0.0001f;
			DOTween.timeScale = 1f;
			Game_CamMgr rInst = Glb<Game_CamMgr>.Inst;
			if (rInst != null) {
				rInst.setCull(false);
				rInst.enabled = true;
			}
			this._bttClickEvent?.Invoke();
			// The map is regenerated behind a loading lock when it is out of date or the arena
			// content is shorter than 100 units.
			if (Check.isArenaMapOutOfDate() || Glb.glbInst(Vals.Inst._ui_refs._uiArena.loaded).GetComponent<Ui_Arena>().getContentHeigh() < 100f) {
				// The message key ends with the level being generated. For example, an out-of-date
				// map at rArenaLv 5 gives "ui_arena_msgGenMap5"; otherwise rwArenaMapLv is used.
				Game_GlbFunc.screenLock(
					$"ui_arena_msgGenMap{(Check.isArenaMapOutOfDate() ? Game_SaveLoad.rArenaLv : Game_SaveLoad.rwArenaMapLv)}",
					true,
					eScreenLock.msgBlink,
					"uiFx_arenaLoading",
					() => {
						// The arena screen is only activated once the screen lock's callback runs.
						Ex_GameObject.to(Glb.glbInst(Vals.Inst._ui_refs._uiArena.loaded), true);
					});
			} else {
				Ex_GameObject.to(Glb.glbInst(Vals.Inst._ui_refs._uiArena.loaded), true);
			}
		}

		public void ui_btnArenaLocked()
		{
			// Fills the localized tip with the clear count needed to unlock the arena.
			Ex.showTip(string.Format(Ex.local("tip_unlockArenaLevel"), Vals.Inst._exVals._unlockArenaOnClear), Color.yellow, true, false, default(Color));
		}

		public void ui_btnS3()
		{
			// While S3 is locked, pressing the button does nothing at all.
			if (Check.isS3Unlocked()) {
				foreach (GameObject btn in this._btnList) {
					Ex_GameObject.to(btn, false);
				}
				this._tabIndex = 2;
				this.RefreshDungeon();
				this.RefreshArenaBtt();
				this.RefreshS3Btt();
				this.RefreshS4Btt();
				this.RefreshS6Btt();
				this.ui_openUiS3(delegate () {
					this._bttClickEvent?.Invoke();
				});
			}
		}

		public void ui_btnS6()
		{
			if (Check.isS6Unlocked()) {
				foreach (GameObject btn in this._btnList) {
					Ex_GameObject.to(btn, false);
				}
				// S6 uses tab code 6, not 4; RefreshS6Btt compares against the same value.
				this._tabIndex = 6;
				this.RefreshDungeon();
				this.RefreshArenaBtt();
				this.RefreshS3Btt();
				this.RefreshS4Btt();
				this.RefreshS6Btt();
				this.ui_openUiS6(delegate () {
					this._bttClickEvent?.Invoke();
				});
			}
		}

		public void ui_btnS4()
		{
			if (Check.isS4Unlocked()) {
				foreach (GameObject btn in this._btnList) {
					Ex_GameObject.to(btn, false);
				}
				this._tabIndex = 3;
				this.RefreshDungeon();
				this.RefreshArenaBtt();
				this.RefreshS3Btt();
				this.RefreshS4Btt();
				this.RefreshS6Btt();
				this.ui_openUiS4(delegate () {
					this._bttClickEvent?.Invoke();
				});
			}
		}

		private void RefreshDungeon()
		{
			// Each Refresh activates one object and never deactivates any, so it relies on the
			// list having been cleared first.
			if (this._tabIndex == 0) {
				Ex_GameObject.to(this._btnDungeon, true);
			} else {
				Ex_GameObject.to(this._btnDungeonUnSel, true);
			}
		}

		private void RefreshArenaBtt()
		{
			if (this._tabIndex == 1) {
				Ex_GameObject.to(this._btnArena, true);
				// Opening the arena marks its guide flag, so from then on it shows the plain
				// unselected variant instead of _btnArenaunlock.
				if (!Game_SaveLoad.isGuideComplete("_guide_arena", false)) {
					Game_SaveLoad.setGuideComplete("_guide_arena");
				}
			} else if (Check.isArenaUnlocked()) {
				if (Game_SaveLoad.isGuideComplete("_guide_arena", false)) {
					Ex_GameObject.to(this._btnArenaUnSel, true);
				} else {
					Ex_GameObject.to(this._btnArenaunlock, true);
				}
			} else {
				Ex_GameObject.to(this._btnArenaLocked, true);
			}
		}

		private void RefreshS3Btt()
		{
			// Same pattern as the arena, keyed on "_hint_unlockS3". Note that OnEnable's swap uses
			// "_hint_unlockSeason" for these same objects.
			if (this._tabIndex == 2) {
				Ex_GameObject.to(this._btnSeason, true);
				if (!Game_SaveLoad.isGuideComplete("_hint_unlockS3", false)) {
					Game_SaveLoad.setGuideComplete("_hint_unlockS3");
				}
			} else if (Check.isS3Unlocked()) {
				if (Game_SaveLoad.isGuideComplete("_hint_unlockS3", false)) {
					Ex_GameObject.to(this._btnSeasonUnSel, true);
				} else {
					Ex_GameObject.to(this._btnSeasonLock, true);
				}
			} else {
				Ex_GameObject.to(this._btnSeasonLocked, true);
			}
		}

		private void RefreshS4Btt()
		{
			if (this._tabIndex == 3) {
				Ex_GameObject.to(this._btnS4, true);
				if (!Game_SaveLoad.isGuideComplete("_hint_unlockS4", false)) {
					Game_SaveLoad.setGuideComplete("_hint_unlockS4");
				}
			} else if (Check.isS4Unlocked()) {
				if (Game_SaveLoad.isGuideComplete("_hint_unlockS4", false)) {
					Ex_GameObject.to(this._btnS4UnSel, true);
				} else {
					Ex_GameObject.to(this._btnS4Lock, true);
				}
			} else {
				Ex_GameObject.to(this._btnS4Locked, true);
			}
		}

		private void RefreshS6Btt()
		{
			if (this._tabIndex == 6) {
				Ex_GameObject.to(this._btnS6, true);
				if (!Game_SaveLoad.isGuideComplete("_hint_unlockS6", false)) {
					Game_SaveLoad.setGuideComplete("_hint_unlockS6");
				}
			} else if (Check.isS6Unlocked()) {
				if (Game_SaveLoad.isGuideComplete("_hint_unlockS6", false)) {
					Ex_GameObject.to(this._btnS6UnSel, true);
				} else {
					Ex_GameObject.to(this._btnS6Lock, true);
				}
			} else {
				Ex_GameObject.to(this._btnS6Locked, true);
			}
		}

		public void ui_openUiS3(Action onFinish = null)
		{
			// The callback runs before the S3 canvas is shown.
			if (onFinish != null) {
				onFinish();
			}
			Season3Canvas.instance.Show();
			AComCanvas<BossInfoCanvas>.instance.Init();
		}

		public void ui_openUiS4(Action onFinish = null)
		{
			// When the Season4 config singleton has no instance yet, the canvas is shown inside a
			// loading screen lock, and the lock is released right after Show.
			if (SingletonConfig<Season4Config>.IsNullInstance()) {
				Game_GlbFunc.screenLock("ui_loading", true, eScreenLock.msgBlink, "uiFx_seasonLoading", delegate () {
					onFinish?.Invoke();
					Season4Canvas.instance.Show();
					Game_GlbFunc.screenLock("ui_loading", false, eScreenLock.msgBlink, "", null);
				});
			} else {
				onFinish?.Invoke();
				Season4Canvas.instance.Show();
			}
		}

		public void DirectOpenUIS4()
		{
			foreach (GameObject btn in this._btnList) {
				Ex_GameObject.to(btn, false);
			}
			this._tabIndex = 3;
			this.RefreshDungeon();
			this.RefreshArenaBtt();
			this.RefreshS3Btt();
			this.RefreshS4Btt();
			this.RefreshS6Btt();
			// Unlike ui_btnS4, this activates the bar itself, skips the unlock check and fires no
			// click event.
			base.gameObject.SetActive(true);
			this.ui_openUiS4(null);
		}

		public void ui_btnSeasonLocked()
		{
			Ex.showTip(string.Format(Ex.local("tip_unlockSeasonLevel"), Vals.Inst._exVals._unlockS3OnClear), Color.yellow, true, false, default(Color));
		}

		public void ui_btnS4Locked()
		{
			// Both the S4 tip and the S6 tip use _unlockSeasonOnClear; the S3 tip uses
			// _unlockS3OnClear.
			Ex.showTip(string.Format(Ex.local("tip_unlockS4Level"), Vals.Inst._exVals._unlockSeasonOnClear), Color.yellow, true, false, default(Color));
		}

		public void ui_openUiS6(Action onFinish = null)
		{
			// Before S6 opens, the dungeon UI is destroyed, the arena is hidden, the S3 and S4
			// canvases are destroyed and SeasonUI is hidden.
			if (Glb<Ui_Dungeon>.Inst != null) {
				UnityEngine.Object.Destroy(Glb<Ui_Dungeon>.Inst.gameObject);
			}
			if (Glb<Ui_Arena>.Inst != null) {
				Ex_GameObject.to(Glb<Ui_Arena>.Inst.gameObject, false);
			}
			Season3Canvas.DestroyIfNotNull();
			Season4Canvas.DestroyIfNotNull();
			if (Glb<Season.SeasonUI>.hasInst) {
				Glb<Season.SeasonUI>.Inst.gameObject.SetActive(false);
			}
			if (onFinish != null) {
				onFinish();
			}
			S6Canvas.instance.Show();
		}

		public void DirectOpenUIS6()
		{
			foreach (GameObject btn in this._btnList) {
				Ex_GameObject.to(btn, false);
			}
			this._tabIndex = 6;
			this.RefreshDungeon();
			this.RefreshArenaBtt();
			this.RefreshS3Btt();
			this.RefreshS4Btt();
			this.RefreshS6Btt();
			base.gameObject.SetActive(true);
			this.ui_openUiS6(null);
		}

		public void ui_btnS6Locked()
		{
			Ex.showTip(string.Format(Ex.local("tip_unlockS6Level"), Vals.Inst._exVals._unlockSeasonOnClear), Color.yellow, true, false, default(Color));
		}

		/// <summary>
		/// Empty override, so the base destroy behaviour does not run for this bar.
		/// </summary>
		public override void ui_destroy()
		{
		}
	}
}
