/*
 * Scrolling ticker that shows the first entry of the player's log with a timestamp. CreateInstance
 * keeps a single instance. It parents that instance under the top nav bar's goldGemFrame when a
 * Ui_TopNavBar exists, otherwise under Season4Canvas. Update alternates between two modes. On
 * refresh, it rebuilds the text from logs[0] and moves it back to the start position. Otherwise,
 * it scrolls left until the text has fully passed, which requests the next refresh.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Season4
{
    public class S4UITopLogoScroll : MonoBehaviour
    {
        /// <summary>
        /// Format used to normalize a log's createTime. An unparseable time is shown as stored.
        /// </summary>
        private const string DATE_TIME_FORMATE = "yyyy/MM/dd HH:mm:ss";
        private static S4UITopLogoScroll _instance;
        public static S4UITopLogoScroll instance
        {
            get
            {
                return _instance;
            }
        }

        public static void CreateInstance()
        {

            // Does nothing while an instance exists, so repeated calls never stack tickers.
            if (_instance == null)
            {
                var pre = CommonCode.ResLoader.Load<S4UITopLogoScroll>("Canvas_S4/S4UITopLogoScroll");

                Transform parent = null;
                var topBar = GameObject.FindObjectOfType<JalmeDex.Ui_TopNavBar>();
                if (topBar != null)
                {
                    // If no goldGemFrame child exists, Find returns null and Instantiate places
                    // the ticker at the scene root.
                    parent = topBar.transform.Find("goldGemFrame");
                    _instance = GameObject.Instantiate(pre, parent);
                    return;
                }
                parent = Season4Canvas.instance.transform;
                _instance = GameObject.Instantiate(pre, parent);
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

        public float speed = 100;
        public Color infoColor;
        /// <summary>
        /// If above 0, the scroll starts at x = width / 2 and ends once the text has moved its own
        /// width plus width / 2 past zero. Otherwise, the mask's width sets the start.
        /// </summary>
        public float width;
        public RectTransform maskRt;
        public Text logTxt;
        private StringBuilder _sb = new StringBuilder();
        void OnEnable()
        {
            logTxt.text = "";
            // Every enable clears the text and restarts the ticker on the next Update.
            _needRefresh = true;
        }

        private bool _needRefresh = false;

        public void Refresh()
        {
            _needRefresh = true;
        }

        void SetMsg(string str)
        {
            logTxt.text = str;
            var rt = logTxt.rectTransform;
            var size = rt.sizeDelta;
            // Matches the rect width to the rendered text, so the end-of-scroll tests measure the
            // real message length.
            size.x = logTxt.preferredWidth;
            rt.sizeDelta = size;
        }

        void UpdatePos()
        {
            var rt = logTxt.rectTransform;
            
            var pos = rt.anchoredPosition;
            // Uses unscaled time, so the ticker still moves when timeScale is near zero, as after
            // ExitMenu.
            pos.x -= speed * Time.unscaledDeltaTime;
            rt.anchoredPosition = pos;

            if (width > 0)
            {
                // 容错
                if (-pos.x > rt.sizeDelta.x + width * 0.5f)
                {
                    _needRefresh = true;
                }
            }
            else
            {
                // Starting at the mask width, the text refreshes once x < -(text width), that is,
                // after mask width + text width of travel.
                if (-pos.x > rt.sizeDelta.x)
                {
                    _needRefresh = true;
                }
            }
        }
        void Update()
        {
            if (_needRefresh)
            {
                _needRefresh = false;
                
                // 刷新上框消息
                if (Season4Data.Data.self.log.logs.Count > 0)
                {
                    // Only the first log is shown. The same message repeats each cycle until the
                    // list changes.
                    var oneMsg = Season4Data.Data.self.log.logs[0];
                    var logInfoBean = S4LogInfoBeanUtil.CreateLogInfoBeanByType(oneMsg.logType);
                    if (logInfoBean != null)
                    {
                        try
                        {
                            var timeStr = oneMsg.createTime;
                            try
                            {
                                timeStr = System.DateTime.Parse(timeStr).ToString(DATE_TIME_FORMATE);
                            }
                            catch
                            {

                            }
                            
                            logInfoBean.ParseInfoString(oneMsg.info);
                            _sb.Clear();
                            _sb.Append("[");
                            _sb.Append(timeStr);
                            _sb.Append("]");
                            var str = logInfoBean.GetUIDescription(infoColor);
                            _sb.Append(str);
                            
                            SetMsg(_sb.ToString());
                        }
                        catch
                        {

                        }
                    }
                }

                // 计算pos
                var rt = logTxt.rectTransform;
                // Runs on every refresh, even when the logs are empty or the message didn't
                // change, so the ticker always restarts from the right.
                var pos = rt.anchoredPosition;
                var size = maskRt.sizeDelta;
                if (width > 0)
                {
                    pos.x = width * 0.5f;
                }
                else
                {
                    pos.x = size.x;
                }

                rt.anchoredPosition = pos;
            }
            else
            {
                UpdatePos();
            }
        }
    }
}
