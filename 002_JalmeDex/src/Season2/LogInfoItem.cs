/*
 * Renders one log entry: a time stamp, reformatted when it parses, and a title, description and
 * icon from a bean chosen by log type. LogTypeColorSet maps log types to colours; one set tints
 * the description and another tints the icon.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Season2
{
    [Serializable]
    public class LogTypeColorSet
    {
        public Color newCavalier;
        public Color newDept;
        public Color delDept;

        /// <summary>
        /// Both ghost types share newCavalier; any other type falls back to newDept.
        /// </summary>
        public Color GetColor(LogType type)
        {
            switch (type)
            {
                case LogType.NewDept:
                    return newDept;
                case LogType.DelDept:
                    return delDept;
                case LogType.NewGhost:
                    return newCavalier;
                case LogType.DelGhost:
                    return newCavalier;
            }

            return newDept;
        }

        /// <summary>
        /// Unity's ColorUtility returns RGBA hex without a leading '#'.
        /// </summary>
        public string GetStringColor(LogType type)
        {
            return ColorUtility.ToHtmlStringRGBA(GetColor(type));
        }
    }

	public class LogInfoItem : MonoBehaviour
	{
		
		public Image iconImg;
		public Text labelTxt;
		public Text timeTxt;
		public Text desTxt;
		public LogTypeColorSet infoColor;// 文本
		public LogTypeColorSet iconColor;
		public Vector2 iconMaxSize = new Vector2(100,100);

		private const string DATE_TIME_FORMATE = "yyyy/MM/dd HH:mm:ss";
		public void Show(LogDomain logDomain)
		{
			var createStr = logDomain.createTime;
			// If createTime does not parse, the raw string is shown unchanged inside the brackets.
			try
			{
				createStr = System.DateTime.Parse(createStr).ToString(DATE_TIME_FORMATE);
			}
			catch
			{
			}
			timeTxt.text = "["+createStr+"]";
			// Text and sprite are set before the icon is tinted and sized, so sizing uses the new
			// sprite.
			DoLogShow(logDomain);
			iconImg.color = iconColor.GetColor(logDomain.logType);
			if (logDomain.logType == LogType.NewGhost||logDomain.logType == LogType.DelGhost)
			{
				iconImg.SetPerfectNativeSize(iconMaxSize);
			}
			else
			{
				iconImg.SetPerfectNativeSize(iconMaxSize);
			}
		}

		private void DoLogShow(LogDomain logDomain)
		{
			var bean = LogInfoBeanUtil.CreateLogInfoBeanByType(logDomain.logType);
			// With no bean, or when a step throws, the exception is swallowed and fields not yet
			// set keep their previous values.
			if (bean != null)
			{
				try
				{
					bean.ParseInfoString(logDomain.info);
					this.labelTxt.text = bean.GetUITile();
					this.desTxt.text = bean.GetUIDescription(infoColor.GetColor(logDomain.logType));
					this.iconImg.sprite=bean.GetUIIcon();
				}
				catch
				{
				}
			}
		}
	}
}
