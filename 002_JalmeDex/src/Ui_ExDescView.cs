/*
 * A popup that shows a localized title and message from exInit's first two arguments, each fitted
 * to its text box. Tapping the background image or the OK button closes it through the UI manager.
 * It registers with the save system on open, and on destroy it unregisters and clears its Glb
 * instance.
 */
using CommonCode;
using JalmeDex;
using Shimmer;
using Shimmer.UI;
using UnityEngine;
using UnityEngine.UI;

[UIAttribute("")]
public class Ui_ExDescView : Ui_Generic {
	public override void InitView() {
		//don't add shortcut code!
		Glb<Ui_ExDescView>.Inst = this;

		this.ButtonImage = this.UIPrefab.GetAutoComponent<Button>(0);
		this.TexttitleText = this.UIPrefab.GetAutoComponent<Text>(1);
		this.TextmsgText = this.UIPrefab.GetAutoComponent<Text>(2);
		this.ButtonbtnOk = this.UIPrefab.GetAutoComponent<Button>(3);
		this.TextText = this.UIPrefab.GetAutoComponent<Text>(4);

		TouchHelper.OnClick(this.ButtonImage, this.onClick_Image);
		TouchHelper.OnClick(this.ButtonbtnOk, this.onClick_btnOk);
	}

	public override void exInit(params object[] val) {
		base.exInit(val);
		Game_SaveLoad.addUIItem(this.gameObject, Hide);

		// Fewer than two arguments throws on indexing, while non-string arguments become null
		// through as.
		var title = val[0] as string;
		var msg = val[1] as string;
		this.TexttitleText.textSetLocal(title);
		this.TexttitleText.MyBestFit();
		// The message passes LangPack.rFontS as its font, while the title uses the default of
		// textSetLocal.
		this.TextmsgText.textSetLocal(msg, LangPack.rFontS);
		this.TextmsgText.MyBestFit();
	}

	public override void ui_close()
    {
        base.ui_close();
    }

	public override void ui_destroy() {
		Glb<Ui_ExDescView>.Inst = null;
		Game_SaveLoad.removeUIItem(this.gameObject);
	}

	public bool onClick_Image(GameObject obj, UnityEngine.EventSystems.PointerEventData eventdata, object userdata) {

		this.Hide();
		return false;
	}

	public bool onClick_btnOk(GameObject obj, UnityEngine.EventSystems.PointerEventData eventdata, object userdata) {
		this.Hide();
		return false;
	}

	void Hide() {
		Shimmer.Singleton<UIManager>.I.Close<Ui_ExDescView>();
	}

	private Button ButtonImage;
	private Text TexttitleText;
	private Text TextmsgText;
	private Button ButtonbtnOk;
	private Text TextText;
}
