/*
 * A quality filter option. Init stores the quality value and the select callback, and a click
 * passes the item itself back so the list can read rQua. A value of -1 switches to the allQua
 * state instead of setting a colour and localised name.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace JalmeDex
{
    public class Ui_LegendProp_EquipPropList_SearchQuaItem : MonoBehaviour
    {
        public Image _bg;

        public Text _textQua;

        public CustomUiState _uiState;

        public Button _btnSelect;

        protected Action<Ui_LegendProp_EquipPropList_SearchQuaItem> _onSelect;

        protected int _qua;
        public int rQua
        {
            get
            {
                return _qua;
            }
        }

        public void Init(int qua, Action<Ui_LegendProp_EquipPropList_SearchQuaItem> onSelect)
        {
            _qua = qua;
            _onSelect = onSelect;
            if (qua == -1)
            {
                _uiState.Change("allQua");
            }
            else
            {
                // Other values index _descBgColor and name an eItemQuality member, so they must be
                // valid indices there.
                var color = Vals_LegendProp.Inst._descBgColor[qua];
                _bg.color = color;
                _textQua.textSetLocal("ui_qualityColor_" +((eItemQuality) qua).ToString());
                _textQua.MyBestFit();
            }

            // Listeners are cleared before adding because Init can run again on a reused item.
            _btnSelect.onClick.RemoveAllListeners();
            _btnSelect.onClick.AddListener(onBtnSelect);

        }

        protected void onBtnSelect()
        {
            _onSelect?.Invoke(this);
        }

        /// <summary>
        /// 切换选中状态
        /// </summary>
        public void ChangeSelectState(bool isSelect)
        {
            _uiState.Change(isSelect ? "select" : "unselected");
        }
    }
}
