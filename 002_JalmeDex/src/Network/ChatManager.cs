/*
 * Keeps the chat history list most recently pushed by the server. init registers a handler for
 * message id 101203 with MsgHandlerManager; the handler casts the message to ResChatMsgsMessage
 * and replaces the stored list. sendGangChatMsg wraps text in a ReqChatMessageMessage and sends it
 * through the TCPClientManager singleton.
 */
using System;
using System.Collections.Generic;
using Network.Msg;
using UnityEngine;

namespace Network
{
    public class ChatManager : IManager
    {
        public void init()
        {
            ((MsgHandlerManager)getManagerHandler("MsgHandlerManager")).RegistHandler(101203, (Network.Msg.Message msg) =>
            {
                ResChatMsgsMessage resChatMsgsMessage = (ResChatMsgsMessage)msg;
                msgBeans = resChatMsgsMessage.getMsgBeans();
                for (int i = 0; i < msgBeans.Count; i++)
                {
                    Debug.Log("收到历史消息:" + msgBeans[i].getMsgContent());
                    Debug.Log("收到历史消息:" + msgBeans.Count);

                }

            });
        }



        #region 发送消息

        /// <summary>
        /// 发送消息
        /// </summary>
        public void sendGangChatMsg(string msgContent)
        {
            ReqChatMessageMessage reqChatMessageMessage = new ReqChatMessageMessage();
            reqChatMessageMessage.setMsgContent(msgContent);
            TCPClientManager.Instance.sendMsgToServer(reqChatMessageMessage);
        }
        #endregion

        /// <summary>
        /// Null until the first 101203 message has been handled, so getHistoryMsgBean returns null
        /// before then; each message replaces the whole list rather than appending to it.
        /// </summary>
        List<MsgBean> msgBeans;
        #region 获取历史帮会聊天记录
        /// <summary>
        /// 获取历史帮会聊天记录
        /// </summary>
        public List<MsgBean> getHistoryMsgBean()
        {
            Debug.Log("获取历史消息:getHistoryMsgBean");
            return msgBeans;
        }
        #endregion
    }
}
