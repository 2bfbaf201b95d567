/*
 * Keeps the heartbeat going and tracks the online count and the registration result. Init must be
 * called to hook three handlers into MsgHandlerManager and to add Update to its per-frame list.
 * Each ResHeartMessage resets the timer from the server time. Update then sends the next
 * ReqHeartMessage once 15000 ms of local time have passed, and goes idle until the next reply.
 */
using System;
using UnityEngine;
using Network.Msg;

namespace Network 
{
    public class ServerManager : IManager
    {
        /// <summary>
        /// time is -1 while idle and the elapsed local milliseconds since the last reply while
        /// waiting; the other three hold millisecond values.
        /// </summary>
        private long time = -1, serverTime, nextHeartTime, startHearTimestamp;
        private int onlineNum;
        /// <summary>
        /// 初始化
        /// </summary>
        public void Init(Action<int> regist)
        {
            MsgHandlerManager mhm = (MsgHandlerManager)getManagerHandler("MsgHandlerManager");

            mhm.RegistHandler(ResHeartMessage.MSGID, msg =>
            {
                ResHeartMessage res = (ResHeartMessage)msg;
                this.serverTime = res.getServerTime();
                this.refNetxHeatTime();
            });

            mhm.RegistHandler(ResSynGangOnlineMessage.MSGID, msg =>
            {
                ResSynGangOnlineMessage res = (ResSynGangOnlineMessage)msg;
                this.onlineNum = res.getGangOnlineNum();
            });

            ///注册玩家返回消息
            mhm.RegistHandler(ResCurrencyCodeMessage.MSGID, msg =>
            {
                ResCurrencyCodeMessage rem = (ResCurrencyCodeMessage)msg;
                // Both branches pass the code to regist only for replies to
                // ReqRegistPlayerMessage. The call is queued through RunOnMainThread, so it runs
                // on a later Update.
                if (rem.getCode() == 0)
                {
                    if (regist != null && rem.getMsgId() == ReqRegistPlayerMessage.MSGID)
                    {
                        Debug.Log("操作成功");
                        mhm.RunOnMainThread(() => regist?.Invoke(rem.getCode()));
                    }
                }
                else
                {
                    if (regist != null && rem.getMsgId() == ReqRegistPlayerMessage.MSGID)
                    {
                        mhm.RunOnMainThread(() => regist?.Invoke(rem.getCode()));
                        Debug.Log("操作失败" + rem.getErrorContent());
                    }
                }
            });
            mhm.RegistUpdate(Update);
        }

        public int getGangOnlineNum() 
        {
            return this.onlineNum;
        }

        private void Update()
        {
            // Nothing happens before the first heartbeat reply, since time starts at -1 and
            // serverTime at 0.
            if (this.serverTime > 0 && time >= 0)
            {
                time = UnixTime(DateTime.Now) - startHearTimestamp;
                // Worked example: serverTime 1,000,000 gives nextHeartTime 1,015,000, so the
                // request goes out once 15,000 ms have elapsed locally since the reply.
                if (this.serverTime + time >= nextHeartTime)
                {
                    this.sendHeartMsg();
                    // Setting -1 stops repeats until the next reply calls refNetxHeatTime.
                    time = -1;
                }
            }
        }

        public void sendHeartMsg() 
        {
            ReqHeartMessage message = new ReqHeartMessage();
            TCPClientManager.Instance.sendMsgToServer(message);
            Debug.Log("发送心跳");
        }

        public void registMyData(string userId, int gangId) 
        {
            // A null or empty id, or a gang id of 0, is rejected with a log message and nothing is
            // sent.
            if (userId == null || userId.Equals("") || gangId == 0) 
            {
                Debug.Log("注册失败,参数错误");
                return;
            }
            Debug.Log("注册玩家信息");
            ReqRegistPlayerMessage req = new ReqRegistPlayerMessage();
            req.setUserId(userId);
            req.setGangId(gangId);
            TCPClientManager.Instance.sendMsgToServer(req);
        }

        public void refNetxHeatTime()
        {
            this.nextHeartTime = this.serverTime + 15000;
            time = 0;
            startHearTimestamp = UnixTime(DateTime.Now);
        }

        private long UnixTime(DateTime datetime)
        {
            return new DateTimeOffset(datetime).ToUnixTimeMilliseconds();
        }

        public bool isSendHeartMsg()
        {
            return true;
        }
    }
}
