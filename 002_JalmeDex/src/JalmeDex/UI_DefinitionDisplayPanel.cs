/*
 * Presents three mutually exclusive resolution choices (low, medium, high) as switches, stores the
 * pick in PlayerPrefs under "definition" as 0, 1 or 2 (default 1), and applies the matching
 * CommonData scale. OnEnable reads the stored index and wires each switch's callback. Each
 * callback either reverts a click on the option already chosen or makes its own option the only
 * chosen one.
 */
namespace JalmeDex
{
    using System;
    using UnityEngine;

    public class UI_DefinitionDisplayPanel : MonoBehaviour
    {
        public UI_SwitchBtt lowDisplay;
        public UI_SwitchBtt mediumDisplay;
        public UI_SwitchBtt highDisplay;

        public void Show()
        {
            base.gameObject.SetActive(true);
        }

        private void Start()
        {
        }

        private void OnEnable()
        {
            // The chosen option is the switch set to false. For example, a stored 1 gives low
            // true, medium false and high true.
            int num = PlayerPrefs.GetInt("definition", 1);
            this.lowDisplay.Init(num != 0);
            this.mediumDisplay.Init(num != 1);
            this.highDisplay.Init(num != 2);
            this.lowDisplay.onValueChangeEvent = new Action<bool>(this.OnLowChange);
            this.mediumDisplay.onValueChangeEvent = new Action<bool>(this.OnMediumChange);
            this.highDisplay.onValueChangeEvent = new Action<bool>(this.OnHighChange);
        }

        public void OnLowChange(bool value)
        {
            // The switch has already flipped itself before this callback. So true here means low
            // was the chosen option and was clicked again, and it is set back to false to stay
            // chosen.
            if (value)
            {
                this.lowDisplay.Init(false);
            }
            else
            {
                // Low becomes the only false switch, and the index is saved before the low scale
                // is applied.
                this.lowDisplay.Init(value);
                this.mediumDisplay.Init(!value);
                this.highDisplay.Init(!value);
                PlayerPrefs.SetInt("definition", 0);
                CommonData.SetResolution(CommonData.whScaleLow);
            }
        }

        public void OnMediumChange(bool value)
        {
            if (value)
            {
                this.mediumDisplay.Init(false);
            }
            else
            {
                this.lowDisplay.Init(!value);
                this.mediumDisplay.Init(value);
                this.highDisplay.Init(!value);
                PlayerPrefs.SetInt("definition", 1);
                CommonData.SetResolution(CommonData.whScale);
            }
        }

        public void OnHighChange(bool value)
        {
            if (value)
            {
                this.highDisplay.Init(false);
            }
            else
            {
                this.lowDisplay.Init(!value);
                this.mediumDisplay.Init(!value);
                this.highDisplay.Init(value);
                PlayerPrefs.SetInt("definition", 2);
                CommonData.SetResolution(CommonData.whScaleHigh);
            }
        }
    }
}
