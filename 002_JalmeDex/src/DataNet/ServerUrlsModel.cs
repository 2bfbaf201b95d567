/*
 * A server list reply: the game servers and areas, a preferred server name, the server time, and
 * the locations of the login, share, club, gang and chat services. GetBestServer resolves the
 * preferred name to an entry and falls back to the first server. GetServerByName finds a server by
 * exact name.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DataNet
{
    [System.Serializable]
    public class ServerUrlsModel
    {
        public List<ServerEntity> servers = new List<ServerEntity>();

        public List<AreaEntity> areas = new List<AreaEntity>();
        public string bestServerName;
        public string nowTime;
        /// <summary>
        ///  登录服务器地址
        /// </summary>
        public string loginServerAddress;
        public string shareServerAddress;
        public string clubServerAddress;
        /// <summary>
        ///  帮会服务器地址
        /// </summary>
        public string gangServerAddress;
        //聊天服务器地址
        public ChatServerEntity chatServerAddress;
        /// <summary>
        /// Returns null when servers is null or empty. If bestServerName is empty or matches
        /// nothing, the first server is returned and its name is written into bestServerName, so
        /// later calls find it directly. For example, a preferred name "a" with servers [b, c]
        /// returns b and sets the name to b.
        /// </summary>
        public ServerEntity GetBestServer()
        {
            ServerEntity ret = null;
            if (null != this.servers)
            {
                if (!string.IsNullOrEmpty(bestServerName))
                {
                    for (int i = 0; i < this.servers.Count; i++)
                    {
                        var v = this.servers[i];
                        if (v.serverName == this.bestServerName)
                        {
                            ret = v;
                            break;
                        }
                    }
                }
                if (ret==null)
                {
                    if (this.servers.Count>0)
                    {
                        ret = servers[0];
                        this.bestServerName = ret.serverName;
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Returns the first server whose name equals serverName exactly. Returns null for a null
        /// list, a null or empty name, or no match.
        /// </summary>
        public ServerEntity GetServerByName(string serverName)
        {
            ServerEntity ret = null;
            if (null != this.servers && !string.IsNullOrEmpty(serverName))
            {
                for (int i = 0; i < this.servers.Count; i++)
                {
                    var v = this.servers[i];
                    if (v.serverName == serverName)
                    {
                        ret = v;
                        break;
                    }
                }
            }
            return ret;
        }
    }
}
