/*
 * Writes a localized label followed by the number of active endless event modes over the
 * configured maximum, such as "label3/5". The count is refreshed only on enable, and the modes
 * panel is shown only while the indicator is pressed.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalmeDex
{
	public class UI_BattleEndlessModeTip : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		public Text countTxt;
		public UI_BattleEndlessModesTipPanel tipPanel;

		void OnEnable()
		{
			var rateAdds = Game_SaveLoad.rwEndlessEventModes;
			var maxCaount = (int)Vals_Season.Inst.endlessModSet.maxModeCount;
			var label = Ex.local("ui_endless_modeLable");
			Ex.textSet(countTxt, label + rateAdds.Count.ToString() + "/" + maxCaount.ToString());
			tipPanel.gameObject.SetActive(false);
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			tipPanel.gameObject.SetActive(true);
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			tipPanel.gameObject.SetActive(false);
		}
	}
}
