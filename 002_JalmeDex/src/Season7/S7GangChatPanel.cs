/*
 * The gang chat screen. Show rebuilds the whole list from S7Data.Data.chatMsgs. While the panel is
 * enabled, OnReceiveMsg queues incoming messages, and Update turns them into items and tweens the
 * scroll to the bottom. A mention is kept in _nowAtUserGID/_nowAtUserName and shown as an "@name "
 * prefix in the input field, which GetRealMsg strips before sending. The emoticon and mention
 * panels close each other. Sending does not add the message to the list locally; it only calls
 * S7ChatDao.SendMsg.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DataNet;
using DG.Tweening;
using DG.Tweening.Core;
using Season1;
using Season2;
using Season4;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
namespace Season7
{
    public class S7GangChatPanel : AS7GangPanel
    {
        public Color atColor = Color.green;
        public S7ChatMsgItem msgPre;
        public S7ChatTime timePre;
        /// <summary>
        /// Holds time rows and message items in display order, and Refresh destroys all of them.
        /// </summary>
        List<GameObject> _msgs = new List<GameObject>();
        /// <summary>
        /// Filled by OnReceiveMsg and emptied by Update, so items are built on the frame loop
        /// rather than inside the event.
        /// </summary>
        List<S7ChatMsgEntity> _newMsgs = new List<S7ChatMsgEntity>();
        public ScrollRect scroll;
        public Text onlineCountTxt;
        public InputField msgField;
        public S7ChatPhizPanel phizPanel;
        public S7ChatAtPanel atPanel;
        public S7ComChatBtt phizBtt;
        public S7ComChatBtt atBtt;
        public Toggle chatWindowToggle;
        /// <summary>
        /// When this is non-null the outgoing message is a mention; _nowAtUserName is used only to
        /// build the visible prefix.
        /// </summary>
        string _nowAtUserGID;
        string _nowAtUserName;
        void Start()
        {
            msgPre.gameObject.SetActive(false);
            timePre.gameObject.SetActive(false);
            atPanel.onSelectMemberEvent = OnSelectAtMember;
            phizPanel.onSelectPhiz = OnSelectPhiz;

            phizBtt.onClickEvent = OnClickPhizBtt;
            atBtt.onClickEvent = OnClickAtBtt;

            msgField.onValueChanged.AddListener(OnMsgFieldValueChanged);
            chatWindowToggle.onValueChanged.AddListener(OnChatWindowToggleChanged);
        }

        void OnChatWindowToggleChanged(bool value)
        { 
            // Saves only when the stored flag differs, so setting isOn from Show with the stored
            // value causes no save.
            if(S7Data.Data.self.showChatWindow!=chatWindowToggle.isOn){
                S7Data.Data.self.showChatWindow=chatWindowToggle.isOn;
                S7Dao.Save(false);
            }
        }


        string GetShowPreStr()
        {
            // For example, the name "Ann" gives the prefix "@Ann ".
            if(_nowAtUserGID!=null){
                return "@"+_nowAtUserName+" ";
            }
            return "";
        }
        void OnMsgFieldValueChanged(string value)
        {
            // Clearing the field also drops the mention and the highlighted member in the mention
            // panel.
            if(string.IsNullOrEmpty(msgField.text))
            {
                this._nowAtUserGID=null;
                this._nowAtUserName=null;
                atPanel.CancelSelect();
            }else
            {
                if(this._nowAtUserGID!=null)
                {
                    string txt = msgField.text;
                    string preStr = this.GetShowPreStr();
                    // If the user edits into the prefix, for example by deleting the space from
                    // "@Ann hi", the whole field and the mention are cleared, so a broken prefix
                    // is never sent as text.
                    if(!txt.StartsWith(preStr))
                    {
                        this._nowAtUserGID=null;
                        this._nowAtUserName=null;
                        msgField.text = "";
                        atPanel.CancelSelect();
                        return;
                    }
                    
                }
            }
            
        }
        void OnClickPhizBtt(S7ComChatBtt btt)
        {
            // Opening either panel always closes the other one and deselects its button.
            this.atPanel.Hide();
            this.atBtt.Select(false);

            if(btt.isSelect)
            {
                btt.Select(false);
                this.phizPanel.Hide();
            }
            else
            {
                btt.Select(true);
                this.phizPanel.Show();
            }
        }
        void OnClickAtBtt(S7ComChatBtt btt)
        {
            this.phizBtt.Select(false);
            this.phizPanel.Hide();

             if(btt.isSelect)
            {
                btt.Select(false);
                this.atPanel.Hide();
            }
            else
            {
                btt.Select(true);
               this.atPanel.Show();
               // Highlights the member already mentioned, or passes null when there is no mention.
               this.atPanel.SelectByUGID(this._nowAtUserGID);
            }
        }
        void OnSelectAtMember(string userGId,string userName)
        {
            // The text is read before the mention changes, because GetRealMsg strips the length of
            // the current prefix. For example, "@Ann hi" becomes "@Bob hi" when Bob is picked.
            string msg = this.GetRealMsg();
            this._nowAtUserGID=userGId;
            this._nowAtUserName=userName;
            string t =  GetShowPreStr()+msg;
            msgField.text = t;
        }
        string GetRealMsg()
        {
            string txt = msgField.text;
            if(this._nowAtUserGID!=null)
            {
                string realMsg;
                string preStr = this.GetShowPreStr();
                // For example, a field holding only "@Ann " gives an empty message.
                if(txt.Length<=preStr.Length)
                {
                    realMsg = "";
                }else
                {
                    realMsg = txt.Substring(preStr.Length);
                }
                return realMsg;
            }
            return txt;
        }
        
        void OnEnable()
        {
            // The panel listens only while it is enabled, so no messages are queued while it is
            // hidden.
            S7ChatDao.onReceiveMsg+=OnReceiveMsg;
        }
        
        void OnDisable()
        {
            S7ChatDao.onReceiveMsg -= OnReceiveMsg;
        }
        void OnReceiveMsg(S7ChatMsgEntity newMsg)
        {
            this._newMsgs.Add(newMsg);
        }
        
        public override void Show()
        {
            // Resets the mention and closes both sub-panels before the list is rebuilt.
            S7Data.Data.hasAtMsg=false;
            S7ChatDao.CheckHistroyChats();
            _nowAtUserName=null;
            _nowAtUserGID=null;
            this.phizPanel.gameObject.SetActive(false);
            this.atPanel.gameObject.SetActive(false);
            phizBtt.Select(false);
            atBtt.Select(false);

            this.chatWindowToggle.isOn= S7Data.Data.self.showChatWindow;

            base.Show();
            // Clearing the field raises OnMsgFieldValueChanged, which also cancels the mention
            // panel selection.
            msgField.text = "";
            Refresh();
            // A normalized position of 0 is the bottom of the list, where the newest message is.
            this.scroll.verticalNormalizedPosition = 0;
        }
        public override void Hide()
        {
           
            base.Hide();
        }
        
        void Refresh()
        {
            // Opening the list resets the new-message counter.
            S7Data.Data.newChatMsgCount=0;
            
            
            foreach (var msg in _msgs)
            {
                GameObject.Destroy(msg.gameObject);
            }
            _msgs.Clear();
            // Queued messages not yet added are discarded along with the old items.
            _newMsgs.Clear();
            for (int i = 0; i < S7Data.Data.chatMsgs.Count; i++)
            {
                var chatMsg = S7Data.Data.chatMsgs[i];
                var msg = this.AddChatMsg(chatMsg);
                // Messages whose item failed to show are removed from the stored history; i--
                // keeps the loop on the element that moved into slot i.
                if (msg == null)
                {
                    S7Data.Data.chatMsgs.RemoveAt(i);
                    i--;
                    continue;
                }
            }

            int online = 0;
            if (S7Data.Data.gangInfo != null)
            {
                online = S7Data.Data.gangInfo.gangCurNum;

            }
            // Shows online members over gangCurNum, and uses 0 as the total when gangInfo is
            // missing.
            onlineCountTxt.text = S7ChatDao.GetOnLineCount().ToString()+"/"+online.ToString();
        }
        /// <summary>
        /// The timestamp of the last message added, used to decide whether a new time row is
        /// needed.
        /// </summary>
        long _lastMsgTime = 0;
        S7ChatMsgItem AddChatMsg(S7ChatMsgEntity chatMsg)
        {
            DateTime createTime = DateUtil.ParseTimeStamp(chatMsg.createTime);
            createTime = DateUtil.GetRealTimeFromGreen(createTime);
            long createTimeStamp = DateUtil.GetTimeStamp(createTime);
            // A time row is added for the first entry or when the gap exceeds 1000 * 60. With the
            // last message at 100000, a message at 160000 gets no row and one at 160001 does. The
            // comparison is with the previous message, not the last time row.
            if (_msgs.Count == 0 || createTimeStamp > _lastMsgTime + (1000 * 60))
            {
                string str = DateUtil.FormateDateTime(createTime);
                var t = GameObject.Instantiate(this.timePre, this.timePre.transform.parent);
                t.Show(str);
                _msgs.Add(t.gameObject);
            }
            _lastMsgTime = createTimeStamp;
            var msg = GameObject.Instantiate(this.msgPre, this.msgPre.transform.parent);
            msg.gameObject.SetActive(true);
            string userName;
            string head;
            bool right;
            // Your own messages sit on the right and use the local role name and head icon.
            if (chatMsg.sendUserId == S7Dao.myUserGID)
            {
                right = true;
                userName = JalmeDex.Game_SaveLoad.rwRoleName;
                head = JalmeDex.Game_SaveLoad.rwHeadIconId;
            }
            else
            {
                right = false;
                var memberInfo = S7Data.Data.GetFriendMemberInfoByUserGId(chatMsg.sendUserId);
                if (memberInfo != null)
                {
                    userName = memberInfo.gameUserName;
                    head = memberInfo.playerHead;
                }
                else
                {
                    // A sender missing from the member list is shown with an empty name and a null
                    // head.
                    userName = "";
                    head = null;
                }
            }
            // On failure the item is destroyed and null is returned, which Refresh uses to drop
            // the message.
            bool suc= msg.Show(userName, head, chatMsg.msgContent, right);
            if(suc){
                msg.ShowSendError(false);
                _msgs.Add(msg.gameObject);
                return msg;
            }else{
                    GameObject.Destroy(msg.gameObject);
                    return null;
            }
        }
        public void SendMsg()
        {
            string msg = this.GetRealMsg();
            // The text is filtered before it is wrapped into a mention or normal message.
            msg = Lang_Sensitive.getSafeStr(msg);
            // A mention may be sent with empty text; a plain message with empty text is not sent.
            if(this._nowAtUserGID!=null)
            {
                msg = S7ChatUtil.CreateAtMsg(this._nowAtUserGID,msg);
            }else
            {
                if (string.IsNullOrEmpty(msg))
                {
                    return;
                }
                msg = S7ChatUtil.CreateNormalMsg(msg);
            }
            this._nowAtUserGID=null;
            this._nowAtUserName=null;

            msgField.text = "";
            SendChatMsg(msg);
        }
        void SendChatMsg(string msg)
        {
            if (string.IsNullOrEmpty(msg))
            {
                return;
            }

            S7ChatDao.SendMsg(msg);

            msgField.text = "";
        }

        IEnumerator SetScrollPos()
        {
            // Waits one frame before tweening to the bottom (0) over 0.3 seconds.
            yield return null;
            scroll.DOVerticalNormalizedPos(0, 0.3f).UseCustomTimeScale();
        }

        void OnSelectPhiz(int phizIndex)
        {
            phizBtt.Select(false);
            this.phizPanel.Hide();
             var msg = S7ChatUtil.CreatePhizMsg(phizIndex);
            SendChatMsg(msg);

        }

        void Update()
        {
            if (_newMsgs.Count > 0)
            {
                for (int i = 0; i < _newMsgs.Count; i++)
                {
                    // The result is ignored here, so a message that fails to show is skipped but
                    // stays in the stored history.
                    this.AddChatMsg(_newMsgs[i]);
                }
                // Cancels any pending scroll so that only one scroll tween starts per batch.
                this.StopAllCoroutines();
                this.StartCoroutine(SetScrollPos());
                _newMsgs.Clear();
            }
        }
    }
}
