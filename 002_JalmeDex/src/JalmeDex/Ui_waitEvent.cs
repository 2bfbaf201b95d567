/*
 * A waiting overlay that fades in, can offer a button after a delay, and destroys itself after
 * fading out. Show stores the texts and callbacks and restarts coShow; Hide fades the overlay out,
 * then coHide runs the close callback and destroys the object.
 */
namespace JalmeDex {
	using CommonCode;
	using System;
	using System.Collections;
	using UnityEngine;
	using UnityEngine.UI;

	public class Ui_waitEvent : MonoBehaviour {
		[SerializeField]
		private GameObject _bg;
		[SerializeField]
		private Text _waitMsg;
		[SerializeField]
		private Text _btnMsg;
		[SerializeField]
		private Button _btn;

		private float _time = 0.5f;
		private bool _isShowBtn = true;
		private bool _isClickBtnHide = true;
		private float _showBtnTime = 30f;
		private Action _onClose;
		private Action _onBtn;
		private bool _isShow;

		public void Show(string waitMsg, string btnMsg, bool isShowBtn = true, bool isClickBtnHide = true, float showBtnTime = 30f, Action onClose = null, Action onBtn = null) {
			Glb<Ui_waitEvent>.Inst = this;
			this._isShow = true;
			Ex.textSetLocal(this._waitMsg, waitMsg, LangPack.rFontS);
			Ex.textSetLocal(this._btnMsg, btnMsg, LangPack.rFontS);
			this._onClose = onClose;
			this._onBtn = onBtn;
			this._isShowBtn = isShowBtn;
			this._isClickBtnHide = isClickBtnHide;
			this._showBtnTime = showBtnTime;
			this._btn.gameObject.SetActive(false);
			this._bg.SetActive(false);
			// _isShow was just set, so any running coroutine is always stopped; a repeated Show
			// restarts the fade and the button timer.
			if (this._isShow) {
				base.StopAllCoroutines();
			}
			base.StartCoroutine(this.coShow());
		}

		private IEnumerator coShow() {
			// Waits one frame before showing the background.
			yield return null;
			this._bg.SetActive(true);
			CanvasGroup group = base.gameObject.GetComponent<CanvasGroup>();
			group.alpha = 0.0f;
			CommonCode.Ex.fromTo(0.0f, 1f, (val) => {
				// Unity's overloaded null check is true after destruction, so the fade stops
				// touching a destroyed overlay.
				if (this == null) {
					return;
				}
				group.alpha = val;
			}, 0.4f, null, null);
			// Counted in real seconds, so the button delay is unaffected by Time.timeScale.
			yield return new WaitForSecondsRealtime(this._showBtnTime);
			if (this._isShowBtn) {
				this._btn.gameObject.SetActive(true);
			}
		}

		public void Hide(Action onClose = null) {
			// Replaces the callback stored by Show; calling Hide(null) means no close callback
			// runs.
			this._onClose = onClose;
			CanvasGroup group = base.gameObject.GetComponent<CanvasGroup>();
			CommonCode.Ex.fromTo(1f, 0.0f, (val) => {
				if (this == null) {
					return;
				}
				group.alpha = val;
			}, 0.6f, null, this.coHide);
		}

		private void coHide() {
			if (this._onClose != null) {
				this._onClose();
			}
			this._isShow = false;
			Glb<Ui_waitEvent>.Inst = null;
			// The object may already be destroyed by the time the fade finishes.
			if (this && base.gameObject) {
				UnityEngine.Object.Destroy(base.gameObject);
			}
		}

		public void ui_btn_OnClickBtn() {
			// Presses are ignored while the shared "btn" lock is held.
			if (Ex.isLocked("btn", 1f, false)) {
				return;
			}
			if (this._onBtn != null) {
				this._onBtn();
			}
			if (this._isClickBtnHide) {
				this.Hide(null);
			}
		}
	}
}
