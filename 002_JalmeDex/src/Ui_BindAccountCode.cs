/*
 * A popup where the player enters an account code and binds the current client to it, after which
 * the game reloads. A valid code has nine characters, and its first letter, in any case, selects a
 * server zone. If that zone matches the last one used, a confirm box sends the code to the server.
 * On success the client logs out, deletes player prefs, stores the zone and reloads. If the zone
 * differs, confirming instead caches the code, stores the new zone and reloads without a server
 * call. The hint area shows a help window only while it is pressed.
 */
using System;
using CommonCode;
using JalmeDex;
using Shimmer;
using Shimmer.UI;
using UnityEngine;
using UnityEngine.UI;

[UIAttribute("")]
public class Ui_BindAccountCode : Ui_Generic {
	public override void InitView() {
		//don't add shortcut code!
		Glb<Ui_BindAccountCode>.Inst = this;

		this.RectTransformbtnHint = this.UIPrefab.GetCustomComponent<RectTransform>(0);
		this.RectTransformpopWindows = this.UIPrefab.GetCustomComponent<RectTransform>(1);
		this.Buttonshadow = this.UIPrefab.GetAutoComponent<Button>(0);
		this.InputFieldInput_accountCode = this.UIPrefab.GetAutoComponent<InputField>(1);
		this.ButtonbtnOk = this.UIPrefab.GetAutoComponent<Button>(2);
		this.Buttonbtn_cancel = this.UIPrefab.GetAutoComponent<Button>(3);
		this.TextInputAccountCode_placeholder = this.UIPrefab.GetAutoComponent<Text>(4);
		this.TextInputAccountCode_msg = this.UIPrefab.GetAutoComponent<Text>(5);
		this.Texttitle = this.UIPrefab.GetAutoComponent<Text>(6);

		TouchHelper.OnClick(this.Buttonshadow, this.onClick_shadow);
		TouchHelper.OnClick(this.ButtonbtnOk, this.onClick_btnOk);
		TouchHelper.OnClick(this.Buttonbtn_cancel, this.onClick_btn_cancel);
	}

	public override void exInit(params object[] val) {
		base.exInit(val);

		// Registers Hide for this view with the save system; ui_destroy removes the entry.
		Game_SaveLoad.addUIItem(this.gameObject, Hide);

		// For this version type the menu input is disabled while the popup is open, and ui_destroy
		// enables it again.
		if (Vals.Inst._versionType._curVersion == versionType.WX) {
			if (Glb<Ui_Menu>.hasInst) {
				Glb<Ui_Menu>.Inst.MenuUIInput?.Disable();
			}
		}

		this.RectTransformpopWindows.gameObject.SetActive(false);

		// A code cached by the zone-switch branch is filled back in here, so after that reload the
		// field starts with the same code.
		if (Game_SaveLoad.rwBindAccountCodeCache.isNotNull()) {
			this.InputFieldInput_accountCode.text = Game_SaveLoad.rwBindAccountCodeCache;
		}

		TouchHelper.OnDown(this.RectTransformbtnHint.gameObject,
			delegate(GameObject obj, UnityEngine.EventSystems.PointerEventData eventData, object userData) {
				this.RectTransformpopWindows.gameObject.SetActive(true);
				return false;
			});

		TouchHelper.OnUp(this.RectTransformbtnHint.gameObject,
			delegate(GameObject obj, UnityEngine.EventSystems.PointerEventData eventdata, object userdata) {
				this.RectTransformpopWindows.gameObject.SetActive(false);
				return false;
			});
	}
	public override void ui_close()
    {
        base.ui_close();
    }

	/// <summary>
	/// Undoes exInit: clears the Glb instance, re-enables menu input for the same version type and
	/// unregisters from the save system.
	/// </summary>
	public override void ui_destroy() {
		Glb<Ui_BindAccountCode>.Inst = null;
		if (Vals.Inst._versionType._curVersion == versionType.WX) {
			if (Glb<Ui_Menu>.hasInst) {
				Glb<Ui_Menu>.Inst.MenuUIInput?.Enable();
			}
		}

		Game_SaveLoad.removeUIItem(this.gameObject);
	}

	public bool onClick_shadow(GameObject obj, UnityEngine.EventSystems.PointerEventData eventdata, object userdata) {

		this.Hide();
		return false;
	}

