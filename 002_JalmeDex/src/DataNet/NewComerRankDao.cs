/*
 * Talks to the rookie leaderboard endpoints: each public method builds a MyWWWForm, sends it
 * through DataNetManager.SendMsg and, in the callback, decodes the JSON reply with JsonUtility
 * into private response types before handing results to the caller's onFinish. A result of 0 is
 * treated as success, and on any other value the decoded payload is left null or 0. The list and
 * self-rank calls share ConvertRankResultToEntity, which splits the uid and decodes the nested
 * attachment JSON. Score upload returns nothing to the caller and retries itself through a
 * coroutine on DataNetManager.Instance, while GetDataByUserId reads a single player's data from a
 * global-rank path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DataNet
{
    public class NewComerRankDao
    {
        /// <summary>
        /// Paths are relative and passed to DataNetManager.SendMsg; SET_NEWCOMER_RANKLIST is the
        /// path GetNewComerRankList sends to.
        /// </summary>
        private const string NEWCOMER_RANK_SIGNUP = "/game/rookieRank/signUp";              //新秀排行榜报名
        private const string GET_NEWCOMER_RANKDATA = "/game/rookieRank/getRankData";        //获取新秀排行榜信息
        private const string SET_NEWCOMER_RANK_SCORE = "/game/rookieRank/setScore";         //提交新秀排行榜分数
        private const string GET_NEWCOMER_SELFRANK = "/game/rookieRank/getSelfRank";        //获取自己的新秀排行
        private const string SET_NEWCOMER_RANKLIST = "/game/rookieRank/getRankMembers";      //新秀排行榜

        /// <summary>
        /// Global-rank path, used only by GetDataByUserId.
        /// </summary>
        private const string GET_USER_DATA = "/game/globalRank/getDataByUserId";


        //服务器返回的attachment结构
        [Serializable]
        class NewComerAttachment
        {
            /// <summary>
            /// Filled from the JSON text held in NewComerRankResult.attachment, which takes a
            /// second FromJson pass.
            /// </summary>
            public string userName;
        }

        //服务器返回的新秀排行信息
        [Serializable]
        private class NewComerRankInfoResponse
        {
            public long reportEndAt;
        }

        //服务器返回的单个排行结果
        [Serializable]
        private class NewComerRankResult
        {
            /// <summary>
            /// Expected as serverName_userId; ConvertRankResultToEntity splits it at the last
            /// underscore.
            /// </summary>
            public string uid;
            public int score;
            public int rank;
            /// <summary>
            /// A JSON document carried as a string, so the first FromJson pass leaves it undecoded.
            /// </summary>
            public string attachment;
        }

        //服务器返回的排行列表结果
        [Serializable]
        private class NewComerRankResultList
        {
            public NewComerRankResult[] members;
        }

        //服务器返回的自己的排行结果
        [Serializable]
        private class NewComerSelfRankResponse
        {
            public NewComerRankResult member;
        }

        /// <summary>
        /// Sends the current save slot as order and reports reportEndAt, which stays 0 when the
        /// call fails or the reply decodes to null.
        /// </summary>
        public static void GetNewComerRankInfo(Action<int, long> onFinish)
        {
            MyWWWForm postForm = new MyWWWForm();
            postForm.AddField("order", JalmeDex.Game_SaveLoad.rwNetSaveSlot);

            DataNetManager.SendMsg(GET_NEWCOMER_RANKDATA, postForm, (int result, string msg) =>
            {
                // With a null onFinish the reply is ignored altogether, so the failure log below
                // is skipped too.
                if (onFinish != null)
                {
                    long reportEndAt = 0;
                    if (result == 0)
                    {
                        NewComerRankInfoResponse response = JsonUtility.FromJson<NewComerRankInfoResponse>(msg);
                        if (response != null)
                        {
                            reportEndAt = response.reportEndAt;
                        }
                    }
                    else
                    {
                        Debug.LogError("获取新秀排行榜信息失败:" + result + msg);
                    }
                    onFinish(result, reportEndAt);
                }
            }, 0);
        }

        /// <summary>
        /// Always asks for the first page of at most 10 members (offset 0, limit 10) for the
        /// current save slot.
        /// </summary>
        public static void GetNewComerRankList(Action<int, List<GlobalRankUserEntity>> onFinish)
        {
            MyWWWForm postForm = new MyWWWForm();
            postForm.AddField("order", JalmeDex.Game_SaveLoad.rwNetSaveSlot);
            postForm.AddField("offset", 0);
            postForm.AddField("limit", 10);

            DataNetManager.SendMsg(SET_NEWCOMER_RANKLIST, postForm, (int result, string msg) =>
            {
                if (onFinish != null)
                {
                    List<GlobalRankUserEntity> rankEntities = null;
                    if (result == 0)
                    {
                        // The list is created before decoding, so a successful reply without
                        // members yields an empty list, while a failed call yields null.
                        rankEntities = new List<GlobalRankUserEntity>();
                        NewComerRankResultList response = JsonUtility.FromJson<NewComerRankResultList>(msg);
                        if (response != null && response.members != null)
                        {
                            for (int i = 0; i < response.members.Length; i++)
                            {
                                // Members keep the server's order; each entity's rank comes from
                                // the member's own rank field, not from its position.
                                rankEntities.Add(ConvertRankResultToEntity(response.members[i]));
                            }
                        }
                    }
                    onFinish(result, rankEntities);
                }
            }, 0);
        }

        /// <summary>
        /// Gives a null entity both when the call fails and when the reply has no member, so
        /// callers must check it as well as the result code.
        /// </summary>
        public static void GetMyNewComerRank(Action<int, GlobalRankUserEntity> onFinish)
        {
            MyWWWForm postForm = new MyWWWForm();
            postForm.AddField("order", JalmeDex.Game_SaveLoad.rwNetSaveSlot);

            DataNetManager.SendMsg(GET_NEWCOMER_SELFRANK, postForm, (int result, string msg) =>
            {
                if (onFinish != null)
                {
                    GlobalRankUserEntity userEntity = null;
                    if (result == 0)
                    {
                        // The raw reply is logged before decoding.
                        CommonCode.Ex.log("[NewcomerRank] 加载自己排行信息" + msg);
                        NewComerSelfRankResponse response = JsonUtility.FromJson<NewComerSelfRankResponse>(msg);
                        if (response != null && response.member != null)
                        {
                            userEntity = ConvertRankResultToEntity(response.member);
                        }
                    }
                    onFinish(result, userEntity);
                }
            }, 0);
        }

        /// <summary>
        /// Only the result code reaches the caller; the reply body is dropped.
        /// </summary>
        public static void SignUpNewComerRank(int score, Action<int> onFinish)
        {
            MyWWWForm postForm = new MyWWWForm();
            postForm.AddField("order", JalmeDex.Game_SaveLoad.rwNetSaveSlot);
            postForm.AddField("score", score);

            DataNetManager.SendMsg(NEWCOMER_RANK_SIGNUP, postForm, (int result, string msg) =>
            {
                onFinish?.Invoke(result);
            }, 0);
        }


        /// <summary>
        /// Gives the caller no result; success, retries and final failure are only logged.
        /// </summary>
        public static void SetNewComerRankScore(int score)
        {
            SetNewComerRankScoreInternal(score, 0);
        }

        private static void SetNewComerRankScoreInternal(int score, int retryCount)
        {
            MyWWWForm postForm = new MyWWWForm();
            // The save slot is read again on each attempt, so a retry reports to whatever slot is
            // current when it runs.
            postForm.AddField("order", JalmeDex.Game_SaveLoad.rwNetSaveSlot);
            postForm.AddField("score", score);

            DataNetManager.SendMsg(SET_NEWCOMER_RANK_SCORE, postForm, (int result, string msg) =>
            {
                if (result == 0)
                {
                    Debug.Log("上报新秀排行分数成功");
                }
                else
                {
                    // retryCount counts retries, not attempts: the first send uses 0, so with the
                    // cap of 3 there are at most four requests, each retry 10 seconds after the
                    // previous failure.
                    if (retryCount < 3)
                    {
                        Debug.LogWarning($"上报新秀排行分数失败，{10f}秒后第{retryCount + 1}次重试");
                        // The wait runs as a coroutine on DataNetManager.Instance, so the retry
                        // only happens while that object can run coroutines.
                        DataNetManager.Instance.StartCoroutine(RetrySetScore(score, retryCount + 1, 10f));
                    }
                    else
                    {
                        Debug.LogError("上报新秀排行分数失败，已达最大重试次数");
                    }
                }
            }, 0);
        }

        private static IEnumerator RetrySetScore(int score, int retryCount, float delay)
        {
            // WaitForSeconds uses scaled time, so a time scale of 0 holds the retry back.
            yield return new WaitForSeconds(delay);
            SetNewComerRankScoreInternal(score, retryCount);
        }

        /// <summary>
        /// Sends no save slot; the player is identified by userId and serverName, and the reply is
        /// decoded straight into GlobalRankUserDataEntity.
        /// </summary>
        public static void GetDataByUserId(int userId, string serverName, Action<int, GlobalRankUserDataEntity> onFinish)
        {
            MyWWWForm postForm = new MyWWWForm();
            postForm.AddField("id", userId);
            postForm.AddField("serverName", serverName);
            DataNetManager.SendMsg(GET_USER_DATA, postForm, (int result, string msg) =>
            {
                if (onFinish != null)
                {
                    GlobalRankUserDataEntity entity = null;
                    if (result == 0)
                    {
                        if (String.IsNullOrEmpty(msg))
                        {
                            entity = null;
                            Debug.Log("获取排行榜上角色数据为空:" + userId + "," + serverName);
                            // An empty body on a successful call is turned into result 1 with a
                            // null entity, so callers can treat missing data as a failure.
                            result = 1;
                        }
                        else
                        {
                            entity = JsonUtility.FromJson<GlobalRankUserDataEntity>(msg);
                        }
                    }
                    onFinish(result, entity);
                }
            });
        }

        //将服务器返回的排行结果转换为实体类
        private static GlobalRankUserEntity ConvertRankResultToEntity(NewComerRankResult result)
        {
            // Score and rank are copied directly; serverName, userId and userName are set only
            // when their source fields are present and parse.
            GlobalRankUserEntity entity = new GlobalRankUserEntity();
            entity.score = result.score;
            entity.rank = result.rank;

            //解析uid，格式: serverName_userId
            if (!string.IsNullOrEmpty(result.uid))
            {
                // Splitting at the last underscore keeps underscores inside the server name:
                // "s_a_42" gives serverName "s_a" and userId 42. With no underscore both fields
                // keep the entity's defaults.
                int lastUnderlineIndex = result.uid.LastIndexOf('_');
                if (lastUnderlineIndex >= 0)
                {
                    entity.serverName = result.uid.Substring(0, lastUnderlineIndex);
                    // If the tail is not a number, TryParse writes 0 into userId.
                    int.TryParse(result.uid.Substring(lastUnderlineIndex + 1), out entity.userId);
                }
            }

            //解析attachment中的用户名
            if (!string.IsNullOrEmpty(result.attachment))
            {
                // A malformed attachment is logged and the entity is still returned, just without
                // userName.
                try
                {
                    NewComerAttachment attachment = JsonUtility.FromJson<NewComerAttachment>(result.attachment);
                    if (attachment != null)
                    {
                        entity.userName = attachment.userName;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("解析新秀排行榜attachment失败:" + e.Message);
                }
            }

            return entity;
        }
    }
}
