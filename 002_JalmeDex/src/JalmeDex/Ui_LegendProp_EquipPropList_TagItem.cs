/*
 * Holds a tag button's references; the list page fills them and reads _tag when the button is
 * selected.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_LegendProp_EquipPropList_TagItem : MonoBehaviour
    {
        public CustomUiState _uiState;

        public Text _textName;
        public Text _textNum;
        public Image _icon;
        
        public Button _btnSelect;

        public LegenPropTag _tag;
    }
}
