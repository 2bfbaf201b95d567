/*
 * Every frame, shows the unread chat badge when the count is positive, capped at 99 (150 shows
 * "99"), plus an extra mark while an @ message is pending.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Season7 {
    public class S7UINewChatMsgTip : MonoBehaviour
    {
        public Text msgCounTxt;
        public GameObject atTip;
        public GameObject tipRoot;

        void Update()
        {
            if (S7Data.Data.newChatMsgCount > 0)
            {
                tipRoot.SetActive(true);
                int count = S7Data.Data.newChatMsgCount;
                count = Mathf.Min(99, count);
                msgCounTxt.text = count + "";
                // The @ mark is updated only while the badge is visible.
                atTip.SetActive(S7Data.Data.hasAtMsg);
            }
            else
            {
                tipRoot.SetActive(false);
            }
        }
    }
}
