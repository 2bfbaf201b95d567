/*
 * Sets a localized label from the task activity's UI skin on each enable, e.g. skin A uses key
 * ui_taskActivity2_A.
 */
namespace JalmeDex {
	using UnityEngine;
	using UnityEngine.UI;

    public class Ui_GameTask2_BtnChange : MonoBehaviour {
        [SerializeField] Text _text;

		private void OnEnable() {
            CommonCode.Ex.textSetLocal(_text, "ui_taskActivity2_" + Vals_GameActivity.Inst.rTask2ActivitiesCfg._uiSkin,null);
            TextBestFitExtention.MyBestFit(_text);
        }
	}
}
