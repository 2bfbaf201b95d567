/*
 * Talks to the net gate servers, which hand out the game server list, maintenance notices, game
 * status, the chat server address and remote config. Every gate request first goes through Check.
 * Check sets SERVER_URLS and, unless DataNetConfig.specifyNetGateUrl overrides everything, loads
 * candidate gate URLs from NetGateWhiteList into _serverList. AskNetGate and AskNetGateParame try
 * the first gate only, while LoopAskNetGate walks the list until one gate succeeds. GetAllServers
 * stores the fetched ServerUrlsModel, chooses the server to use and passes it to
 * DataNetManager.SetServer. serverUrlsModel, SetNowServer, GetBestServer and LoadChatServer rely
 * on that model being loaded.
 */
using UnityEngine;
using CommonCode;
using System;
using System.Collections.Generic;

namespace DataNet
{
    public class NetGateDao
    {
        #region After Login
        /// <summary>
        /// PlayerPrefs key holding the chosen server's name. GetAllServers sends it back as
        /// bestServerName and rewrites it, and SetNowServer also rewrites it.
        /// </summary>
        const string BEST_SERVER_KEY = "_netGate_best_server";
        #endregion
        const string CHECK = "/ip/getMyIp";//获得IP
        const string SERVER_URLS_1 = "/ip/surls";//独立服获取所有服务器
        const string SERVER_URLS_2 = "/ip/surls2";//独立服获取所有服务器
        const string GET_MAINTAIN_MSG = "/ip/getMaintainMsg";//获取维护信息
        const string GET_ALL_MAINTAIN_MSGS = "/ip/getMaintainMsgs";//获取维护信息
        const string GET_GAME_STATUS = "/ip/gameDataStatus";//玩法控制
        const string GET_CHAT_SERVER = "/ip/getChatServerUrl";//聊天服务器地址
        const string CONFIG_LOAD = "/config/load";
        /// <summary>
        /// Path used by GetBestServer and GetAllServers. It is mutable because Check assigns it
        /// before each gate request.
        /// </summary>
        static string SERVER_URLS = "/ip/surls";//独立服获取所有服务器
        #region Before Login

        /// <summary>
        /// Null until a GetAllServers call succeeds, because only that method assigns it.
        /// </summary>
        static ServerUrlsModel _serverUrlsModel;

        /// <summary>
        /// Kept across calls and advanced only on failure, so a later loop starts at the gate that
        /// last answered.
        /// </summary>
        static int _nowNetGateIndex;

        /// <summary>
        /// Stays null while specifyNetGateUrl is set, because Check then skips loading it.
        /// </summary>
        static System.Collections.Generic.List<string> _serverList;
        /// <summary>
        /// A configured override address beats every index. Otherwise index must be within
        /// _serverList, which Check has to have filled.
        /// </summary>
        static string GetNetAddress(int index)
        {
            if (!string.IsNullOrEmpty(DataNetConfig.Instance.specifyNetGateUrl))
            {
                return DataNetConfig.Instance.specifyNetGateUrl;
            }
            return _serverList[index];
        }

        /// <summary>
        /// Runs synchronously and reports 0 on both branches. It refreshes _serverList from
        /// NetGateWhiteList only when no override address is configured.
        /// </summary>
        static void Check(Action<int> onFinish)
        {
            if (!string.IsNullOrEmpty(DataNetConfig.Instance.specifyNetGateUrl))
            {
                SERVER_URLS = SERVER_URLS_1;
                onFinish?.Invoke(0);
            }
            else
            {
                SERVER_URLS = SERVER_URLS_1;
              
                _serverList = NetGateWhiteList.Inst.getNetGateUrls();
                onFinish?.Invoke(0);
            }
        }

        public static ServerUrlsModel serverUrlsModel => _serverUrlsModel;


        /// <summary>
        /// Single attempt against GetNetAddress(0), with no fallback to other gates.
        /// </summary>
        static void AskNetGate(string dataUrl, MyWWWForm wf, Action<int> onFinish)
        {
            Check((result) =>
            {
                if (result == 0)
                {
                    DataNetManager.SendMsg(GetNetAddress(0), dataUrl, null, onFinish);
                }
                else
                {
                    onFinish?.Invoke((int)DataNetManager.MsgRecvResult.FAILED_NET);
                }
            });

        }
        static void AskNetGate(string dataUrl, MyWWWForm wf, Action<int, string> onFinish)
        {
            Check((result) =>
            {
                if (result == 0)
                {                   
                    DataNetManager.SendMsg(GetNetAddress(0), dataUrl, null, onFinish);
                }
                else
                {
                    onFinish?.Invoke((int)DataNetManager.MsgRecvResult.FAILED_NET,null);
                }
            });

        }

