/*
 * Wraps the arena server endpoints as static calls. Each call builds a MyWWWForm, hands it to
 * DataNetManager.SendMsg with a path relative to the manager's current server URL, and reports
 * back through a callback that receives a SystemCode result. Setters pass on only the result code.
 * Loaders turn the decoded reply text into an ArenaEntity, an int score or a match list before
 * calling back. Results arrive later, when the manager's coroutine finishes, so nothing is
 * returned directly and the order in which two calls finish is not tied to the order they were
 * made.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DataNet
{
    public class ArenaNetDao
    {
        /// <summary>
        /// Each path is appended to DataNetManager's current server URL, so SetServerUrl or
        /// SetServer must have run first. GET_MATCH_LIST points at the matchArea path.
        /// </summary>
        private const string SET_LV_AND_SCORE = "/game/arena/setLvAndScore";
        private const string SET_DATA = "/game/arena/setData";
        private const string SET_ALL = "/game/arena/setAll";
        private const string LOAD = "/game/arena/load";
        private const string GET_DATA_BY_USERID = "/game/arena/getDataByUserId";
        private const string GET_SCORE = "/game/arena/getScore";
        private const string GET_MATCH_LIST = "/game/arena/matchArea";
         private const string SET_MATCH_DATA = "/game/arena/setMatchData";
        private const string GET_MATCH_DATA = "/game/arena/getMatchData";
        private const string SET_BAN = "/game/arena/setBan";
        private const string SET_ARENA_AND_SEASON_BAN = "/game/arena/setArenaAndSeasonBan";

        /// <summary>
        /// The flag is sent as the text from bool.ToString(), so the server receives "True" or
        /// "False", not 1 or 0. onFinish may be null, and the reply's message text is dropped.
        /// </summary>
        public static void SetBan(int userOrder, bool ban, Action<int> onFinish)
        {
            var wf = new MyWWWForm();
            wf.AddField("order", userOrder);
            wf.AddField("ban", ban.ToString());
            DataNetManager.SendMsg(SET_BAN, wf, (result, msg) =>
            {
				if(onFinish != null) onFinish(result);
            });
        }
        /// <summary>
        /// Sends the same order and ban fields as SetBan, but to the arena-and-season endpoint.
        /// </summary>
        public static void SetArenaAnSeasonBan(int userOrder, bool ban, Action<int> onFinish)
        {
            var wf = new MyWWWForm();
            wf.AddField("order", userOrder);
            wf.AddField("ban", ban.ToString());
            DataNetManager.SendMsg(SET_ARENA_AND_SEASON_BAN, wf, (result, msg) =>
            {
				if(onFinish != null) onFinish(result);
            });
        }
        public static void SetLvAndScore(int userOrder, int lv, int score, Action<int> onFinish)
        {
            var wf = new MyWWWForm();
            wf.AddField("order", userOrder);
			wf.AddField("lv", lv);
			wf.AddField("score", score);
            DataNetManager.SendMsg(SET_LV_AND_SCORE, wf, (result, msg) =>
            {
				if(onFinish != null) onFinish(result);
            });
        }
        public static void SetData(int userOrder, string tag, int roleLv, int eqLv, string data, Action<int> onFinish)
        {
            var wf = new MyWWWForm();
            wf.AddField("order", userOrder);
			wf.AddField("data", data);
			wf.AddField("tag", tag);
			wf.AddField("roleLv", roleLv);
            // A negative eqLv leaves the field out entirely, so the server sees no value rather
            // than -1. For example, eqLv -1 sends only order, data, tag and roleLv.
            if (eqLv >= 0) wf.AddField("eqLv", eqLv);
            DataNetManager.SendMsg(SET_DATA, wf, (result, msg) =>
            {
				if(onFinish != null) onFinish(result);
            });
        }
        /// <summary>
        /// Sends the fields of SetLvAndScore and SetData together in one request, with the same
        /// rule that a negative eqLv is omitted.
        /// </summary>
        public static void SetAll(int userOrder, int lv, int score, int roleLv, int eqLv, string tag, string data, Action<int> onFinish)
        {
            var wf = new MyWWWForm();
            wf.AddField("order", userOrder);
            wf.AddField("lv", lv);
            if (eqLv >= 0) wf.AddField("eqLv", eqLv);
            wf.AddField("score", score);
			wf.AddField("roleLv", roleLv);
            wf.AddField("tag", tag);
			wf.AddField("data", data);
            DataNetManager.SendMsg(SET_ALL, wf, (result, msg) =>
            {
				if(onFinish != null) onFinish(result);
            });
        }
        public static void Load(int userOrder, Action<int, ArenaEntity> onFinish)
        {
            var wf = new MyWWWForm();
           wf.AddField("order", userOrder);
            DataNetManager.SendMsg(LOAD, wf, (result, msg) =>
            {
                if (onFinish != null) 
				{
					ArenaEntity ae = null;
					// Only SUCCESS produces an entity. Any other code reaches the callback with
					// null, so callers must check the code before using it.
					if(result == SystemCode.SUCCESS)
					{
						// An empty or null message on SUCCESS means the role has no arena record
						// yet, so a default ArenaEntity is returned instead of parsing.
						if(string.IsNullOrEmpty(msg))
						{
							//刚创建该角色的数据
							ae = new ArenaEntity();
						}
						else{
							ae = JsonUtility.FromJson<ArenaEntity>(msg);
						}
					}
					onFinish(result, ae);
				}
            });
        }

        /// <summary>
        /// Decodes the reply the same way as Load, but looks the record up by the field "id"
        /// instead of "order".
        /// </summary>
        public static void GetDataByUserId(int userId, Action<int, ArenaEntity> onFinish)
        {
            var wf = new MyWWWForm();
           wf.AddField("id", userId);
            DataNetManager.SendMsg(GET_DATA_BY_USERID, wf, (result, msg) =>
            {
                if (onFinish != null) 
				{
					ArenaEntity ae = null;
					if(result == SystemCode.SUCCESS)
					{
						if(string.IsNullOrEmpty(msg))
						{
							//刚创建该角色的数据
							ae = new ArenaEntity();
						}
						else{
							ae = JsonUtility.FromJson<ArenaEntity>(msg);
						}
					}
					onFinish(result, ae);
				}
            });
        }

        public static void GetScore(int userOrder, Action<int,int> onFinish)
        {
            var wf = new MyWWWForm();
            wf.AddField("order", userOrder);
            DataNetManager.SendMsg(GET_SCORE, wf, (result, msg) =>
            {
				if(onFinish != null)
				{
					// score stays 0 on failure or when the message is not a plain integer (for
					// example "12a"). So a 0 with SUCCESS can mean a real zero or unreadable text.
					int score = 0;
					if(result == SystemCode.SUCCESS)
					{
						try{ score = int.Parse(msg);}catch{}
					}
					onFinish(result, score);
				}
            });
        }

        public static void getMatchList(int userOrder, List<ArenaMatchCondition> conditionsList, Action<int, List<ArenaMatchEntity>> onFinish)
        {
            // A null or empty condition list logs an error and returns without sending, so
            // onFinish is never called in that case.
            if(conditionsList == null || conditionsList.Count == 0)
            {
                Debug.LogError("搜索条件不能为空");  
                return;            
            }
            // The list is wrapped in JsonListHelpEntity because JsonUtility only serializes an
            // object at top level, not a bare List. The reply is unwrapped the same way.
            string condition = JsonUtility.ToJson(new JsonListHelpEntity<ArenaMatchCondition>{list = conditionsList});
            var wf = new MyWWWForm();            
            wf.AddField("order", userOrder);
            wf.AddField("conditions", condition);
            DataNetManager.SendMsg(GET_MATCH_LIST, wf, (result, msg) =>
            {
				if(onFinish != null)
				{
					List<ArenaMatchEntity> list = null;
					if(result == SystemCode.SUCCESS)
					{
						list = JsonUtility.FromJson<JsonListHelpEntity<ArenaMatchEntity>>(msg).list;
                        
                        //将无效数据覆盖为null
                        for(int i = 0; i < list.Count; i++)
                        {
                            if(list[i].id == 0)
                            {
                                list[i] = null;
                            }
                        }
					}
					onFinish(result, list);
				}
            });
        }
         public static void SetMatchData(int userOrder, string data, Action<int> onFinish)
        {
            var wf = new MyWWWForm();
           wf.AddField("order", userOrder);
            wf.AddField("data", data);
            // onFinish goes straight to the Action<int> overload. A timeout of 0 means
            // DataNetManager.TimeOut is used.
            DataNetManager.SendMsg(SET_MATCH_DATA, wf, onFinish, 0);
        }

        public static void GetMatchData(int userOrder, Action<int,string> onFinish)
        {
            var wf = new MyWWWForm();
           wf.AddField("order", userOrder);
            // The decoded message string is handed to the caller unparsed; its format is up to the
            // caller.
            DataNetManager.SendMsg(GET_MATCH_DATA, wf, onFinish, 0);
        }
    }
}
