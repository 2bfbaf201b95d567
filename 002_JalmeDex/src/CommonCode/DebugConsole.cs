/*
 * Shows an on-screen overlay with recent log lines and the latest error in two UI Text fields. The
 * Inst getter creates the instance from a loaded prefab on first use of any static member. The
 * instance is kept across scene loads and listens to Unity's threaded log event, sending errors
 * and exceptions to errorLog. log wraps each message in a rich-text color tag. getLogStr keeps
 * only the newest _maxLine entries.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;


namespace CommonCode {
    public class DebugConsole : MonoBehaviour {
        [SerializeField]
        int _maxLine = 16;

        [SerializeField]
        private bool _isOn;

        [SerializeField]
        private bool _showError;

        [SerializeField]
        Color _defaultColor = new Color(1, 1, 1, 1);

        [SerializeField]
        Text _error;

        [SerializeField]
        Text _log;

        private static Queue<string> _logList = new Queue<string>();

        /// <summary>
        /// _isInit stays true after the first creation, so the prefab is instantiated at most once
        /// and later calls get the stored _con.
        /// </summary>
        private static DebugConsole Inst {
            get {
                if (_isInit)
                    return _con;

                _con = Instantiate(ResLoader.Load<GameObject>("DebugConsole")).GetComponent<DebugConsole>();
                _con.name = "DebugConsole";
                _isInit = true;
                return _con;
            }
        }

        private static DebugConsole _con;

        private static bool _isInit;

        private void Awake() {
            // The error field stays hidden until an error is shown.
            Ex_GameObject.to(_error.gameObject, false);
            DontDestroyOnLoad(gameObject);

            Application.logMessageReceivedThreaded += onLog;
        }

        private void onLog(string condition, string stackTrace, LogType type) {
            if (type == LogType.Error || type == LogType.Exception) {
                errorLog(condition + "\n\n" + stackTrace);
            }
        }


        public static void errorLog(object msg) {
            // The message goes to Unity's log as a normal entry. onLog only handles Error and
            // Exception types, so this does not loop back into errorLog.
            Debug.Log(msg);
            if (Inst == null)
                return;

            if (!Inst._showError) {
                return;
            }

            Ex_GameObject.to(Inst._error.gameObject, true);
            _con._error.text = msg.ToString();
        }

        public static void log(object msg, Color color = default(Color)) {
            if (Inst == null)
                return;
            if (!Inst._isOn) {
                return;
            }

            // Any alpha below 1, including default(Color), uses _defaultColor. Example: (1,0,0,1)
            // becomes "ff0000ff".
            if (color.a < 1)
                color = Inst._defaultColor;

            int r = (int) (color.r * 255);
            int g = (int) (color.g * 255);
            int b = (int) (color.b * 255);
            int a = (int) (color.a * 255);

            string colorStr = $"{r.ToString("x2")}{g.ToString("x2")}{b.ToString("x2")}{a.ToString("x2")}";

            string str = $"<color=#{colorStr}>{(msg != null ? msg.ToString() : "null")}</color>";

            _con._log.text = getLogStr(str);
        }

        public static string getLogStr(string msg) {
            if (Inst == null) {
                return msg;
            }

            // With _maxLine 16, the 17th message drops the oldest one. The lines are joined with
            // '\n' and the trailing newline is cut at the end.
            _logList.Enqueue(msg);
            if (_logList.Count > _con._maxLine)
                _logList.Dequeue();

            var sb = new StringBuilder();
            foreach (var str in _logList) {
                sb.Append(str).Append('\n');
            }

            sb.Remove(sb.Length - 1, 1);

            return sb.ToString();
        }

        /// <summary>
        /// Does nothing while the console is off, so the queue and text are kept.
        /// </summary>
        public static void clear() {
            if (Inst == null)
                return;
            if (!Inst._isOn) {
                return;
            }

            _logList.Clear();
            _con._log.text = "";
        }
    }
}
