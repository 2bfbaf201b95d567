/*
 * Each time the label is enabled, sets its Text to the localized string whose key is paired with
 * the current competition's mode. The first matching pair wins, and with no current competition
 * the text is left unchanged.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SCompet
{
    // 赛事排行榜标题
    [System.Serializable]
    public class UISCRankTitleKeyValue
    {
        public string mode;
        public string key;
    }

    [RequireComponent(typeof(Text))]
    public class UISCRankTitleShow : MonoBehaviour
    {
        public List<UISCRankTitleKeyValue> localKeys = new List<UISCRankTitleKeyValue>();

        private void OnEnable()
        {
            var compet = JalmeDex.NetSeasonRace.rInst.rCurCompet;
            if (compet != null)
            {
                // With no matching mode this empty key is what gets looked up.
                string key = "";
                foreach (var item in localKeys)
                {
                    if (item.mode == compet.mode)
                    {
                        key = item.key;
                        break;
                    }
                }

                string curText = CommonCode.Ex.local(key);
                GetComponent<Text>().text = curText;
            }
        }
    }
}
