/*
 * Scrolls the newest season log entry as one line of text across a masked strip, moving right to
 * left. A single static instance is created under the top navigation bar's gold and gem frame when
 * that bar exists, or under the season canvas otherwise. Update alternates between two phases.
 * When a refresh is flagged, it rebuilds the message from the first log and puts the text back at
 * the start position. Otherwise it moves the text left until it has fully passed, which flags the
 * next refresh.
 */
using UnityEngine;
using UnityEngine.UI;
using JalmeDex;
using CommonCode;
using System.Text;

namespace Season2
{
    public class UITopLogoScroll : MonoBehaviour
    {
        private const string DATE_TIME_FORMATE = "yyyy/MM/dd HH:mm:ss";

        static UITopLogoScroll _instance;
        public static UITopLogoScroll instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Calling this while an instance exists does nothing. DestroyInstance clears the reference
        /// so that a later call builds a fresh one.
        /// </summary>
        public static void CreateInstance()
        {
            if (_instance == null)
            {
                var prefab = ResLoader.Load<UITopLogoScroll>("Canvas_S2/UITopLogoScroll");
                Transform parent = null;

                var navbar = GameObject.FindObjectOfType<Ui_TopNavBar>();
                if (navbar != null)
                {
                    parent = navbar.transform.Find("goldGemFrame");
                    _instance = GameObject.Instantiate(prefab, parent);
                }
                else
                {
                    parent = Season2Canvas.instance.transform;
                    _instance = GameObject.Instantiate(prefab, parent);
                }
            }
        }
        public static void DestroyInstance()
        {
            if (_instance != null)
            {
                GameObject.Destroy(_instance.gameObject);
                _instance = null;
            }
        }

        public LogTypeColorSet infoColor;
    
        public float speed = 100;

        public RectTransform maskRt;
        public Text logTxt;

        StringBuilder _sb = new StringBuilder();
        bool _needRefresh;
        /// <summary>
        /// Clearing the text and flagging a refresh makes the first Update after enabling rebuild
        /// the message and restart the scroll.
        /// </summary>
        private void OnEnable()
        {
            CommonCode.Ex.textSet(logTxt, "", CommonCode.LangPack.rFontS);
            _needRefresh = true;
        }

        void SetMsg(string str)
        {
            CommonCode.Ex.textSet(logTxt, str, CommonCode.LangPack.rFontS);

            RectTransform rt = logTxt.rectTransform;

            Vector2 sizeDelta = rt.sizeDelta;
            // The width is set to the text's preferred width so that the end check in UpdatePos
            // knows when the last character has passed.
            sizeDelta.x = logTxt.preferredWidth;
            rt.sizeDelta = sizeDelta;

        }

        void UpdatePos()
        {
            RectTransform rt = logTxt.rectTransform;

            Vector2 anchoredPosition = rt.anchoredPosition;
            // Unscaled delta time keeps the text scrolling when the game is paused; at speed 100
            // it moves 100 units per second.
            anchoredPosition.x -= speed * Time.unscaledDeltaTime;
            rt.anchoredPosition = anchoredPosition;

            // For example, text 400 units wide triggers the refresh once x drops below -400.
            if (-anchoredPosition.x > rt.sizeDelta.x)
            {
                _needRefresh = true;
            }
        }

        private void Update()
        {
            if (_needRefresh)
            {
                _needRefresh = false;
                // With no logs the text keeps its last message, which simply scrolls again from
                // the start.
                if (Season2Data.Data.log.logs.Count > 0)
                {
                    //取逻辑
                    var logItemInfo = Season2Data.Data.log.logs[0];
                    var log = LogInfoBeanUtil.CreateLogInfoBeanByType(logItemInfo.logType);
                    if (log != null)
                    {
                        // Any exception while building the message leaves the previous text in
                        // place, and the repositioning below still runs.
                        try
                        {
                            string timeStr = logItemInfo.createTime;
                            try
                            {
                                // A createTime that fails to parse is shown as its raw string.
                                timeStr = System.DateTime.Parse(timeStr).ToString(DATE_TIME_FORMATE);
                            }
                            catch
                            {

                            }
                            log.ParseInfoString(logItemInfo.info);
                            _sb.Clear();
                            _sb.Append(log.GetUITile());
                            _sb.Append("[");
                            _sb.Append(timeStr);
                            _sb.Append("]");
                            string des = log.GetUIDescription(infoColor.GetColor(logItemInfo.logType));
                            _sb.Append(des);
                            SetMsg(_sb.ToString());
                        }
                        catch
                        {

                        }
                    }


                }


                var rt = this.logTxt.rectTransform;

                Vector2 anchoredPosition = rt.anchoredPosition;
                Vector2 sizeDelta = maskRt.sizeDelta;
                // Setting x to the mask's width restarts the scroll from that offset.
                anchoredPosition.x = sizeDelta.x;
                rt.anchoredPosition = anchoredPosition;
            }
            else
            {
                UpdatePos();
            }
        }
    }
}
