/*
 * Shows a localized description of an endless mode's rate bonus, looked up from the season's mode
 * set, and hides its effect whenever the object is disabled.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
	public class Ui_EndlessModeRateAddShow : MonoBehaviour
	{
		public Text desTxt;
        public GameObject effect;

		public void Show(EndlessEventMod mode)
		{
			var cfg = Vals_Season.Inst.endlessModSet.GetMode(mode);

			// The key is "endless_modedes_" plus the mode name, with the rate placed into its
			// format string.
			string content = Ex.local("endless_modedes_" + cfg.mode.ToString());
            content = string.Format(content, cfg.rate);

            Ex.textSet(desTxt, content, CommonCode.LangPack.rFontS);

		}

        private void OnDisable()
        {
            ShowEffect(false);
        }

        
        public void ShowEffect(bool value)
        {
            effect.SetActive(value);
        }
	}
}
