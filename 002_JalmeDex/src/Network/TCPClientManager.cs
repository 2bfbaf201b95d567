/*
 * Owns the chat connection as a lazily created singleton component. Start loads the chat server
 * address, then adds MsgHandlerManager, ChatManager and ServerManager as components linked through
 * a name map. It connects if Init has already stored a user id and a positive gang id.
 * connectMSGServer creates one TCPClient and wires its open, disconnect and reconnect notices to
 * OpenConnect, Disconnect and Reconnect, which register user data and forward to Init's callbacks.
 * Sending and handler registration pass straight through to TCPClient and MsgHandlerManager.
 */
using System;
using System.Collections.Generic;
using Network.Msg;
using UnityEngine;

namespace Network
{
    public class TCPClientManager : MonoBehaviour
    {
        private static TCPClientManager _instance;

        public static TCPClientManager Instance
        {
            get
            {
                // The first access creates a GameObject carrying this component. closeMSGServer
                // destroys it and clears _instance, so a later access builds a new one, whose
                // Start loads the address and managers again.
                if (_instance == null)
                {
                    var go = new GameObject("TcpManager");
                    _instance = go.AddComponent<TCPClientManager>();
                }

                return _instance;
            }
        }

        /// <summary>
        /// 消息客户端
        /// </summary>
        private TCPClient msgClient;

        /// <summary>
        /// 消息消息处理
        /// </summary>
        private MsgHandlerManager msgHandlerManager;

        private Dictionary<string, IManager> managersMap = new Dictionary<string, IManager>();



        private Action connectOpen;
        private Action<string> connectClose;
        private Action reconnect;
        private Action<int> regist;

        private string userId;


        bool isReConnect = true;
        public void Start()
        {
            // Code 0 means the address loaded, and only then do the managers exist; before that,
            // connectMSGServer and the handler methods have no MsgHandlerManager.
            DataNet.NetGateDao.LoadChatServer((int code) =>
            {
                if (code == 0)
                {
                    InitManagers();
                    // Init must have stored userId and a gangId above 0 before this callback runs;
                    // otherwise nothing connects until connectMSGServer is called.
                    if (userId != null && !userId.Equals("") && gangId > 0)
                    {
                        connectMSGServer();
                    }
                    else
                    {
                        Debug.Log("未初始参数");
                    }
                }
                else
                {
                    Debug.Log("初始化失败,加载聊天服务器地址失败" + code);
                }
            });
        }

        /// <summary>
        /// 网络连接状态
        /// </summary>
        public bool IsConnect()
        {
            if (msgClient == null)
            {
                return false;
            }
            else
            {
                return msgClient.isConnect();
            }
        }



        /// <summary>
        /// 重新注册玩家数据，类似换帮会了
        /// </summary>
        public void Init(string userId, int gangId, Action<int> regist)
        {
            // Only an existing user whose id changed, or whose gang changed while connected,
            // re-registers in place. For example, the same user with a new gang while disconnected
            // takes the else branch and just stores the new gang, which OpenConnect sends on the
            // next connect.
            if (this.userId != null && !this.userId.Equals("") && (!this.userId.Equals(userId) || (this.gangId != gangId && IsConnect())))
            {
                if (IsConnect())
                {
                    ReRegistMyData(userId, gangId);
                }
                else
                {
                    Debug.Log("检查网络连接");
                    if (regist != null)
                    {
                        // Reports 1 to regist, as the full Init does when parameters are missing.
                        regist(1);
                    }
                }
            }
            else
            {
                // This path sets connectOpen, connectClose and reconnect to null and turns
                // reconnecting on, so setConnectOpen and setConnectClose have to be called after
                // it.
                Init(regist, null, null, null, true, userId, gangId);
            }
        }

        public void Init(Action<int> regist, Action connectOpen, Action<string> connectClose, Action reconnect, bool isReconnect, string userId, int gangId)
        {
            // Missing parameters leave every stored field unchanged. A negative gangId passes this
            // check, but Start, which needs a gangId above 0, will not connect with it.
            if (userId == null || userId.Equals("") || gangId == 0)
            {
                Debug.Log("缺少帮会聊天必要参数，帮会聊天不会开启！");
                if (regist != null)
                {
                    regist(1);
                }
                return;
            }
            this.connectOpen = connectOpen;
            this.connectClose = connectClose;
            this.reconnect = reconnect;
            this.isReConnect = isReconnect;
            // regist reaches ServerManager only when InitGameManager runs, so it has to be stored
            // before the address load finishes.
            this.regist = regist;
            this.userId = userId;
            this.gangId = gangId;
        }

        public void setConnectOpen(Action connectOpen)
        {
            this.connectOpen = connectOpen;
        }

        public void setConnectClose(Action<string> connectClose)
        {
            this.connectClose = connectClose;
        }

        public void setReconnect(bool isReconnect)
        {
            this.isReConnect = isReconnect;
        }

        /// <summary>
        /// 初始化其他管理类
        /// </summary>
        private void InitManagers()
        {

            try
            {

                //这样实现的主要目的，除了抽象出管理模块，更主要想达到各个管理模块的解耦
                this.AddManager<MsgHandlerManager>("MsgHandlerManager");
                // MsgHandlerManager is added first because ChatManager.init looks it up by name
                // while InitGameManager runs.
                this.msgHandlerManager = (MsgHandlerManager)GetManager("MsgHandlerManager");
                //初始化所有管理器
                InitGameManager();

            }
            catch (Exception e)
            {
                // A failure here, such as a duplicate name from Dictionary.Add, is only logged,
                // and managers added so far stay in place.
                Debug.Log("异常=======");
                Debug.Log(e.Message);
            }
        }

