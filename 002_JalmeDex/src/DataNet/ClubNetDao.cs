/*
 * Static client for the club service. Each method except LoadClubServerUrl packs its arguments
 * into a MyWWWForm, posts it with DataNetManager.SendMsg to a club path, and reports back through
 * onFinish with an int result, where 0 counts as success. Methods that expect data deserialize the
 * reply text with JsonUtility, some then call Init on it, and they pass null to onFinish when the
 * result is non-zero. Every other call goes to serverAddress, which outside test mode reads the
 * URL that LoadClubServerUrl stores, so that call has to succeed first. The class keeps no state
 * of its own; the URL lives on NetGateDao.serverUrlsModel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DataNet
{
    public class ClubNetDao
    {
        /// <summary>
        /// Request paths passed to SendMsg together with serverAddress. GET_CLUB_SERVER is the only
        /// one sent through the overload that takes no address.
        /// </summary>
        private const string GET_CLUB_SERVER = "/game/login/getClubUrl";
        private const string GET_CLUB_INFO = "/game/club/getClubInfo";
        private const string SET_CLUB_DES = "/game/club/setClubDes";
        private const string CREATE_CLUB = "/game/club/createClub";
        private const string DELETE_CLUB = "/game/club/deleteClub";
        private const string JOIN_CLUB = "/game/club/joinClub";
        private const string SET_MEMBER_INFO = "/game/club/setMemberInfo";
        private const string SET_MEMBER_ALL_INFO = "/game/club/setMemberAllInfo";
        private const string LEAVE_CLUB = "/game/club/leaveClub";
        private const string KICK = "/game/club/kick";
        private const string CREATE_MAP_DATA = "/game/club/createMapData";
        private const string SET_MARK_DATA = "/game/club/setMarkData";
        private const string LOAD_MAP_AND_BATTLE_DATA = "/game/club/loadMapAndBattleData";
        private const string LOAD_MAP_DATA = "/game/club/loadMapData";
        private const string LOAD_ALL_BATTLE_DATA = "/game/club/loadAllBattleData";
        private const string SAVE_MEMBER_BATTLE = "/game/club/saveMemberBattleNew";
        private const string SEARCH_CLUBS = "/game/club/searchClubs";
        private const string RAND_SEARCH_CLUBS = "/game/club/randSearchClubs";
        private const string SEARCH_CLUB_BY_ID = "/game/club/searchClubById";
        private const string TALK = "/game/club/talk";
        private const string GET_TALKS = "/game/club/getTalks";
        private const string GET_CLUB_MEMBERS = "/game/club/getClubMembers";

        /// <summary>
        /// Proxy paths go to the same club server address as the club paths above.
        /// </summary>
        private const string GET_ALL_PROXIES = "/game/clubProxy/getAllProxies";
        private const string GET_FROM_MY_PROXIES = "/game/clubProxy/getFromMyProxies";
        private const string GET_TO_MY_PROXIES = "/game/clubProxy/getToMyProxies";
        private const string CREATE_PROXIES = "/game/clubProxy/createProxies";
        private const string OPT_PROXY = "/game/clubProxy/optProxy";

        private const string FINISH_MAP = "/game/club/finishMap";

        /// <summary>
        /// Base URL for every club call. It is read again on each access, so changing testClub, or
        /// a later LoadClubServerUrl, applies to the next request; nothing is cached here.
        /// </summary>
        private static string serverAddress
        {
            get
            {
                // In test mode the configured test server wins, and the URL stored by
                // LoadClubServerUrl is ignored.
                if (DataNetConfig.Instance.testClub)
                {
                    return DataNetConfig.Instance.testClubServer;
                }
                return NetGateDao.serverUrlsModel.clubServerAddress;
            }
        }

        /// <summary>
        /// Asks for the club server URL and stores the raw reply text as the club address only when
        /// result is 0. onFinish gets the result code either way, so callers should check it before
        /// issuing other club calls.
        /// </summary>
        public static void LoadClubServerUrl(Action<int> onFinish)
        {
            // The cast picks the SendMsg overload that takes a MyWWWForm while sending no form
            // fields.
            DataNetManager.SendMsg(GET_CLUB_SERVER, (MyWWWForm)null, (int result, string msg) =>
            {
                if (result == 0)
                {
                    NetGateDao.serverUrlsModel.clubServerAddress = msg;
                }
                onFinish?.Invoke(result);
            });
        }

        /// <summary>
        /// Fetches one club's details for the user. A reply that fails to parse is swallowed, so
        /// onFinish can get result 0 with a null entity; callers must null-check the entity even on
        /// success.
        /// </summary>
        public static void GetClubInfo(int teamVersion, string userGId, int clubId, Action<int, S4GetClubInfoReplyEntity> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("userGId", userGId);
            form.AddField("clubId", clubId);
            form.AddField("teamVersion", teamVersion);
            DataNetManager.SendMsg(serverAddress, GET_CLUB_INFO, form, (int result, string msg) =>
            {
                if (result == 0)
                {
                    S4GetClubInfoReplyEntity entity = null;
                    try
                    {
                        entity = JsonUtility.FromJson<S4GetClubInfoReplyEntity>(msg);
                    }
                    catch
                    {
                    }
                    onFinish?.Invoke(result, entity);
                    return;
                }
                onFinish?.Invoke(result, null);
            });
        }

        /// <summary>
        /// Updates the club description and hidden flag; only the result code comes back.
        /// </summary>
        public static void SetClubInfo(int clubId, string info, bool hide, Action<int> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("info", info);
            form.AddField("clubId", clubId);
            // bool.ToString gives "True" or "False", and that text is what the server receives for
            // hide.
            form.AddField("hide", hide.ToString());
            DataNetManager.SendMsg(serverAddress, SET_CLUB_DES, form, onFinish);
        }

        public static void CreateClub(int teamVersion, string userGId, string userName, string serverName, int totalScore, string clubName, string info, bool hide, Action<int> onFinish)
        {
            // Only null is replaced with "Player" here; an empty name is sent as is. SetMemberInfo
            // and SetMemberAllInfo also replace empty strings.
            if (userName == null)
            {
                userName = "Player";
            }
            MyWWWForm form = new MyWWWForm();
            form.AddField("teamVersion", teamVersion);
            form.AddField("userGId", userGId);
            form.AddField("userName", userName);
            form.AddField("serverName", serverName);
            form.AddField("clubName", clubName);
            form.AddField("info", info);
            form.AddField("hide", hide.ToString());
            form.AddField("totalScore", totalScore);
            DataNetManager.SendMsg(serverAddress, CREATE_CLUB, form, onFinish);
        }

        public static void DeleteClub(string userGId, Action<int> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("userGId", userGId);
            DataNetManager.SendMsg(serverAddress, DELETE_CLUB, form, onFinish);
        }

        /// <summary>
        /// Sends the same member identity fields as CreateClub, plus the target clubId.
        /// </summary>
        public static void JoinClub(string userGId, string userName, string serverName, int totalScore, int clubId, int teamVersion, Action<int> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("userGId", userGId);
            form.AddField("serverName", serverName);
            form.AddField("totalScore", totalScore);
            // As in CreateClub, only a null name falls back to "Player".
            if (userName == null)
            {
                userName = "Player";
            }
            form.AddField("userName", userName);
            form.AddField("clubId", clubId);
            form.AddField("teamVersion", teamVersion);
            DataNetManager.SendMsg(serverAddress, JOIN_CLUB, form, onFinish);
        }

        public static void SetMemberInfo(string userGId, string serverName, string userName, int teamVersion, Action<int> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("userGId", userGId);
            form.AddField("serverName", serverName);
            form.AddField("teamVersion", teamVersion);
            // A null or empty name is sent as "Player", so this call never posts an empty
            // userName.
            if (string.IsNullOrEmpty(userName))
            {
                userName = "Player";
            }
            form.AddField("userName", userName);
            DataNetManager.SendMsg(serverAddress, SET_MEMBER_INFO, form, onFinish);
        }

        /// <summary>
        /// Like SetMemberInfo, but also sends teamScore and totalScore in the same request.
        /// </summary>
        public static void SetMemberAllInfo(string userGId, string serverName, string userName, int teamScore, int totalScore, int teamVersion, Action<int> onFinish)
        {
            if (string.IsNullOrEmpty(userName))
            {
                userName = "Player";
            }
            MyWWWForm form = new MyWWWForm();
            form.AddField("userGId", userGId);
            form.AddField("serverName", serverName);
            form.AddField("userName", userName);
            form.AddField("teamScore", teamScore);
            form.AddField("totalScore", totalScore);
            form.AddField("teamVersion", teamVersion);
            DataNetManager.SendMsg(serverAddress, SET_MEMBER_ALL_INFO, form, onFinish);
        }

        public static void LeaveClub(string userGId, Action<int> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("userGId", userGId);
            DataNetManager.SendMsg(serverAddress, LEAVE_CLUB, form, onFinish);
        }

        /// <summary>
        /// Posts the same single userGId field as LeaveClub; only the request path tells the two
        /// actions apart.
        /// </summary>
        public static void Kick(string userGId, Action<int> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("userGId", userGId);
            DataNetManager.SendMsg(serverAddress, KICK, form, onFinish);
        }

        /// <summary>
        /// mapId and data are forwarded as opaque strings; the method neither serializes nor checks
        /// them.
        /// </summary>
        public static void CreateMapData(string userGId, string mapId, string data, Action<int> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("userGId", userGId);
            form.AddField("mapId", mapId);
            form.AddField("data", data);
            DataNetManager.SendMsg(serverAddress, CREATE_MAP_DATA, form, onFinish);
        }

        public static void SetMarkData(string userGId, string data, Action<int> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("userGId", userGId);
            form.AddField("data", data);
            DataNetManager.SendMsg(serverAddress, SET_MARK_DATA, form, onFinish);
        }

        /// <summary>
        /// Loads map and battle data in one reply and runs Init on the parsed entity before
        /// onFinish sees it. A parse exception is not caught here, so it leaves the callback before
        /// onFinish runs.
        /// </summary>
        public static void LoadMapAndBattleData(string userGId, Action<int, S4MapAndBattlesEntity> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("userGId", userGId);
            DataNetManager.SendMsg(serverAddress, LOAD_MAP_AND_BATTLE_DATA, form, (int result, string msg) =>
            {
                if (result == 0)
                {
                    S4MapAndBattlesEntity entity = JsonUtility.FromJson<S4MapAndBattlesEntity>(msg);
                    if (entity != null)
                    {
                        // The null check lets a null parse result reach onFinish with result 0
                        // instead of throwing.
                        entity.Init();
                    }
                    onFinish?.Invoke(result, entity);
                    return;
                }
                onFinish?.Invoke(result, null);
            });
        }

        public static void LoadMapData(string userGId, Action<int, S4ReplyMapDataEntty> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("userGId", userGId);
            DataNetManager.SendMsg(serverAddress, LOAD_MAP_DATA, form, (int result, string msg) =>
            {
                if (result == 0)
                {
                    S4ReplyMapDataEntty entity = null;
                    try
                    {
                        entity = JsonUtility.FromJson<S4ReplyMapDataEntty>(msg);
                    }
                    catch
                    {
                        // When parsing throws, the caller gets a fresh default entity instead of
                        // null, so with result 0 an exception never leaves the entity null.
                        entity = new S4ReplyMapDataEntty();
                    }
                    onFinish?.Invoke(result, entity);
                    return;
                }
                onFinish?.Invoke(result, null);
            });
        }

        /// <summary>
        /// Same flow as LoadMapAndBattleData for the all-battles reply: Init runs on a non-null
        /// result, and parsing has no catch around it.
        /// </summary>
        public static void LoadAllBattleData(string userGId, Action<int, S4AllBattlesEntity> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("userGId", userGId);
            DataNetManager.SendMsg(serverAddress, LOAD_ALL_BATTLE_DATA, form, (int result, string msg) =>
            {
                if (result == 0)
                {
                    S4AllBattlesEntity all = JsonUtility.FromJson<S4AllBattlesEntity>(msg);
                    if (all != null)
                    {
                        all.Init();
                    }
                    onFinish?.Invoke(result, all);
                    return;
                }
                onFinish?.Invoke(result, null);
            });
        }

        /// <summary>
        /// Saves the member's battle data string for mapId; only the result code comes back.
        /// </summary>
        public static void SaveMemberBattle(string userGId, string mapId, string data, Action<int> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("userGId", userGId);
            form.AddField("data", data);
            form.AddField("mapId", mapId);
            DataNetManager.SendMsg(serverAddress, SAVE_MEMBER_BATTLE, form, onFinish);
        }

        /// <summary>
        /// Asks for count random clubs of the given team version and passes maxMemberCount along.
        /// As in GetClubInfo, a parse error gives result 0 with a null entity.
        /// </summary>
        public static void RandSearchClubs(int teamVersion, int count, int maxMemberCount, Action<int, S4ClubSearchReplyEntity> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("count", count);
            form.AddField("teamVersion", teamVersion);
            form.AddField("maxMemberCount", maxMemberCount);
            DataNetManager.SendMsg(serverAddress, RAND_SEARCH_CLUBS, form, (int result, string msg) =>
            {
                if (result == 0)
                {
                    S4ClubSearchReplyEntity entity = null;
                    try
                    {
                        entity = JsonUtility.FromJson<S4ClubSearchReplyEntity>(msg);
                    }
                    catch
                    {
                    }
                    onFinish?.Invoke(result, entity);
                    return;
                }
                onFinish?.Invoke(result, null);
            });
        }

        /// <summary>
        /// Uses the same reply type and error handling as RandSearchClubs, so a lookup by id also
        /// arrives as a search reply.
        /// </summary>
        public static void SearchClubById(int teamVersion, int clubId, Action<int, S4ClubSearchReplyEntity> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("clubId", clubId);
            form.AddField("teamVersion", teamVersion);
            DataNetManager.SendMsg(serverAddress, SEARCH_CLUB_BY_ID, form, (int result, string msg) =>
            {
                if (result == 0)
                {
                    S4ClubSearchReplyEntity entity = null;
                    try
                    {
                        entity = JsonUtility.FromJson<S4ClubSearchReplyEntity>(msg);
                    }
                    catch
                    {
                    }
                    onFinish?.Invoke(result, entity);
                    return;
                }
                onFinish?.Invoke(result, null);
            });
        }

        /// <summary>
        /// Posts a chat line and passes the id parsed from the reply to onFinish; on a non-zero
        /// result the id is 0.
        /// </summary>
        public static void Talk(string userGId, string content, Action<int, int> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("userGId", userGId);
            form.AddField("content", content);
            DataNetManager.SendMsg(serverAddress, TALK, form, (int result, string msg) =>
            {
                if (result == 0)
                {
                    // The success body must be a plain integer such as "42". int.Parse throws on
                    // anything else, and then onFinish is not called.
                    int id = int.Parse(msg);
                    onFinish?.Invoke(result, id);
                    return;
                }
                onFinish?.Invoke(result, 0);
            });
        }

        /// <summary>
        /// Fetches up to 30 chat entries per request for clubId.
        /// </summary>
        public static void GetTalks(int clubId, string time, Action<int, List<S4ChatUserDomain>> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("clubId", clubId);
            form.AddField("size", 30);
            // When time is null the field is left out of the form entirely, rather than sent
            // empty.
            if (time != null)
            {
                form.AddField("time", time);
            }
            DataNetManager.SendMsg(serverAddress, GET_TALKS, form, (int result, string msg) =>
            {
                if (result == 0)
                {
                    List<S4ChatUserDomain> entity = null;
                    try
                    {
                        // JsonUtility cannot read a bare JSON array, so the reply is read through
                        // the JsonListHelpEntity wrapper and its list taken out. A parse failure
                        // leaves the list null, with result 0.
                        entity = JsonUtility.FromJson<JsonListHelpEntity<S4ChatUserDomain>>(msg).list;
                    }
                    catch
                    {
                    }
                    onFinish?.Invoke(result, entity);
                    return;
                }
                onFinish?.Invoke(result, null);
            });
        }

        public static void GetClubMembers(int clubId, Action<int, S4ClubMembersReplyEntity> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("clubId", clubId);
            DataNetManager.SendMsg(serverAddress, GET_CLUB_MEMBERS, form, (int result, string msg) =>
            {
                if (result == 0)
                {
                    S4ClubMembersReplyEntity entity = null;
                    try
                    {
                        entity = JsonUtility.FromJson<S4ClubMembersReplyEntity>(msg);
                        // Init runs inside the same try as the parse. If Init throws, the parsed
                        // entity is still passed on with result 0; if parsing fails, null is
                        // passed.
                        entity.Init();
                    }
                    catch
                    {
                    }
                    onFinish?.Invoke(result, entity);
                    return;
                }
                onFinish?.Invoke(result, null);
            });
        }

        public static void GetFromMyProxies(string userGId, Action<int, List<S4ClubProxyEntity>> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("userGId", userGId);
            DataNetManager.SendMsg(serverAddress, GET_FROM_MY_PROXIES, form, (int result, string msg) =>
            {
                if (result == 0)
                {
                    List<S4ClubProxyEntity> entity = null;
                    try
                    {
                        // entity is assigned before the loop. If the list is null, the foreach
                        // throws and the catch leaves entity null. If an item's Init throws, the
                        // list is still returned, but items after it are not initialized.
                        entity = JsonUtility.FromJson<JsonListHelpEntity<S4ClubProxyEntity>>(msg).list;
                        foreach (var item in entity)
                        {
                            item.Init();
                        }
                    }
                    catch
                    {
                    }
                    onFinish?.Invoke(result, entity);
                    return;
                }
                onFinish?.Invoke(result, null);
            });
        }

        /// <summary>
        /// Same parsing and Init handling as GetFromMyProxies; only the path differs.
        /// </summary>
        public static void GetToMyProxies(string userGId, Action<int, List<S4ClubProxyEntity>> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("userGId", userGId);
            DataNetManager.SendMsg(serverAddress, GET_TO_MY_PROXIES, form, (int result, string msg) =>
            {
                if (result == 0)
                {
                    List<S4ClubProxyEntity> entity = null;
                    try
                    {
                        entity = JsonUtility.FromJson<JsonListHelpEntity<S4ClubProxyEntity>>(msg).list;
                        foreach (var item in entity)
                        {
                            item.Init();
                        }
                    }
                    catch
                    {
                    }
                    onFinish?.Invoke(result, entity);
                    return;
                }
                onFinish?.Invoke(result, null);
            });
        }

        /// <summary>
        /// Same parsing and Init handling as GetFromMyProxies; only the path differs.
        /// </summary>
        public static void GetAllProxies(string userGId, Action<int, List<S4ClubProxyEntity>> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("userGId", userGId);
            DataNetManager.SendMsg(serverAddress, GET_ALL_PROXIES, form, (int result, string msg) =>
            {
                if (result == 0)
                {
                    List<S4ClubProxyEntity> entity = null;
                    try
                    {
                        entity = JsonUtility.FromJson<JsonListHelpEntity<S4ClubProxyEntity>>(msg).list;
                        foreach (var item in entity)
                        {
                            item.Init();
                        }
                    }
                    catch
                    {
                    }
                    onFinish?.Invoke(result, entity);
                    return;
                }
                onFinish?.Invoke(result, null);
            });
        }

        public static void CreateProxies(string userGId, int gpIndex, List<int> toMemberIds, Action<int> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("userGId", userGId);
            form.AddField("gpIndex", gpIndex);
            // JsonUtility.ToJson cannot serialize a bare list, so the member ids are wrapped in
            // JsonListHelpEntity, and its JSON text travels as a single form field.
            JsonListHelpEntity<int> entity = new JsonListHelpEntity<int>();
            entity.list = toMemberIds;
            string str = JsonUtility.ToJson(entity);
            form.AddField("toMemberIds", str);
            DataNetManager.SendMsg(serverAddress, CREATE_PROXIES, form, onFinish);
        }

        public static void OptProxy(string userGId, int proxyId, bool agree, Action<int> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("userGId", userGId);
            form.AddField("proxyId", proxyId);
            // agree is sent as "True" or "False", from bool.ToString.
            form.AddField("agree", agree.ToString());
            DataNetManager.SendMsg(serverAddress, OPT_PROXY, form, onFinish);
        }

        /// <summary>
        /// Parses the finish reply without Init and without a catch; a parse exception leaves the
        /// callback before onFinish runs.
        /// </summary>
        public static void FinishMap(string userGId, Action<int, FinishMapReplyEntity> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("userGId", userGId);
            DataNetManager.SendMsg(serverAddress, FINISH_MAP, form, (int result, string msg) =>
            {
                if(result == 0)
                {
                    FinishMapReplyEntity entity = JsonUtility.FromJson<FinishMapReplyEntity>(msg);
                    onFinish?.Invoke(result, entity);
                    return;
                }
                onFinish?.Invoke(result, null);
            });
        }
    }
}
