/*
 * Fills one log row with a bracketed timestamp and a description built by the bean for the entry's
 * log type. It records the row's height for the list that stacks it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
namespace Season4
{
    public class S4LogInfoItem : MonoBehaviour
    {
        private const string DATE_TIME_FORMATE = "yyyy/MM/dd HH:mm:ss";
        public Text timeTxt;
        public Text desTxt;
        public float addH;

        public Color infoColor;

        private float _height;
        public float height { get { return _height; } }

        public void Show(S4LogDomain logDomain)
        {
            // If createTime doesn't parse, the raw string is shown in the brackets unchanged.
            string timeShow = logDomain.createTime;
            try
            {
                var timeTemp = DateTime.Parse(timeShow);
                timeShow = timeTemp.ToString(DATE_TIME_FORMATE);
            }
            catch { }
            timeTxt.text = "[" + timeShow + "]";

            DoLogShow(logDomain);
        }

        private void DoLogShow(S4LogDomain logDomain)
        {
            var info = S4LogInfoBeanUtil.CreateLogInfoBeanByType(logDomain.logType);
            // If no bean exists for the type, or parsing or describing throws, the text is left as
            // it was and height keeps its previous value, 0 on a new row.
            if (info != null)
            {
                try
                {
                    info.ParseInfoString(logDomain.info);
                    desTxt.text = info.GetUIDescription(infoColor);
                    // Height is the text's preferred height plus the fixed addH.
                    _height = desTxt.preferredHeight + addH;
                }
                catch { }
            }
        }
    }
}
