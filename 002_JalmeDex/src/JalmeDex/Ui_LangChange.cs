/*
 * Language picker popup: a button sets LangPack.rwLang and closes the popup, and on enable the
 * list scrolls so the current language can be seen. While open it shows the Ui_Menu mask, if a
 * Ui_Menu exists, and hides it again on close.
 */
using UnityEngine;
using CommonCode;
using System;

namespace JalmeDex
{
    public class Ui_LangChange : Ui_Generic_ex
    {
        [SerializeField] RectTransform _contents;
        [SerializeField] int _showCount;
        /// <summary>
        /// Vertical offset and per-row height, in pixels, used to scroll the language list.
        /// </summary>
        int _offset = -20;
        int _stepHeight = 90;

        public void ui_btnLang(string langCode)
        {
            LangPack.rwLang = langCode;
            ui_destroy();
        }

        void OnEnable()
        {
            foreach (CommonCode.langCode value in Enum.GetValues(typeof(CommonCode.langCode)))
            {
                // Only languages at enum index _showCount or above move the list; earlier ones are
                // already visible at the starting position.
                if (Enum.GetName(typeof(CommonCode.langCode), value) == LangPack.rwCurLang 
                    && (int)value >= _showCount)
                {
                    // With _showCount 5 and the current language at index 6, y = 90 * (6 + 1 - 5)
                    // - 20 = 160.
                    _contents.anchoredPosition = Vector2.up * (_stepHeight * ((int)value + 1 - _showCount) + _offset);
                    break;
                }
            }
        }

        protected override void onInit()
        {
            base.onInit();

            if (Glb<Ui_Menu>.hasInst)
            {
                Glb<Ui_Menu>.Inst.ShowMask(true);
            }
        }

        public override void ui_destroy()
        {
            base.ui_destroy();
            
            if (Glb<Ui_Menu>.hasInst)
            {
                Glb<Ui_Menu>.Inst.ShowMask(false);
            }
        }
    }
}
