/*
 * A box detail dialog that shows, for the current floor, the box's localized title with its held
 * count and its description. It drops the game time scale to 0.0001 while open.
 */
using System;
using CommonCode;
using Season2;
using UnityEngine;
using UnityEngine.UI;

namespace SBox
{
    [Path("Canvas_SBox/SBoxDesCanvas")]
    public class SBoxDesCanvas : AComCanvas<SBoxDesCanvas>
    {
        public Text titleTxt;
        public Text desTxt;
        private Action<bool> _onClose;

        public void Show(SBoxBattleUIBox uiBox, Action<bool> onClose)
        {
            _onClose = onClose;
            this.gameObject.SetActive(true);
            var count = SBoxData.Data.GetBoxCount(uiBox.index);
            var title = SBoxLanguageUtil.GetBoxTitle(uiBox.index, SBoxMapGenLisenter.instance.floor);
            titleTxt.text = title.local() + "x" + count;
            var des = SBoxLanguageUtil.GetBoxDes(uiBox.index, SBoxMapGenLisenter.instance.floor);
            desTxt.text = des.local();
            JalmeDex.Game_ExFunc.timeScaleSet(0.0001f);
        }

        /// <summary>
        /// Both close paths set the time scale back to 1 before destroying the dialog. This one
        /// reports true, meaning the box is destroyed, and Hide reports false.
        /// </summary>
        public void UI_DelBttClick()
        {
            JalmeDex.Game_ExFunc.timeScaleSet(1);
            Destroy(gameObject);
            _onClose?.Invoke(true);
        }

        public void Hide()
        {
            JalmeDex.Game_ExFunc.timeScaleSet(1);
            Destroy(gameObject);
            _onClose?.Invoke(false);
        }
    }
}
