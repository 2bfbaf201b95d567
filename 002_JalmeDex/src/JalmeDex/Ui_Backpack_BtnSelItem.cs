/*
 * Drives a backpack "select all" button for breakup. Init stores the item type and quality, fills
 * the label from localized strings, and picks the text and background colors from the selection
 * state. Refresh re-runs Init with the stored type and quality, so only the selected look changes.
 * A click passes this button, its type and its quality to the owning backpack view.
 */
using System;
using CommonCode;
using JsonFx.Json;
using Spine.Unity;
using TMPro;
using EventTrigger = UnityEngine.EventSystems.EventTrigger;
using Object = UnityEngine.Object;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Backpack_BtnSelItem : MonoBehaviour
    {
        [SerializeField]
        Ui_Backpack _root;
        [SerializeField]
        Text _textMsg;
        [SerializeField]
        Color[] _msgColor;
        [SerializeField]
        Image _bg;
        [SerializeField]
        Color[] _bgColor;

        [HideInInspector] public bool _isSelect;
        int _quality;
        eItemType _type;
        /// <summary>
        /// Init indexes this directly by quality for equipment, so quality must be 0 to 5; for
        /// example, quality 3 picks the fourth key.
        /// </summary>
        string[] _colorText = new string[6] { "drop_itemColorWhite", "drop_itemColorGreen","drop_itemColorBlue", "drop_itemColorPurple", "drop_itemColorOrange", "drop_itemColorGolden"}; 
        public void Init(eItemType type, int quality ,bool isSelect = false)
        {
            _type = type;
            _quality = quality;
            _isSelect = isSelect;
            string qualityStr = string.Empty;
            // Only equip and rune set label text; any other type keeps the old label but still
            // gets its colors below.
            if (type == eItemType.equip)
            {
                qualityStr = Ex.local(_colorText[quality]);
                Ex.textSet(_textMsg, string.Format(Ex.local("Ui_backpack_selectAllBtn"), qualityStr), LangPack.rFontL);
            }
            else if (type == eItemType.rune)
            {
                Ex.textSetLocal(_textMsg, "Ui_backpack_selectAllRuneBtn", LangPack.rFontL);
            }
            
            // Index 0 of both color arrays is the unselected look and index 1 the selected one, so
            // each array needs at least two entries.
            if (!isSelect)
            {
                _textMsg.color = _msgColor[0];
                _bg.color = _bgColor[0];
            }
            else
            {
                _textMsg.color = _msgColor[1];
                _bg.color = _bgColor[1];
            }
        }

        public void Refresh(bool isSelect)
        {
            Init(_type, _quality, isSelect);
        }

        public void ui_btnSelect()
        {
            _root.ui_btnBreakupSelAll(this, _type, _quality);
        }
    }
}
