/*
 * Holds the state switcher and page label for one page button.
 */
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_SimplePageGroup_Item : MonoBehaviour
    {
        public CustomUiState _uiState;
        public Text _textPage;
    }
}
