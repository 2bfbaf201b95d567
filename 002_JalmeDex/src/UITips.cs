/*
 * Shows a tip popup anchored at the screen position of a world point, shifted by an offset. exInit
 * expects four arguments in order: the message, the world position as a Vector3, then the x and y
 * offsets as floats. The close button runs the static CloseAction and then closes the view through
 * the UI manager. InitView registers the instance in Glb, and ui_destroy clears it.
 */
using System;
using CommonCode;
using Shimmer;
using Shimmer.UI;
using UnityEngine;
using UnityEngine.UI;


[UIAttribute("")]
public class UITips : Ui_Generic {
	public static Action CloseAction;
	
	public override void InitView() {
		//don't add shortcut code!
		Glb<UITips>.Inst = this;

		this.RectTransformNode = this.UIPrefab.GetCustomComponent<RectTransform>(0);
		this.Buttonbtn_close = this.UIPrefab.GetAutoComponent<Button>(0);
		this.TextmsgText = this.UIPrefab.GetAutoComponent<Text>(1);

		TouchHelper.OnClick(this.Buttonbtn_close, this.onClick_btn_close);
	}

	protected override void onInit() {
		base.onInit();
	}

	public override void exInit(params object[] val) {
		base.exInit(val);
		this.Buttonbtn_close.GetComponent<BaseTrigger>().AddPassType(typeof(Button));
		this.TextmsgText.text = val[0] as string;

		// These unboxing casts throw unless the arguments are exactly a Vector3 and floats.
		var pos = (Vector3)val[1];
		var v = Camera.main.WorldToScreenPoint(pos);
		var c = this.UIPrefab.gameObject.GetComponent<Canvas>();

		Vector2 result;
		// An overlay canvas uses screen pixels directly; other modes convert the screen point into
		// the canvas's local space through its world camera.
		if (c.renderMode == RenderMode.ScreenSpaceOverlay) {
			result = v;
		} else {
			RectTransformUtility.ScreenPointToLocalPointInRectangle(
				c.transform as RectTransform, v, c.worldCamera, out result);
		}

		result.x += (float)val[2];
		result.y += (float)val[3];
		this.RectTransformNode.anchoredPosition = result;
	}

	public override void ui_close()
    {
        base.ui_close();
	}

	public override void ui_destroy() {
		Glb<UITips>.Inst = null;
	}
	
	//ButtonNode Callback Functions
	public bool onClick_btn_close(GameObject obj, UnityEngine.EventSystems.PointerEventData eventdata, object userdata) {
		// CloseAction is static and is not cleared here, so a handler set once also runs when
		// later tips close.
		CloseAction?.Invoke();
		Shimmer.Singleton<UIManager>.I.Close<UITips>();
		return true;
	}

	private Button Buttonbtn_close;
	private Text TextmsgText;
	private RectTransform RectTransformNode;
}
