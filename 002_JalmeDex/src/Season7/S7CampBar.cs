/*
 * Shows a named troop's star count as text and its share of a total as a fill bar capped at full.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Season7
{
    /// <summary>
    /// 基地状态中的部队状态
    /// </summary>
    public class S7CampBar : MonoBehaviour
    {
        public Text nameTxt;
        public Text starTxt;
        public Image starBar;

        public void Show(string nameStr, int startCount, int totalStartCount)
        {
            nameTxt.text = nameStr;
            // Adding 0f forces float division, so 3 of 5 gives 0.6; a count above the total is
            // clamped to 1.
            var star = startCount / (totalStartCount+0f);
            star = Mathf.Min(1, star);
            starTxt.text = startCount.ToString();
            starBar.fillAmount = star;
        }
    }
}
