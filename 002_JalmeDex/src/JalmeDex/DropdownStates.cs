using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    /// <summary>
    /// Gives each option of a Dropdown a CustomUiState state (e.g. 0 unlocked, 1 locked), keyed by
    /// the option text. The states are applied to the option rows when the list opens, and the
    /// caption shows the state of the selected option.
    /// </summary>
    public class DropdownStates : MonoBehaviour
    {
        [SerializeField] private Dropdown _dropdown;
        [SerializeField] private CustomUiState _captionState;

        private readonly Dictionary<string, int> _states = new Dictionary<string, int>();

        public void clearStateList()
        {
            _states.Clear();
        }

        public void setId(string optionText, int stateId)
        {
            _states[optionText] = stateId;
        }

        public void ShowDropDown(bool isShow, bool isCurLocked)
        {
            if (_captionState != null)
            {
                changeState(_captionState, isCurLocked ? 1 : 0);
            }
            if (!isShow || _dropdown == null)
            {
                return;
            }
            // The open list's rows are toggles whose label holds the option text.
            foreach (Toggle item in _dropdown.GetComponentsInChildren<Toggle>(true))
            {
                Text label = item.GetComponentInChildren<Text>(true);
                CustomUiState state = item.GetComponent<CustomUiState>();
                if (label == null || state == null)
                {
                    continue;
                }
                if (_states.TryGetValue(label.text, out int stateId))
                {
                    changeState(state, stateId);
                }
            }
        }

        static void changeState(CustomUiState state, int stateId)
        {
            string id = stateId.ToString();
            if (state.hasId(id))
            {
                state.Change(id);
            }
        }
    }
}
