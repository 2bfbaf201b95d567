/*
 * Fetches global leaderboards from the game server: season and competition ranking lists, the
 * player's own rank in each, and one ranked user's data. Each method posts a MyWWWForm through the
 * SendMsg overload without an explicit address and parses the reply only on status 0. It then
 * passes the status and the parsed value to the callback, if one is given. Lists arrive as a JSON
 * object wrapping an array and get 1-based ranks from their order, while own-rank replies are
 * plain integer text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DataNet
{
    /// <summary>
    /// Static-only class with constant paths and no state of its own.
    /// </summary>
    public class GlobalRankDao
    {
        /// <summary>
        /// 获取赛季排行榜
        /// </summary>
        private const string GET_SEASON_RANK_LIST = "/game/globalRank/getSeasonRankList";//获取当前赛季排行榜
        private const string GET_MY_SEASON_RANK = "/game/globalRank/getMySeasonRank";//获取当前赛季我的排名

        /// <summary>
        /// 获取巅峰赛排行榜
        /// </summary>
        private const string GET_COMPET_RANK_LIST = "/game/globalRank/getCompetRankList";//获取当前巅峰赛排行榜
        private const string GET_MY_COMPET_RANK = "/game/globalRank/getMyCompetRank";//获取当前巅峰赛我的排名

        private const string GET_USER_DATA = "/game/globalRank/getDataByUserId";//获取排行榜用户数据

        //返回 int#GlobalRankUserEntity列表json
        /// <summary>
        /// 获取赛季排行列表
        /// </summary>
        /// <param name="seasonNum"></param>
        /// <param name="count"></param>
        /// <param name="rankTimeId">榜单时间id 第一个赛季id为1 结束x天后向下顺延 当天结算为0</param>
        /// <param name="onFinish"></param>
        public static void GetSeasonRankList(int seasonNum, int count, int rankTimeId, Action<int, List<GlobalRankUserEntity>> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("count", count);
            form.AddField("seasonNum", seasonNum);
            // count, seasonNum and rankTimeId are posted as given, with no range checks.
            form.AddField("rankTimeId", rankTimeId);
            DataNetManager.SendMsg(GET_SEASON_RANK_LIST, form, (result, msg) =>
            {
                if (onFinish != null)
                {
                    // On failure the callback gets a null list, not an empty one.
                    List<GlobalRankUserEntity> list = null;
                    if (result == 0)
                    {
                        list = JsonUtility.FromJson<JsonListHelpEntity<GlobalRankUserEntity>>(msg).list;
                        // Ranks come from list position rather than from the reply: the first
                        // entry becomes rank 1 and the third becomes rank 3, so the shown rank
                        // depends on the order the server returns.
                        for (int i = 0; i < list.Count; i++)
                        {
                            list[i].rank = i + 1;
                        }
                    }
                    onFinish(result, list);
                }
            });
        }

        //返回 int#名次
        /// <summary>
        /// 获取当前赛季我的排名
        /// </summary>
        /// <param name="order"></param>
        /// <param name="seasonNum"></param>
        /// <param name="rankTimeId">榜单时间id 第一个赛季id为1 结束x天后向下顺延 当天结算为0</param>
        /// <param name="onFinish"></param>
        public static void GetMySeasonRank(int order, int seasonNum, int rankTimeId, Action<int, int> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("order", order);
            form.AddField("seasonNum", seasonNum);
            form.AddField("rankTimeId", rankTimeId);
            DataNetManager.SendMsg(GET_MY_SEASON_RANK, form, (result, msg) =>
            {
                if (onFinish != null)
                {
                    int rank = 0;
                    if (result == 0)
                    {
                        // The body is the bare rank number, so "42" becomes 42; on a non-zero
                        // status the rank stays 0.
                        rank = int.Parse(msg);
                    }
                    onFinish(result, rank);
                }
            });
        }

        //返回 int#GlobalRankUserEntity列表json
        /// <summary>
        /// 获取当前巅峰赛排行榜
        /// </summary>
        /// <param name="competId"></param>
        /// <param name="count"></param>
        /// <param name="onFinish"></param>
        public static void GetCompetRankList(int competId, int count, Action<int, List<GlobalRankUserEntity>> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("count", count);
            form.AddField("competId", competId);
            DataNetManager.SendMsg(GET_COMPET_RANK_LIST, form, (result, msg) =>
            {
                if (onFinish != null)
                {
                    List<GlobalRankUserEntity> list = null;
                    if (result == 0)
                    {
                        // Parsed through the same list wrapper as the season list, because
                        // JsonUtility cannot read a bare array.
                        list = JsonUtility.FromJson<JsonListHelpEntity<GlobalRankUserEntity>>(msg).list;
                        for (int i = 0; i < list.Count; i++)
                        {
                            // Ranks are assigned from position in the same way as the season list:
                            // index 0 becomes rank 1.
                            list[i].rank = i + 1;
                        }
                    }
                    onFinish(result, list);
                }
            });
        }

        //返回 int#名次
        /// <summary>
        /// 获取当前巅峰赛我的排名
        /// </summary>
        /// <param name="order"></param>
        /// <param name="competId"></param>
        /// <param name="onFinish"></param>
        public static void GetMyCompetRank(int order, int competId, Action<int, int> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("order", order);
            form.AddField("competId", competId);
            DataNetManager.SendMsg(GET_MY_COMPET_RANK, form, (result, msg) =>
            {
                if (onFinish != null)
                {
                    int rank = 0;
                    if (result == 0)
                    {
                        // The reply is the plain rank number; on failure the callback gets 0.
                        rank = int.Parse(msg);
                    }
                    onFinish(result, rank);
                }
            });
        }

        /// <summary>
        /// Looks up one ranked user's data by user id and server name.
        /// </summary>
        public static void GetDataByUserId(int userId, string serverName, Action<int, GlobalRankUserDataEntity> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("id", userId);
            form.AddField("serverName", serverName);
            DataNetManager.SendMsg(GET_USER_DATA, form, (result, msg) =>
            {
                if (onFinish != null)
                {
                    GlobalRankUserDataEntity dataEntity = null;
                    if (result == 0)
                    {
                        // An empty body with status 0 is turned into status 1 with null data, so
                        // callers see it as a failure.
                        if (string.IsNullOrEmpty(msg))
                        {
                            dataEntity = null;
                            Debug.Log("获取排行榜上角色数据为空:" + userId + "," + serverName);
                            result = 1;
                        }
                        else
                        {
                            // A non-empty body is parsed into GlobalRankUserDataEntity, and the
                            // status stays 0.
                            dataEntity = JsonUtility.FromJson<GlobalRankUserDataEntity>(msg);
                        }
                    }
                    onFinish(result, dataEntity);
                }
            });
        }

    }
}
