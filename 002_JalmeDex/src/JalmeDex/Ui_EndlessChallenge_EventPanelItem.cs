/*
 * One pickable mode card in the event panel. Init binds the mode, fills the localized title (with
 * the rate) and the description, and applies the locked or unlocked palette by comparing the
 * mode's minimum level with the saved record level. RefreshCost picks a free, gold or gem price
 * from how many events are already chosen, and gives a discount only to unlocked modes. The panel
 * calls Init from Refresh and RefreshCost from RefreshItemCost.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex {
	public class Ui_EndlessChallenge_EventPanelItem : MonoBehaviour {
        [SerializeField] private Image _bg;
        [SerializeField] private Image _btnBg;
        [SerializeField] private Image _title;
        [SerializeField] private Text _textModeTitle;
        [SerializeField] private Text _textModeDesc;
        [SerializeField] private Text _textCost;
        [SerializeField] private Image _imageGold;
        [SerializeField] private Image _imageGem;
        [SerializeField] private Text _textDiscount;
        [SerializeField] private GameObject _plusSign;
        [SerializeField] private GameObject _lock;
        [SerializeField] private Image _costBg;
        [SerializeField] private Color _grayColor;
        /// <summary>
        /// All palette arrays here use index 0 for unlocked and index 1 for locked, so each needs
        /// two entries.
        /// </summary>
        [SerializeField] private Color[] _bgColor;
        [SerializeField] private Color[] _costBgColor;
        [SerializeField] private Color[] _modeTitleColor;
        [SerializeField] private Color[] _modeTitleOutlineColor;
        [SerializeField] private Color[] _modeDescColor;
        [SerializeField] private Color[] _btnColor;
        /// <summary>
        /// Set by Init and read by the panel's btnAddEvent for the level and cap checks.
        /// </summary>
        [HideInInspector]public Vals_EndlessEventMode _mode;
        public void Init(Vals_EndlessEventMode modeSet) {
            _mode = modeSet;
            // The cost runs first, so the locked branch below can override its discount label.
            RefreshCost();
            var title = CommonCode.Ex.local("endless_modeTitle_" + modeSet.mode.ToString());
            try {
                // A format error leaves the localized title unformatted.
                title = string.Format(title, modeSet.rate);
            } catch { }
            _textModeTitle.textSet(title);
            _textModeTitle.MyBestFit();
            var desc = "endless_modeDesc_" + modeSet.mode.ToString();
            _textModeDesc.textSetLocal(desc, LangPack.rFontS);
            _textModeDesc.MyBestFit();
            // Locked while the mode's minimum level is above the recorded endless level; the lock
            // icon then replaces the plus sign.
            bool isLock = modeSet.minLevel > Game_SaveLoad.rwEndlessRecordLevel;
            _plusSign.gameObject.SetActive(!isLock);
            _lock.gameObject.SetActive(isLock);
            if(isLock) {
                _bg.color = _bgColor[1];
                _btnBg.color = _btnColor[1];
                _costBg.color = _costBgColor[1];
                _imageGold.color = _grayColor;
                _imageGem.color = _grayColor;
                _title.color = _grayColor;
                _textModeTitle.color = _modeTitleColor[1];
                _textModeTitle.GetComponent<OutlineWx>().OutlineColor = _modeTitleOutlineColor[1];
                _textModeDesc.color = _modeDescColor[1];
                // Because RefreshCost already ran, this clears any discount label on locked modes,
                // including the free "-100%".
                _textDiscount.textSet("");
            } else {
                _bg.color = _bgColor[0];
                _btnBg.color = _btnColor[0];
                _costBg.color = _costBgColor[0];
                _imageGold.color = Color.white;
                _imageGem.color = Color.white;
                _title.color = Color.white;
                _textModeTitle.color = _modeTitleColor[0];
                _textModeTitle.GetComponent<OutlineWx>().OutlineColor = _modeTitleOutlineColor[0];
                _textModeDesc.color = _modeDescColor[0];
            }
        }

        public void RefreshCost() {
            // These checks compare the daily counts with the number already chosen, which prices
            // the next event to add. The comparison is strict: a day count of 2 with 2 chosen
            // switches to gems.
            bool isGold = Game_SaveLoad.rwDayEndlessCount - Game_SaveLoad.rwEndlessEventModes.Count > 0;
            bool isGoldFree = Game_SaveLoad.rwFireDayEndlessCount - Game_SaveLoad.rwEndlessEventModes.Count > 0;
            _imageGold.gameObject.SetActive(isGold);
            _imageGem.gameObject.SetActive(!isGold);
            if(isGoldFree) {
                _textDiscount.textSet("-100%");
                _textCost.textSetLocal("ui_shop_free");
            } else if(isGold) {
                
                ObscuredInt goldCost = _mode.gold;
                var welfareActivity = Vals_GameActivity.Inst.rWelfareActivityCfg._data
                     .find(val => val.rType == eWelfareActivityType.endlessLevelEventGoldDerate);
                // The gold discount needs a running activity, a matching welfare entry, and an
                // unlocked mode.
                if(Vals_GameActivity.Inst.rWelfareActivityCfg.rIsStartingActivity
                    && welfareActivity != null 
                    && _mode.minLevel <= Game_SaveLoad.rwEndlessRecordLevel
                    ) {
                    // The result is truncated to int: gold 250 at 30% gives (int)(250 * 70 / 100)
                    // = 175.
                    goldCost =(int)(goldCost*(100f - welfareActivity._count) / 100f);
                    _textDiscount.textSet(string.Format("-{0}%",welfareActivity._count));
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
    }
}