        /// <summary>
        /// Like AskNetGate with a message callback, but wf is passed on, so form fields such as key
        /// or bestServerName reach the gate.
        /// </summary>
        static void AskNetGateParame(string dataUrl, MyWWWForm wf, Action<int, string> onFinish)
        {
            Check((result) =>
            {
                if (result == 0)
                {
                    DataNetManager.SendMsg(GetNetAddress(0), dataUrl, wf, onFinish);
                }
                else
                {
                    onFinish?.Invoke((int)DataNetManager.MsgRecvResult.FAILED_NET, null);
                }
            });

        }


        /// <summary>
        /// Adapter that runs the failover loop and drops the reply body, keeping only the code.
        /// </summary>
        static void LoopAskNetGate(string dataUrl, MyWWWForm wf, Action<int> onFinish)
        {
            Check((result) =>
            {
                if (result == 0)
                {
                    DoLoopAskNetGate(0, dataUrl, wf, (result1, msg) =>
                    {
                        onFinish?.Invoke(result1);
                    });
                }
                else
                {
                    onFinish?.Invoke((int)DataNetManager.MsgRecvResult.FAILED_NET);
                }
            });
        }

        static void LoopAskNetGate(string dataUrl, MyWWWForm wf, Action<int, string> onFinish)
        {
            Check((result) =>
            {
                if (result == 0)
                {
                    DoLoopAskNetGate(0, dataUrl, wf, onFinish);
                }
                else
                {
                    onFinish?.Invoke((int)DataNetManager.MsgRecvResult.FAILED_NET, null);
                }
            });
        }

        /// <summary>
        /// Recursive failover. count counts attempts in this chain and stops it after
        /// _serverList.Count tries, while _nowNetGateIndex picks the gate modulo the list size.
        /// With 3 gates and _nowNetGateIndex 2, it tries gate 2. On failure the index becomes 3 and
        /// wraps to gate 0, then it tries gate 1. After the third failure count is 3 and FAILED_NET
        /// is reported. An empty list fails at count 0 before the modulo runs, so it never divides
        /// by zero.
        /// </summary>
        static void DoLoopAskNetGate(int count, string dataUrl, MyWWWForm wf, Action<int, string> onFinish)
        {
            if (!string.IsNullOrEmpty(DataNetConfig.Instance.specifyNetGateUrl))
            {
                // With an override address there is exactly one attempt and no looping.
                DataNetManager.SendMsg(DataNetConfig.Instance.specifyNetGateUrl, dataUrl, null, onFinish);
            }
            else
            {
                if (_serverList == null)
                {
                    onFinish?.Invoke((int)DataNetManager.MsgRecvResult.FAILED_NET, null);
                }
                else if(count >= _serverList.Count)
                {
                    onFinish?.Invoke((int)DataNetManager.MsgRecvResult.FAILED_NET, null);
                }
                else
                {
                    _nowNetGateIndex = _nowNetGateIndex % _serverList.Count;
                    DataNetManager.SendMsg(_serverList[_nowNetGateIndex], dataUrl, null, (result, msg) =>
                    {
                        if (result != (int)DataNetManager.MsgRecvResult.SUCCESS)
                        {
                            _nowNetGateIndex++;
                            DoLoopAskNetGate(++count, dataUrl, wf, onFinish);
                        }
                        else
                        {
                            onFinish?.Invoke(result, msg);
                        }
                    }, 0);
                }
               
            }

        }



        /// <summary>
        /// With DataNetConfig.testChat set, the address and port come from config and no request is
        /// made. Both paths write into serverUrlsModel, so the server list must already be loaded.
        /// On a failure code chatServerAddress keeps its previous value.
        /// </summary>
        public static void LoadChatServer(Action<int> onFinish)
        {
            if (DataNetConfig.Instance.testChat)
            {
                var data = new ChatServerEntity();
                data.address = DataNetConfig.Instance.testChatServer;
                data.port = DataNetConfig.Instance.testChatPort;
                serverUrlsModel.chatServerAddress = data;
                onFinish?.Invoke(0);
            }
            else
            {
                AskNetGate(GET_CHAT_SERVER, null, (code, msg) =>
                {
                    if (code == (int)DataNetManager.MsgRecvResult.SUCCESS)
                    {
                        var json = JsonUtility.FromJson<ChatServerEntity>(msg);
                        serverUrlsModel.chatServerAddress = json;
                    }
                    onFinish?.Invoke(code);
                });
            }
        }

