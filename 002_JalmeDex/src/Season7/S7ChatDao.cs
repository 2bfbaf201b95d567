/*
 * Connects the player to gang chat through TCPClientManager and keeps S7Data's chat list and the
 * onReceiveMsg listeners in step with it. ConnectChat must run first: its callback registers the
 * message handlers and loads chat history only after a successful connect. StopChat undoes that
 * registration and closes the connection. Outgoing messages are stored and shown locally before
 * they are sent, while incoming ones arrive through MsgReceiveHandler.
 */
using System;
using CommonCode;
using DataNet;
using Network;
using Network.Msg;
using Season2;
using JalmeDex;
using UnityEngine;

namespace Season7
{
    public class S7ChatDao
    {
        /// <summary>
        /// Raised for each message to display: the player's own messages come from SendMsg, and
        /// messages from other users come from MsgReceiveHandler.
        /// </summary>
        public static Action<S7ChatMsgEntity> onReceiveMsg;

        /// <summary>
        /// Falls back to 1 when the client or its server manager is not available.
        /// </summary>
        public static int GetOnLineCount()
        {
            if (TCPClientManager.Instance != null && TCPClientManager.Instance.getServerManager() != null)
            {
                return TCPClientManager.Instance.getServerManager().getGangOnlineNum();
            }
            return 1;
        }

        public static bool IsConnected()
        {
            if (TCPClientManager.Instance.IsConnect())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The message is stored and announced to listeners before sending, and is flagged
        /// sendError if there is no connection at that moment; the send call is still made in that
        /// case. Returns the stored entity.
        /// </summary>
        public static S7ChatMsgEntity SendMsg(string msg)
        {
            var entity = S7Data.Data.AddMyChatMsg(msg);
            if (!IsConnected())
            {
                entity.sendError = true;
            }

            onReceiveMsg?.Invoke(entity);
            TCPClientManager.Instance.getChatManager().sendGangChatMsg(msg);
            Game_ExFunc.sendGa("s7", new[] { "chat" });
            return entity;
        }

        /// <summary>
        /// Handlers are removed only if DoConnect registered them, as tracked by _hasAddListen; the
        /// connection is closed either way.
        /// </summary>
        public static void StopChat()
        {
            if (_hasAddListen)
            {
                _hasAddListen = false;
                TCPClientManager.Instance.RemoveMsgHandler(101201, MsgReceiveHandler);
                TCPClientManager.Instance.RemoveMsgHandler(102201, MsgOptHandler);
            }

            TCPClientManager.Instance.closeMSGServer();
        }

        public static void CheckHistroyChats()
        {
            try
            {
                if (TCPClientManager.Instance != null && TCPClientManager.Instance.getChatManager() != null)
                {
                    var res = TCPClientManager.Instance.getChatManager().getHistoryMsgBean();

                    if (res != null)
                    {
                        foreach (var msgEntity in res)
                        {
                            var entity = new S7ChatMsgEntity();
                            entity.sendUserId = msgEntity.getSendUserId();
                            entity.msgContent = msgEntity.getMsgContent();
                            entity.createTime = msgEntity.getCreateTime();
                            // History entries are stored with the second argument true, unlike
                            // live messages in MsgReceiveHandler.
                            S7Data.Data.AddReceiveChatMsg(entity, true);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure while reading history is only logged, so the connect callback still
                // finishes, just without history.
                Debug.LogException(e);
            }
        }

        static bool _hasAddListen;

        public static void ConnectChat()
        {
            DoConnect();
        }

        static void DoConnect()
        {
            // Without member info for the player there is no gang id to join, so nothing connects.
            var member = S7Data.Data.GetMyMemberInfo();
            if (member == null)
            {
                return;
            }

            TCPClientManager.Instance.Init(S7Dao.myUserGID, member.gangId,
                (int code) =>
                {
                    if (code == 0)
                    {
                        _hasAddListen = true;

                        // Removing the handlers before registering them keeps each handler from
                        // being attached twice if this callback runs more than once.
                        TCPClientManager.Instance.RemoveMsgHandler(101201, MsgReceiveHandler);
                        TCPClientManager.Instance.RemoveMsgHandler(102201, MsgOptHandler);
                        TCPClientManager.Instance.RegistHandler(101201, MsgReceiveHandler);
                        TCPClientManager.Instance.RegistHandler(102201, MsgOptHandler);
                        //消息监听注册
                        CheckHistroyChats();
                    }
                    else
                    {
                        Debug.Log("聊天连接失败:" + code);
                    }
                });
            TCPClientManager.Instance.connectMSGServer();
        }

        static void MsgReceiveHandler(Message msg)
        {
            var sMsg = (ResChatMessageMessage)msg;
            S7ChatMsgEntity entity = new S7ChatMsgEntity();
            entity.sendUserId = sMsg.getSendUserId();
            entity.msgContent = sMsg.getMsgContent();
            entity.createTime = sMsg.getCreateTime();
            S7Data.Data.AddReceiveChatMsg(entity, false);
            // The player's own messages are still stored when they arrive here but are not
            // announced again, since SendMsg already raised onReceiveMsg for them.
            if (entity.sendUserId != S7Dao.myUserGID)
                onReceiveMsg?.Invoke(entity);
        }

        static void MsgOptHandler(Message msg)
        {
        }
    }
}
