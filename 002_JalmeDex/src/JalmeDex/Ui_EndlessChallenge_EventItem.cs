/*
 * One slot in the row of chosen endless events. Init binds a mode (null for an empty slot) and the
 * slot's index, switches between the event and empty views, localizes the title with the mode's
 * rate, and can play an effect for a newly added slot. RefreshCost uses the slot index and the
 * daily counts in the save to decide whether this slot is free, paid in gold (with an optional
 * welfare discount) or paid in gems. btnSubEvent forwards the bound mode to the parent's SubEvent.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex {
	public class Ui_EndlessChallenge_EventItem : MonoBehaviour {
        [SerializeField] private Ui_EndlessChallenge _root;
        [SerializeField] private GameObject _event;
        [SerializeField] private GameObject _notEvent;
        [SerializeField] private Text _textModeTitle;
        [SerializeField] private Text _textCost;
        [SerializeField] private Image _imageGold;
        [SerializeField] private Image _imageGem;
        [SerializeField] private Text _textDiscount;
        [SerializeField] private RefGameObject _fxAdd;

        /// <summary>
        /// Null marks an empty slot; Init calls RefreshCost only when a mode is bound.
        /// </summary>
        [HideInInspector] public Vals_EndlessEventMode _mode;
        /// <summary>
        /// Position among the chosen events, compared with the daily counts in RefreshCost.
        /// </summary>
        [HideInInspector] public int _index;
        public void Init(Vals_EndlessEventMode modeSet,int index, bool isNewAdd) {
            _mode = modeSet;
            _index = index;
            var isEvent = modeSet != null;
            _event.gameObject.SetActive(isEvent);
            _notEvent.gameObject.SetActive(!isEvent);
            if(isEvent) {
                RefreshCost();
                var title = CommonCode.Ex.local("endless_modeTitle_" + modeSet.mode.ToString());
                // The localized title may carry a placeholder for the rate; if formatting throws,
                // the unformatted text is kept.
                try {
                    title = string.Format(title, modeSet.rate);
                } catch { }
                _textModeTitle.textSet(title);
                _textModeTitle.MyBestFit();
            } 
            if(isNewAdd) {
                Instantiate(_fxAdd.loaded,transform);
            }
        }

        public void RefreshCost() {
            // A slot is paid in gold while day count minus index is at least 0. Example: a day
            // count of 2 covers indices 0, 1 and 2, and index 3 onward is paid in gems.
            bool isGold = Game_SaveLoad.rwDayEndlessCount - _index >= 0;
            // Same rule applied to the fire count; being free takes priority over both the gold
            // and the gem price.
            bool isGoldFree = Game_SaveLoad.rwFireDayEndlessCount - _index >= 0;
            // The icon follows isGold only, so a free slot past the gold range still shows the gem
            // icon next to the free label.
            _imageGold.gameObject.SetActive(isGold);
            _imageGem.gameObject.SetActive(!isGold);
            if(isGoldFree) {
                _textDiscount.textSet("-100%");
                _textCost.textSetLocal("ui_shop_free");
            } else if(isGold) {
                
                ObscuredInt goldCost = _mode.gold;
                var welfareActivity = Vals_GameActivity.Inst.rWelfareActivityCfg._data
                     .find(val => val.rType == eWelfareActivityType.endlessLevelEventGoldDerate);
                if(Vals_GameActivity.Inst.rWelfareActivityCfg.rIsStartingActivity
                    && welfareActivity != null ) {
                    // Example: gold 1000 with _count 30 gives (int)(1000 * 70 / 100) = 700 and the
                    // label "-30%". Fractional results are truncated.
                    goldCost = (int)(goldCost * (100f - welfareActivity._count) / 100f);
                    _textDiscount.textSet(string.Format("-{0}%", welfareActivity._count));
                } else {
                    _textDiscount.textSet("");
                }
                
                _textCost.textSet(goldCost.toKMBStr());
            } else {
                var gemCost = _mode.gem;
                _textCost.textSet(gemCost.toKMBStr());
                _textDiscount.textSet("");
            }
            _textCost.MyBestFit();
        }

        public void btnSubEvent() {
            _root.SubEvent(_mode);
        }
    }
}
