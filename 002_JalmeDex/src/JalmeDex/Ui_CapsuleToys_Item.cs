/*
 * Holds the widgets of one prize cell, which Ui_CapsuleToys_ItemGroup fills in and wires to an
 * item description click.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_CapsuleToys_Item : MonoBehaviour
    {
        public CustomUiState _uiState;
        public Image _icon;
        public Text _textStock;
        public Text _textNum;
        public Button _onBtn;
    }
}