	public bool onClick_btnOk(GameObject obj, UnityEngine.EventSystems.PointerEventData eventdata, object userdata) {
		// Empty input shows a tip and leaves the popup open.
		if (this.InputFieldInput_accountCode.text.isNull()) {
			JalmeDex.Ex.showTip("hint_bindAccountCode_nullCode".local(), Color.red);
			return false;
		}


		var codeValid = true;
		var serverZone = DataNet.eServerZoneType.None;
		// Upper-casing makes the prefix check case-insensitive, and the upper-cased code is what
		// is sent or cached.
		var inputCode = this.InputFieldInput_accountCode.text.ToUpper();
		// For example, "g12345678" becomes "G12345678" and maps to CN1, as does a code starting
		// with N. Any other first letter, or any length other than nine, is rejected.
		if (this.InputFieldInput_accountCode.text.Length == 9) {
			if (inputCode[0] == 'W') {
				serverZone = DataNet.eServerZoneType.Intl;
			} else if (inputCode[0] == 'G') {
				serverZone = DataNet.eServerZoneType.CN1;
			} else if (inputCode[0] == 'S') {
				serverZone = DataNet.eServerZoneType.CN2;
			} else if (inputCode[0] == 'N') {
				serverZone = DataNet.eServerZoneType.CN1;
			} else {
				codeValid = false;
			}
		} else {
			codeValid = false;
		}

		if (codeValid == false) {
			JalmeDex.Ex.showTip("hint_bindAccountCode_codeError".local(), Color.red);
			return false;
		}

		// A matching zone binds on the server from the confirm box; a different zone takes the
		// switch branch below.
		if (Game_SaveLoad.GetLastSeverZone() == serverZone) {
			Game_ExFunc.popMsgBox("hint", "hint_bindAccountCode_hint", "#1E7C33FF".strColor(), "ui_guide_btn_cfm", false, () => {
				// The screen stays locked for the request, and the result callback unlocks it
				// first.
				Game_GlbFunc.screenLock("", true);
				DataNet.GlobalAccountDao.UseAccountCodeBindSteam(
					accountBindCode: inputCode,
					Game_SaveLoad.rwGameClientId, result => {
						Game_GlbFunc.screenLock("", false);
						if ("bindAccountCodeLock".isLocked(0.5f)) {
							return;
						}

						if (result == 0) {
							Game_GlbFunc.screenLock("", true);
							// The success and failure callbacks of logOut do the same cleanup and
							// reload, so a successful bind still reloads if logout fails.
							Ex_DataNetOp.logOut(() => {
								Game_GlbFunc.screenLock("", false);
								this.Hide();
								Game_GlbFunc.PlayerPrefsDeleteAll();
								// The cache is emptied so the popup starts blank after the reload.
								Game_SaveLoad.rwBindAccountCodeCache = "";
								Game_SaveLoad.SetLastSeverZone(serverZone);
								Game_GlbFunc.reloadGame(Game_SaveLoad.rwNetSaveSlot);
							}, (result2) => {
								Game_GlbFunc.screenLock("", false);
								this.Hide();
								Game_GlbFunc.PlayerPrefsDeleteAll();
								Game_SaveLoad.rwBindAccountCodeCache = "";
								Game_SaveLoad.SetLastSeverZone(serverZone);
								Game_GlbFunc.reloadGame(Game_SaveLoad.rwNetSaveSlot);
							});
						} else {
							// Any nonzero result leaves the popup open with a red tip, and 4002
							// gets its own message.
							if (result == 4002) { //账户码失效
								JalmeDex.Ex.showTip("hint_bindAccountCode_invalid".local(), Color.red);
							} else {
								JalmeDex.Ex.showTip("hint_bindAccountCode_error".local(), Color.red);
							}
						}
					});
			}, null);
		} else {
			Game_ExFunc.popMsgBox("hint", "hint_bindAccountCode_changeServer", "#9F182FFF".strColor(), "ui_guide_btn_cfm", false, () => {
				this.Hide();
				Game_GlbFunc.PlayerPrefsDeleteAll();
				// Here the code is cached instead of sent, and exInit puts it back into the field
				// after the reload.
				Game_SaveLoad.rwBindAccountCodeCache = inputCode;
				Game_SaveLoad.SetLastSeverZone(serverZone);
				Game_GlbFunc.reloadGame(Game_SaveLoad.rwNetSaveSlot);
			}, null);
		}

		return false;
	}

	public bool onClick_btn_cancel(GameObject obj, UnityEngine.EventSystems.PointerEventData eventdata, object userdata) {
		this.Hide();
		return false;
	}

	void Hide() {
		Shimmer.Singleton<UIManager>.I.Close<Ui_BindAccountCode>();
	}

	private RectTransform RectTransformbtnHint;
	private RectTransform RectTransformpopWindows;
	private Button Buttonshadow;
	private InputField InputFieldInput_accountCode;
	private Button ButtonbtnOk;
	private Button Buttonbtn_cancel;
	private Text TextInputAccountCode_placeholder;
	private Text TextInputAccountCode_msg;
	private Text Texttitle;
}
