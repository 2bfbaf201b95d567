/*
 * Displays one chat entry, either as a battle-result notice or as a left or right message bubble,
 * and sets its own RectTransform height to fit what is shown. Show parses the raw message once and
 * chooses the branch from the parsed type. It returns false when a battle notice names a user that
 * GetFriendMemberInfoByUserGId cannot find, and S7GangChatPanel.AddChatMsg then destroys the item
 * and drops the message.
 */
using Season2;
using Season4;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace Season7 
{
    public class S7ChatMsgItem : MonoBehaviour
    {
        public S7ChatMsg leftMsg;
        public S7ChatMsg rightMsg;
        
        public RectTransform attackPointRoot;
        public Text attackPMsgTxt;
        public void ShowSendError(bool value)
        {
            rightMsg.ShowSendError(value);
        }
        public bool Show(string userName,string headId,string msg,bool right)
        {
            // The raw string is parsed once, and both branches read only this parsed content.
            ChatMsgContent content=S7ChatUtil.ParseChatContent(msg);
            if (content.type == ChatMsgType.FinishBattle)
            { 
                attackPointRoot.gameObject.SetActive(true);
                leftMsg.gameObject.SetActive(false);
                rightMsg.gameObject.SetActive(false);
                var userInfo=S7Data.Data.GetFriendMemberInfoByUserGId(content.userGID);
                string name;
                if (userInfo != null)
                {
                    name = userInfo.gameUserName;
                }
                else
                {
                    // By this point the notice root is already active and both bubbles are hidden,
                    // so the item must not be shown as it is; the caller destroys it when it gets
                    // false.
                    return false;
                }
                string gangName = content.gangName;
                string pointStr = "<b>"+name+"</b>";
                // The index is zero-based and is displayed one higher, so index 0 shows as battle
                // point 1.
                string battlePointStr = CommonCode.Ex.local("s7_battlePoint")+(content.index + 1);
                string msgStr = string.Format( CommonCode.Ex.local("s7_chatMsg_attck"),pointStr,"["+gangName+"]",battlePointStr,content.star);
                attackPMsgTxt.text = msgStr;
                RectTransform trans = this.transform as RectTransform;
                var size = trans.sizeDelta;
                var size2 = attackPointRoot.sizeDelta;
                // Only the height is copied from the notice root; the item keeps its own width.
                size.y = size2.y;
                trans.sizeDelta = size;
                return true;                
            }
            else
            {
                // Hides the notice root so that only the chosen bubble is visible.
                attackPointRoot.gameObject.SetActive(false);
            }
            S7ChatMsg useMsg;
            if (right)
            {
                useMsg = rightMsg;
                leftMsg.gameObject.SetActive(false);
                rightMsg.gameObject.SetActive(true);
            }
            else
            {
                useMsg = leftMsg;
                leftMsg.gameObject.SetActive(true);
                rightMsg.gameObject.SetActive(false);
            }
            
            useMsg.Show(userName, headId, content);
            
            {
                // The height is taken from the bubble after useMsg.Show has filled it, so the row
                // matches the new content.
                RectTransform trans = this.transform as RectTransform;
                var size = trans.sizeDelta;
                size.y = useMsg.GetHeight();
                trans.sizeDelta = size;
            }
            return true;
        }
    }
}