        /// <summary>
        /// Fetches one remote config value by key from the first gate and hands back the raw body
        /// on success, or null on failure.
        /// </summary>
        public static void LoadGameConfig(string key,Action<int,string> onFinish)
        {
            MyWWWForm wf = new MyWWWForm();
            wf.AddField("key", key);

            
                AskNetGateParame(CONFIG_LOAD, wf, (code, msg) =>
                {
                    if (code == (int)DataNetManager.MsgRecvResult.SUCCESS)
                    {
                        onFinish?.Invoke(code, msg);
                    }
                    else
                    {
                        onFinish?.Invoke(code, null);
                    }
                });
            
        }

        /// <summary>
        /// Keeps the player on their current best server unless the freshly fetched list puts its
        /// best server in another area. If the old name is missing from the new list, or its
        /// areaNum differs from the new best's, the new best is returned; otherwise the old server
        /// is. The fetched model is only read here, and _serverUrlsModel is left unchanged.
        /// </summary>
        public static void GetBestServer(Action<int, ServerEntity> onFinish)
        {
            var oldServer = serverUrlsModel.GetBestServer();
            var oldServerName = oldServer.serverName;
            AskNetGate(SERVER_URLS, null, (result, msg) =>
            {
                if (result == (int)DataNetManager.MsgRecvResult.SUCCESS)
                {
                    var m = JsonUtility.FromJson<ServerUrlsModel>(msg);
                    var os = m.GetServerByName(oldServerName);
                    var news = m.GetBestServer();
                    if (os == null)
                    {
                        onFinish(result, news);
                    }
                    else
                    {
                        if (os.areaNum.Equals(news.areaNum))
                        {
                            onFinish(result, os);
                        }
                        else
                        {
                            onFinish(result, news);
                        }
                    }
                }
                else
                {
                    onFinish?.Invoke(result, null);
                }
            });

        }

        /// <summary>
        /// Loads the full server list, picks the server to use, remembers it in PlayerPrefs, sets
        /// it on DataNetManager and stores the model for the rest of the class.
        /// </summary>
        public static void GetAllServers(Action<int, ServerUrlsModel> onFinish)
        {
            MyWWWForm wf = null;
            // When a name was saved earlier, it is sent as bestServerName. With none saved, no
            // form is sent.
            var oldServerName = PlayerPrefs.GetString(BEST_SERVER_KEY, null);
            if (!string.IsNullOrEmpty(oldServerName))
            {
                wf = new MyWWWForm();
                wf.AddField("bestServerName", oldServerName);
            }

            Debug.Log(SERVER_URLS);

            AskNetGateParame(SERVER_URLS, wf, (result, msg) =>
            {
                if (result == (int)DataNetManager.MsgRecvResult.SUCCESS)
                {

                    ServerUrlsModel json = JsonUtility.FromJson<ServerUrlsModel>(msg);
                    // When the gate's bestServerName differs from the saved one, a replacement is
                    // drawn at random among servers sharing the best server's areaNum and status,
                    // with each server's chance proportional to its weight.
                    if (oldServerName != json.bestServerName)
                    {
                        var server = json.GetBestServer();
                        if (server != null)
                        {
                            float fullRate = 0;
                            List<ServerEntity> servers = new List<ServerEntity>();
                            foreach (var s in json.servers)
                            {
                                if (s.areaNum == server.areaNum && s.status == server.status)
                                {
                                    fullRate += s.weight;
                                    servers.Add(s);
                                }
                            }
                            // If every candidate weight is 0, there is no draw and the gate's own
                            // bestServerName stands.
                            if (fullRate > 0f)
                            {
                                // Example: candidates with weights 1 and 3 give fullRate 4. A draw
                                // of 2.5 passes the first, since 1 is not greater than 2.5, and
                                // picks the second, since 4 is greater than 2.5.
                                var nowRate = UnityEngine.Random.Range(0f, fullRate);
                                float tmpRate = 0;
                                for (int i = 0; i < servers.Count; i++)
                                {
                                    var s = servers[i];
                                    tmpRate += s.weight;
                                    if (tmpRate > nowRate)
                                    {
                                        json.bestServerName = s.serverName;
                                        break;
                                    }
                                }

                            }
                        }
                    }


                    ServerEntity tmpServer = null;
                    // A serverName in DataNetConfig forces that server by name. Otherwise the best
                    // server, possibly just re-drawn, is used.
                    if (string.IsNullOrEmpty(DataNetConfig.Instance.serverName))
                    {
                        tmpServer = json.GetBestServer();
                    }
                    else
                    {
                        var serverName = DataNetConfig.Instance.serverName;
                        tmpServer = json.GetServerByName(serverName);
                    }
                    // When the forced name is not in the list, nothing is saved or set, but the
                    // model is still stored below.
                    if (tmpServer != null)
                    {
                        json.bestServerName = tmpServer.serverName;
                        PlayerPrefs.SetString(BEST_SERVER_KEY, tmpServer.serverName);

                        DataNetManager.SetServer(tmpServer);
                    }



                    // Stored after selection, so later readers of serverUrlsModel see the final
                    // bestServerName.
                    _serverUrlsModel = json;


                    onFinish?.Invoke(result, json);
                }
                else
                {
                    onFinish?.Invoke(result, null);
                }
            });
        }

