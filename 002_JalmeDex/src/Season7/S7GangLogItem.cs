/*
 * A single gang log row. It picks a localized template by opType, fills in the user's game name,
 * formats opDate with S7DateUtil and resizes the row to fit the text.
 */
using DataNet;
using Season2;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
namespace Season7
{
    public class S7GangLogItem : MonoBehaviour
    {
        public Text desTxt;
        public Text timeTxt;
        public float heightAdd = 0;
        public void Show(GangMemberUpLogEntity logEntity)
        {
            // An op type without a case leaves the description empty.
            string des = "";
            switch (logEntity.opType)
            {
                case GangUpLogType.CREATE:
                    des = CommonCode.Ex.local("s7_logType_createGang");
                    des = string.Format(des, logEntity.userGameName);
                    break;
                case GangUpLogType.ENTERGANG:
                    des = CommonCode.Ex.local("s7_logType_joinGang");
                    des = string.Format(des, logEntity.userGameName);
                    break;
                case GangUpLogType.EXITGANG:
                    des = CommonCode.Ex.local("s7_logType_exitGang");
                    des = string.Format(des, logEntity.userGameName);
                    break;
                case GangUpLogType.REFUSEGANGAPPLAY:
                    des = CommonCode.Ex.local("s7_logType_refuseApply");
                    des = string.Format(des, logEntity.userGameName);

                    break;
                case GangUpLogType.KICKOUT:
                    des = CommonCode.Ex.local("s7_logType_kickOut");
                    des = string.Format(des, logEntity.userGameName);
                    break;
                case GangUpLogType.BANMEMBER:
                    des = CommonCode.Ex.local("s7_logType_banMember");
                    des = string.Format(des, logEntity.userGameName);
                    break;
            }
            desTxt.text = des;
            string t = GetTimeDes(logEntity.opDate);
            timeTxt.text = t;
            // The height must be set after the text is assigned, because it is measured from the
            // text's preferred height.
            RefreshHeight();
        }
        string GetTimeDes(string timeStr)
        {
             return S7DateUtil.GetTimeDes(timeStr);
        }
        /// <summary>
        /// The height is desTxt.preferredHeight plus heightAdd, and the width is unchanged. For
        /// example, a preferred height of 48 with heightAdd 20 gives 68.
        /// </summary>
        void RefreshHeight()
        {
            RectTransform trans = this.transform as RectTransform;
            var newHeight = desTxt.preferredHeight;
            var size = trans.sizeDelta;
            size.y = newHeight + heightAdd;
            trans.sizeDelta = size;
        }
    }
}
