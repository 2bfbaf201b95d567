/*
 * Shows an end-of-round result panel. Show fills the title, description and reward icons, switches
 * a UI state named after the game mode, and almost halts play by setting the time scale near zero.
 * The give-up button carries a remaining-count label and is hidden when there are no rewards or
 * when the award count for the mode is zero or less. Closing goes through ui_destroy, which runs
 * the end callback and restores normal time. BtnGiveUp runs the award callback first and then
 * closes the same way.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using Ex = JalmeDex.Ex;

namespace SeasonActivity
{
    [Season2.Path("ui/SAAwardCanvas", true, true)]
    public class SAAwardCanvas : Season2.AComCanvas<SAAwardCanvas>
    {
        [SerializeField] private Text _textTitle;
        [SerializeField] private Text _textDesc;
        [SerializeField] private Ui_Item _item;
        [SerializeField] private CustomUiState _uiState;
        [SerializeField] private GameObject _btnGiveUp;
        [SerializeField] private Text _textBtnGiveUp;

        private Action _onEnd;
        private Action _onAward;
        
        /// <summary>
        /// Clones of _item are reused across Show calls; a new clone is made only when more rewards
        /// arrive than any earlier call created.
        /// </summary>
        private List<Ui_Item> _items = new List<Ui_Item>();

        public void Show(eSAGameMode mode,string title,string desc,CompositeItemData[] items,Action onEnd,Action onAward)
        {
            this._onEnd = onEnd;
            this._onAward = onAward;
            
            _item.gameObject.SetActive(false);
            Ex.textSet(_textTitle,title);
            Ex.textSet(_textDesc,desc);
            
            _uiState.Change(mode.ToString());
            _btnGiveUp.gameObject.SetActive(true);
            var awardNum = GActivity_SeasonActivity.rInfo.GetAwardNum(mode);
            // The label reads award count over daily count, so 2 and 5 give "2/5"; a count of zero
            // or below goes through Ex.rich with a color before formatting.
            var str1 = awardNum > 0 ? awardNum.ToString() :
            Ex.rich(awardNum.ToString(), "E25B50");
            var str = string.Format("{0}/{1}", str1, GActivity_SeasonActivity.rInfo._dailyChallengeCount);
            Ex.textSet(_textBtnGiveUp,string.Format(Ex.local("saUi_ResidueChallengeCount"),str));
            ShowItem(items);
            if (items == null || items.Length == 0)
            {
                _btnGiveUp.gameObject.SetActive(false);
                Ex.fmod_play("Marksman_End_Lose", "event:/s10/Marksman_End_Lose");
            }
            else
                Ex.fmod_play("Marksman_End_Rewards", "event:/s10/Marksman_End_Rewards");
            if (GActivity_SeasonActivity.rInfo.GetAwardNum(mode) <= 0)
            {
                _btnGiveUp.gameObject.SetActive(false);
            }

            // ui_destroy sets the time scale back to 1.
            Game_ExFunc.timeScaleSet(0.0001f);
            gameObject.SetActive(true);
        }

        public void ShowItem(CompositeItemData[] items)
        {
            if (items == null || items.Length == 0)
            {
                return;
            }

            for (int i = 0; i < items.Length; i++)
            {
                if (_items.Count <= i)
                {
                    var item = Instantiate(_item, _item.transform.parent);
                    _items.Add(item);
                }
                _items[i].Init(items[i],true);
            }
        }

        public override void ui_destroy()
        {
            _onEnd?.Invoke();
            Game_ExFunc.closeAllDesc();
            Game_ExFunc.timeScaleSet(1f);
            Release();
        }

        public void BtnGiveUp()
        {
            _onAward?.Invoke();
            ui_destroy();
        }
    }
}