        /// <summary>
        /// 添加一个管理类
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        private void AddManager<T>(string name) where T : IManager
        {
            // Each manager is a component on this GameObject, so destroying it in closeMSGServer
            // removes them all. getManagerHandler lets each manager look up the others by name.
            var c = gameObject.AddComponent<T>();
            c.getManagerHandler = GetManager;
            // Dictionary.Add throws ArgumentException if the name is already registered.
            managersMap.Add(name, c);
        }
        /// <summary>
        /// 获取一个管理模块
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public IManager GetManager(string name)
        {
            // Returns null for unknown names, so the casting getters return null before
            // InitManagers has run.
            if (managersMap.ContainsKey(name))
                return managersMap[name];
            return null;
        }


        public ChatManager getChatManager()
        {
            return (ChatManager)GetManager("chatManager");
        }

        public ServerManager getServerManager()
        {
            return (ServerManager)GetManager("serverManager");
        }

        #region 各管理器模块
        private void InitGameManager()
        {
            // These names must match the strings that getChatManager and getServerManager look up.
            AddManager<ChatManager>("chatManager");
            ((ChatManager)GetManager("chatManager")).init();
            AddManager<ServerManager>("serverManager");
            ((ServerManager)GetManager("serverManager")).Init(regist);

        }
        #endregion

        #region 连接终端服务器
        /// <summary>
        /// 连接帮会聊天服务器
        /// </summary>
        public void connectMSGServer()
        {
            // msgHandlerManager is set by InitManagers, so this returns early until Start's
            // address load has succeeded.
            if (msgHandlerManager == null)
            {
                Debug.Log("还没准备好");
                return;
            }
            // The TCPClient is created once and reused, and its Connect returns early if it is
            // already connected to the same address.
            if (msgClient == null)
            {
                msgClient = new TCPClient(msgHandlerManager);
                msgClient.onOpen = OpenConnect;
                msgClient.onDisconnect = Disconnect;
                msgClient.onReconnect = Reconnect;
            }
            msgClient.Connect(DataNet.NetGateDao.serverUrlsModel.chatServerAddress.address,
                    DataNet.NetGateDao.serverUrlsModel.chatServerAddress.port);
        }
        #endregion

        #region 断开服务器

        /// <summary>
        /// 关闭消息服务器
        /// </summary>
        public void closeMSGServer()
        {
            if (msgClient != null)
            {
                msgClient.serverClose();
            }
            // The close frame is only queued with BeginWrite, and the GameObject with all its
            // managers is destroyed right after.
            DestroyImmediate(_instance.gameObject);
            _instance = null;
        }
        #endregion

        #region 给每个Handler的连接对象发送消息

        /// <summary>
        /// 消息服务器直接发消息
        /// </summary>
        public bool sendMsgToServer(Network.Msg.Message msg)
        {
            // msgClient is null until connectMSGServer has passed its readiness check, so sending
            // before then throws NullReferenceException.
            return msgClient.WriteMessage(msg);
        }

        /// <summary>
        /// 给每个Handler的连接对象注册action
        /// </summary>
        /// <param name="msgId"></param>
        public void RegistHandler(int msgId, Action<Network.Msg.Message> action)
        {
            if (msgHandlerManager != null)
            {
                msgHandlerManager.RegistHandler(msgId, action);
            }
        }


        /// <summary>
        /// 给每个Handler的连接对象移除action
        /// </summary>
        /// <param name="msgId"></param>
        public void RemoveMsgHandler(int msgId,Action<Network.Msg.Message> action)
        {
            if (msgHandlerManager != null)
            {
                msgHandlerManager.RemoveMsgHandler(msgId,action);
            }
        }

        /// <summary>
        /// 清空对应msgid的所有Action
        /// </summary>
        /// <param name="msgId"></param>
        public void RemoveMsgHandlerAll(int msgId)
        {
            if (msgHandlerManager != null)
            {
                msgHandlerManager.RemoveMsgHandlerAll(msgId);
            }
        }

        /// <summary>
        /// 清空所有Action
        /// </summary>
        public void RemoveHandlerAll()
        {
            if (msgHandlerManager != null)
            {
                msgHandlerManager.RemoveHandlerAll();
            }
        }
        #endregion


        #region

        /// <summary>
        /// 重新发送加入帮会数据到服务器
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="gangId"></param>
        public void ReRegistMyData(string userId, int gangId)
        {
            this.userId = userId;
            this.gangId = gangId;
            ((ServerManager)GetManager("serverManager")).registMyData(userId, gangId);
        }

        /// <summary>
        /// 消息连接成功
        /// </summary>
        public void OpenConnect()
        {
            // Runs on the main thread through RunOnMainThread. Each successful connect sends the
            // stored user and gang data and a heartbeat before the caller's connectOpen runs.
            ServerManager serverManager = ((ServerManager)GetManager("serverManager"));
            serverManager.registMyData(userId, gangId);
            serverManager.sendHeartMsg();
            if (connectOpen != null)
            {
                connectOpen();
            }
            Debug.Log("连接打开了！");
            if (isReConnect)
            {
                msgHandlerManager.RegistUpdate(msgClient.ReConnect);
            }
        }

        //断开连接
        public void Disconnect(string info)
        {
            Debug.Log("连接断开" + info);
            if (connectClose != null)
            {
                connectClose(info);
            }
        }

        //重连
        public void Reconnect()
        {
            // Called for each retry from TCPClient's connect callback thread, not through
            // RunOnMainThread, so the reconnect callback runs off Unity's main thread.
            Debug.Log("重新连接中");
            if (reconnect != null)
            {
                reconnect();
            }
        }
        #endregion

        #region
        /// <summary>
        /// Zero means no gang; Init rejects 0, and Start needs a value above 0 before connecting.
        /// </summary>
        private int gangId;

        #endregion

    }
}
