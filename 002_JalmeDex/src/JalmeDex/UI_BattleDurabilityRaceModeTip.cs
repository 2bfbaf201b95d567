/*
 * Shows a tip panel only while the mode indicator is pressed, plus an optional "new" hint and a
 * best-record label. The label starts hidden; SetShowBestRecord stores a flag that SetAllVisible
 * checks, so the label appears only when both the flag and the requested visibility are true. The
 * best time is kept so a language change can re-format the label text.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalmeDex
{
	public class UI_BattleDurabilityRaceModeTip : MonoBehaviour, IPointerDownHandler, IPointerUpHandler

	{
		public Text countTxt;

		public GameObject tipPanel;

		public RectTransform[] mGuideRect;

		public GameObject mNewHint;
		public Text _BestRecord;

		private bool mIsShowBestRecord = false;
		string mBestTime;

		private void Awake()
		{
			Ex_GameObject.to(_BestRecord.gameObject, false);
			mIsShowBestRecord = false;

			var langPack = _BestRecord.GetComponent<LangPack_Comp>();
			if (langPack != null) {
				// On a language change, re-localize the original text and insert the stored best
				// time; before ShowBestRecord runs, mBestTime is null, which string.Format renders
				// as empty.
				langPack.setOnLangChange((text, origText) => {
					Ex.textSet(text, string.Format(Ex.local(origText), mBestTime), CommonCode.LangPack.rFontL);
				});
			}
		}

		private void OnEnable()
		{
			// Hide on every enable so the tip starts closed, even if the object was disabled while
			// held.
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

		public void ShowNewVisible(bool _visible)
		{
			Ex_GameObject.to(mNewHint.gameObject, _visible);
		}

		public void SetShowBestRecord(bool _isShowBestRecord)
		{
			Ex_GameObject.to(_BestRecord.gameObject, _isShowBestRecord);
			mIsShowBestRecord = _isShowBestRecord;
		}
		public void ShowBestRecord(string _record)
		{
			mBestTime = _record;
			var _str = string.Format(Ex.local("ui_DurabilityRace_Top_BestReword"), mBestTime);
			Ex.textSet(_BestRecord, _str);
		}

		public void Refesh()
		{

		}
		/// <summary>
		/// Toggles the whole object and does not change mIsShowBestRecord; after
		/// SetShowBestRecord(false), SetAllVisible(true) still leaves the label hidden.
		/// </summary>
		public void SetAllVisible(bool _isShowBestRecord)
		{
			Ex_GameObject.to(gameObject, _isShowBestRecord);

			if (mIsShowBestRecord && _isShowBestRecord) {
				Ex_GameObject.to(_BestRecord.gameObject, _isShowBestRecord);
				return;
			}
			Ex_GameObject.to(_BestRecord.gameObject, false);
		}
	}
}
