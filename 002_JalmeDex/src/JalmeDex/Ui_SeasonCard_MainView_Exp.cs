/*
 * Shows the season card level, the experience bar and the buy-level button text, reading every
 * value from SeasonCardSave and SeasonCardConfig each time Init runs. AddExpTween and Upgrade
 * redraw through Init and add an effect prefab. Upgrade is also raised by the buy-exp view while
 * this component is enabled, and it only acts when the saved level has moved past the level last
 * drawn.
 */
namespace JalmeDex
{
    using CommonCode;
    using DataNet;
    using UnityEngine;
    using UnityEngine.UI;
    public class Ui_SeasonCard_MainView_Exp:MonoBehaviour
    {
        [SerializeField] Text _textLv;
        [SerializeField] Image _exp;
        [SerializeField] Text _textCurExp;
        [SerializeField] Text _textMaxExp;
        [SerializeField] Text _textBtnMsg;
        [SerializeField] Ui_SeasonCard_BuyExpView _buyExpView;
        [SerializeField] RefGameObject _fxAddExp;
        [SerializeField] RefGameObject _fxUpgrade;
        /// <summary>
        /// Level and exp as of the last Init; Upgrade compares against _curLv to tell whether a
        /// level was gained.
        /// </summary>
        int _curLv;
        int _curExp;
        void OnEnable()
        {
            _buyExpView.onAddLv += Upgrade;
        }
        void OnDisable()
        {
            _buyExpView.onAddLv -= Upgrade;
        }
        public void Init(){
            _curLv=SeasonCardSave.Data._awardData._lv;
            _curExp=SeasonCardSave.Data._awardData._exp;
            Ex.textSet(_textLv,_curLv.ToString());
            // Fill is exp over the per-level requirement, e.g. 30 exp of 100 gives 0.3 and the
            // label 30/100.
            float proValue =(float)_curExp/SingletonConfig<SeasonCardConfig>.instance.rData._awardData._upgradeExp;
            _exp.fillAmount=proValue;
            Ex.textSet(_textCurExp,$"{_curExp}/{SingletonConfig<SeasonCardConfig>.instance.rData._awardData._upgradeExp}");

            // At max level the bar is forced full and the label shows the requirement over itself,
            // whatever exp is stored.
            if(_curLv>=SingletonConfig<SeasonCardConfig>.instance.rData._awardData._maxLv){
                _textMaxExp.gameObject.SetActive(false);
                Ex.textSetLocal(_textBtnMsg,"ui_seasonProperty_max");
                _textBtnMsg.MyBestFit();
                _exp.fillAmount=1;
                Ex.textSet(_textCurExp,$"{SingletonConfig<SeasonCardConfig>.instance.rData._awardData._upgradeExp}/{SingletonConfig<SeasonCardConfig>.instance.rData._awardData._upgradeExp}");
            }
            else{
                _textMaxExp.gameObject.SetActive(true);

                // Below max level the hint shows this week's gained exp against the weekly cap.
                Ex.textSet(_textMaxExp,string.Format(Ex.local("ui_seasonCard_mainView_lvMaxHint"),$"{SeasonCardSave.Data._awardData._weekGetExp}/{SingletonConfig<SeasonCardConfig>.instance.rData._awardData._weekGetExpMax}"));
                Ex.textSetLocal(_textBtnMsg,"ui_buyLv");
                _textBtnMsg.MyBestFit();
            }
        }
        public void AddExpTween(){
           if(_fxAddExp.loaded){
               Instantiate(_fxAddExp.loaded,_exp.transform.parent);
           }
           Init();
        }
        public void Upgrade(){
            // Nothing happens unless the saved level is above the one drawn; Init then updates
            // _curLv, so a second call for the same level does nothing.
            if(_curLv>=SeasonCardSave.Data._awardData._lv)
                return;
            Init();
            if(_fxUpgrade.loaded){
                Instantiate(_fxUpgrade.loaded,_textLv.transform.parent);
            }
            Ex.fmod_eventPlay("","UI/ui_seasoncard_up");
        }
    }
}