        public static void GetGameStatus(Action<int, string> onFinish)
        {
            AskNetGate(GET_GAME_STATUS, null, (result, msg) =>
            {
                if (onFinish != null)
                {
                    if (result == (int)DataNetManager.MsgRecvResult.SUCCESS)
                    {
                        onFinish.Invoke(result, msg);
                    }
                    else
                    {
                        onFinish.Invoke(result, null);
                    }
                }
            });
        }

        /// <summary>
        /// Switches to a named server from the loaded list: it updates bestServerName,
        /// DataNetManager and the saved key together. With no model loaded or an unknown name,
        /// nothing changes.
        /// </summary>
        public static bool SetNowServer(string serverName)
        {
            if (serverUrlsModel != null)
            {
                var s = serverUrlsModel.GetServerByName(serverName);
                if (s != null)
                {
                    serverUrlsModel.bestServerName = serverName;

                    DataNetManager.SetServer(s);
                    PlayerPrefs.SetString(BEST_SERVER_KEY, s.serverName);
                }
            }

            return false;
        }

        #endregion
        /// <summary>
        /// Answers (0, null) immediately without any request.
        /// </summary>
        public static void GetBackUpMaintainMsg(Action<int, MaintainMsgEntity> onFinish)
		{
			if(onFinish != null)
			{
			onFinish(0,null);
			}
		}
		
        /// <summary>
        /// With DataNetConfig.jumpMaintainMsg set, it answers (0, null) without asking any gate.
        /// Otherwise it uses the failover loop. An empty body on success also yields (0, null), so
        /// null on code 0 is a normal reply. A parsed entity has Init called before it is handed
        /// on.
        /// </summary>
        public static void GetMaintainMsg(Action<int, MaintainMsgEntity> onFinish)
        {
            if (DataNetConfig.Instance.jumpMaintainMsg)
            {
                onFinish?.Invoke(0, null);
                return;
            }

            LoopAskNetGate(GET_MAINTAIN_MSG, null, (result, msg) =>
            {
                if (onFinish != null)
                {
                    if (result == (int)DataNetManager.MsgRecvResult.SUCCESS)
                    {
                        MaintainMsgEntity json = null;
                        if (!string.IsNullOrEmpty(msg))
                        {
                            json = JsonUtility.FromJson<MaintainMsgEntity>(msg);
                            Debug.Log("维护信息:" + msg);
                            json.Init();
                        }
                        onFinish.Invoke(result, json);
                    }
                    else
                    {
                        onFinish.Invoke(result, null);
                    }
                }
            });

		}


        /// <summary>
        /// Same flow as GetMaintainMsg for the full set of notices, but without the jumpMaintainMsg
        /// shortcut.
        /// </summary>
        public static void GetAllMaintainMsgs(Action<int, AllMaintainMsgsEntity> onFinish)
        {

            LoopAskNetGate(GET_ALL_MAINTAIN_MSGS, null, (result, msg) =>
            {
                if (onFinish != null)
                {
                    if (result == (int)DataNetManager.MsgRecvResult.SUCCESS)
                    {
                        AllMaintainMsgsEntity json = null;
                        if (!string.IsNullOrEmpty(msg))
                        {
                            json = JsonUtility.FromJson<AllMaintainMsgsEntity>(msg);

                            json.Init();
                        }
                        onFinish.Invoke(result, json);
                    }
                    else
                    {
                        onFinish.Invoke(result, null);
                    }
                }
            });

        }
	}
}
