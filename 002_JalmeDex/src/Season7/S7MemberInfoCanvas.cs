/*
 * Canvas that shows one member's details through S7MemberInfoPanel. The member is given either by
 * a user id or by serialized build data; ShowMyLocalBD builds that data from the local player's
 * arena role info. While S7OutFloatChatCanvas is showing, opening the canvas sets the time scale
 * to 0.0001 and Hide sets it back to 1.
 */
using CommonCode;
using Season2;
using JalmeDex;
using UnityEngine;

namespace Season7 {
[Season2.Path("Canvas_S7/S7MemberInfoCanvas", true, true)]
public class S7MemberInfoCanvas : AS7ComCanvas<S7MemberInfoCanvas> {

	public GameObject bg;
	public S7MemberInfoPanel infoPanel;

	protected override void Start() {
		// Reparented under S7Canvas only when that canvas exists and is active.
		if (!S7Canvas.IsNullInstance() && S7Canvas.instance.gameObject.activeSelf) {
			transform.SetParent(S7Canvas.instance.transform);
		}
	}

	public void Show(string userGId,bool showAiType = true,bool showBg = true) {
		base.Show();
		bg.SetActive(showBg);
		infoPanel.showCloseBtt = true;
		// Closing the panel closes this canvas through Hide.
		infoPanel.onHideEvent = Hide;
		infoPanel.Show(userGId,showAiType,true);
		if (S7OutFloatChatCanvas.IsShowing()) {
			Game_ExFunc.timeScaleSet(0.0001f);
		}
	}

	public void ShowMyLocalBD(bool showBg = true) {
		// The local role info is turned into a JSON string and shown through the same path as
		// remote build data.
		var str = JsonRW.saveStr(Game_GlbFunc.CreateArenaRoleInfo(),false,-1);
		ShowByBD(str,showBg);
	}

	public void ShowByBD(string bdData,bool showBg = true) {
		base.Show();
		bg.SetActive(showBg);
		infoPanel.showCloseBtt = true;
		infoPanel.onHideEvent = Hide;
		infoPanel.ShowByBD(bdData);
		if (S7OutFloatChatCanvas.IsShowing()) {
			Game_ExFunc.timeScaleSet(0.0001f);
		}
	}

	public override void Hide() {
		base.Hide();
		if (infoPanel.gameObject.activeInHierarchy) {
			// The callback is cleared first, because it points back to this Hide and would
			// otherwise run it again.
			infoPanel.onHideEvent = null;
			infoPanel.Hide();
		}
		if (S7OutFloatChatCanvas.IsShowing()) {
			Game_ExFunc.timeScaleSet(1);
		}
	}
}
}
