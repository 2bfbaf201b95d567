/*
 * Displays the localized rule title and text for a difficulty mode and destroys itself on Hide.
 * Unlike the other prompts in this folder, it leaves time scale and battle state unchanged.
 */
using CommonCode;
using Season2;
using UnityEngine;
using UnityEngine.UI;

namespace SCompet
{
    /// <summary>
    /// 赛季无尽 - 模式规则
    /// </summary>
    [Path("Canvas_SCompet/SCEModeRuleCanvas", true, isGlb: true)]
    public class SCEModeRuleCanvas : AComCanvas<SCEModeRuleCanvas>
    {
        public Text titleTxt;
        public Text desTxt;

        public void Show(SCDifficultyMode difMode)
        {
            gameObject.SetActive(true);

            // Every mode other than Normal gets the hard texts.
            if (difMode == SCDifficultyMode.Normal)
            {
                titleTxt.text = "sc_endlessRuleTitle_normal".local();
                desTxt.text = "sc_endlessRuleDes_normal".local();
            }
            else
            {
                titleTxt.text = "sc_endlessRuleTitle_hard".local();
                desTxt.text = "sc_endlessRuleDes_hard".local();
            }
        }

        public void Hide()
        {
            Destroy(gameObject);
        }
    }
}
