/*
 * Calls the activity endpoints for first-kill records: it reads the newest records for a set of
 * tags, saves records and kill info, and logs awards. Each public method first runs Check, which
 * refreshes the shared static _serverList from NetGateWhiteList unless a fixed gateway URL is
 * configured, and only then sends its request. GetNetAddress depends on that order: it returns the
 * configured URL if there is one, otherwise the first list entry, so it must not run before Check
 * has filled _serverList. Replies follow the usual convention of result 0 for success.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace DataNet
{
    public class FirstKillDao
    {
        private const string GETNEWFIRSTKILL = "/activity/getNewFirstKill";

        private const string SAVEFIRSTKILL = "/activity/saveFirstKill";
        private const string UPDATEKILLINFO = "/activity/updateKillInfo";
        private const string SAVEAWARDLOG = "/activity/saveAwardLog";
        /// <summary>
        /// Gateway URLs captured by the last Check. This stays null while a configured override
        /// makes Check skip the refresh.
        /// </summary>
        private static List<string> _serverList;
        /// <summary>
        /// Prefers DataNetConfig's specifyNetGateUrl; otherwise it returns the first URL from
        /// _serverList.
        /// </summary>
        private static string GetNetAddress(int index)
        {
            if (!string.IsNullOrEmpty(DataNetConfig.Instance.specifyNetGateUrl))
            {
                return DataNetConfig.Instance.specifyNetGateUrl;
            }
            return _serverList[0];
        }

        /// <summary>
        /// Calls onFinish synchronously with 0 in both branches, so the request that follows goes
        /// out within the same call.
        /// </summary>
        private static void Check(Action<int> onFinish)
        {
            if (!string.IsNullOrEmpty(DataNetConfig.Instance.specifyNetGateUrl))
            {
                onFinish?.Invoke(0);
                return;
            }
            _serverList = global::NetGateWhiteList.Inst.getNetGateUrls();
            onFinish?.Invoke(0);
        }
        /// <summary>
        /// Joins the tag ids with commas, so ["a", "b", "c"] becomes "a,b,c", and an empty list
        /// sends an empty tagIds field. The form is built before Check and captured by the
        /// callback.
        /// </summary>
        public static void getNewFirstKill(List<string> tagIdList, int activityId, Action<int, FirstKillListEntity> onFinish)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < tagIdList.Count; i++)
            {
                var entity = tagIdList[i];
                sb.Append(entity);
                // A comma is appended only when another item follows, so the joined text has no
                // trailing separator.
                if (i + 1 < tagIdList.Count)
                {
                    sb.Append(",");
                }
            }
            MyWWWForm wf = new MyWWWForm();
            wf.AddField("tagIds", sb.ToString());
            wf.AddField("activityId", activityId);
            Check((code) => 
            {
                if(code == 0)
                {
                    DataNetManager.SendMsg(GetNetAddress(0), GETNEWFIRSTKILL, wf, (int result, string msg) =>
                    {
                        if (result == 0)
                        {
                            // Parse exceptions are not caught here, so onFinish does not run if
                            // the reply is malformed.
                            FirstKillListEntity entity = JsonUtility.FromJson<FirstKillListEntity>(msg);
                            onFinish?.Invoke(result, entity);
                            return;
                        }
                        onFinish?.Invoke(result, null);
                    });
                }
                else
                {
                    onFinish?.Invoke(1, null);
                }
            });

        }


        /// <summary>
        /// Unlike getNewFirstKill, the form is built inside the Check callback, so nowServerName is
        /// read when the request is assembled.
        /// </summary>
        public static void updateKillInfo(int userId, int activityId , string killInfo, Action<int> onFinish)
        {
            Check((code) => 
            {
                if (code == 0)
                {
                    MyWWWForm wf = new MyWWWForm();
                    wf.AddField("userId", userId);
                    wf.AddField("serverName", DataNetManager.nowServerName);
                    wf.AddField("activityId", activityId);
                    wf.AddField("killInfo", killInfo);
                    DataNetManager.SendMsg(GetNetAddress(0), UPDATEKILLINFO, wf, (int result, string msg) =>
                    {
                        onFinish?.Invoke(result);
                    });
                }
                else
                {
                    onFinish?.Invoke(1);
                }
        });
        }
        /// <summary>
        /// Sends the tag's firstValue and maxValue with the kill info and current server name;
        /// onFinish gets only the result code.
        /// </summary>
        public static void saveFirstKill(int userId, string tagId, string killInfo, int firstValue, int maxValue, int activityId, Action<int> onFinish)
        {
            Check((code) => 
            {
                if (code == 0)
                {
                    MyWWWForm wf = new MyWWWForm();
                    wf.AddField("userId", userId);
                    wf.AddField("tagId", tagId);
                    wf.AddField("firstValue", firstValue);
                    wf.AddField("maxValue", maxValue);
                    wf.AddField("killInfo", killInfo);
                    wf.AddField("activityId", activityId);
                    wf.AddField("serverName", DataNetManager.nowServerName);
                    DataNetManager.SendMsg(GetNetAddress(0), SAVEFIRSTKILL, wf, (int result, string msg) =>
                    {
                        onFinish?.Invoke(result);
                    });
                }
                else
                {
                    onFinish?.Invoke(1);
                }
        });
        }
        /// <summary>
        /// Logs an award for tagId under the current server name, using the same Check-then-send
        /// flow as saveFirstKill.
        /// </summary>
        public static void saveAwardLog(int userId, string tagId, string logInfo, int activityId, Action<int> onFinish)
        {
            Check((code) => 
            {
                if (code == 0)
                {
                    MyWWWForm wf = new MyWWWForm();
                    wf.AddField("userId", userId);
                    wf.AddField("tagId", tagId);
                    wf.AddField("logInfo", logInfo);
                    wf.AddField("serverName", DataNetManager.nowServerName);
                    wf.AddField("activityId", activityId);
                    DataNetManager.SendMsg(GetNetAddress(0), SAVEAWARDLOG, wf, (int result, string msg) =>
                    {
                        onFinish?.Invoke(result);
                    });
                }
                else
                {
                    onFinish?.Invoke(1);
                }
        });
        }
    }
}
