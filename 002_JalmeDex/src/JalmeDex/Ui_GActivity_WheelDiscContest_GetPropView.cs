/*
 * Shows a popup for a prop that was just received. It displays the prop's localized name, a
 * description with the round count filled in, its icon, a buff or debuff style, and plays the
 * matching sound. Hide closes it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace JalmeDex
{
    public class Ui_GActivity_WheelDiscContest_GetPropView : MonoBehaviour
    {
        [SerializeField]
        private Text _nameText;
        [SerializeField]
        private Text _descText;
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private CustomUiState _uiState;

        public void Show(WheelDiscContestPropDataConfig buffCfg, Sprite icon)
        {
            _nameText.textSetLocal(buffCfg._langNameDesc);
            _nameText.MyBestFit();
            // The localized description must hold a {0} placeholder, which is filled with the
            // prop's round count.
            _descText.textSet(string.Format(buffCfg._langMsgDesc.local(), buffCfg._round));
            _descText.MyBestFit();
            _icon.sprite = icon;
            // SetNativeSize makes the image match the sprite's own pixel size, so icons of
            // different sizes are not stretched.
            _icon.SetNativeSize();
            _uiState.Change(buffCfg._isGain ? "buff" : "debuff");
            gameObject.SetActive(true);
            if (buffCfg._isGain)
            {
                "".fmod_eventPlay("UI/ui_monopoly_item_buff");
            }
            else
            {
                "".fmod_eventPlay("UI/ui_monopoly_item_debuff");
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
