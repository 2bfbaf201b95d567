/*
 * Wraps the season competition endpoints: the competition list and per-competition info, a
 * player's saved status and score, and leaderboard queries. Every method builds a MyWWWForm and
 * sends it through DataNetManager.SendMsg; where a payload is expected it is decoded with
 * JsonUtility only when result is 0, otherwise onFinish gets null or 0. Optional tag fields are
 * added only when non-null. The two leaderboard list calls replace ranks from the reply:
 * GetRankList numbers entries by position and GetTotalNearbyRankList rebuilds them around the
 * player's own rank.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DataNet
{
    public class SeasonCompetDao
    {
        //赛季比赛列表
        private const string LIST = "/seasonCompet/newlist";
        //赛季比赛信息
        private const string GET_COMPET_INFO = "/seasonCompet/getCompetInfo";
        //赛季比赛玩家信息
        private const string GET_INFO = "/game/seasonCompet/getInfo";
        //赛季比赛玩家信息
        private const string SAVE_INFO = "/game/seasonCompet/saveInfo";
        //赛季比赛玩家分数
        private const string SET_RANK_DATA = "/game/seasonCompet/setRankData";
        //赛季比赛玩家分数
        private const string GET_RANK_DATA = "/game/seasonCompet/getRankData";
        //赛季比赛玩家分数
        private const string GET_RANK_DATA_BY_USERID = "/game/seasonCompet/getRankDataByUserId";
        //总榜排名
        private const string GET_MY_TOTAL_RANK = "/game/seasonCompet/getMyRank";
        //总榜排名列表
        private const string GET_TOTAL_RANK_LIST = "/game/seasonCompet/getRankList";
        //总榜附近排名列表
        private const string GET_TOTAL_NEARBY_RANK_LIST = "/game/seasonCompet/getNearbyRankList";

        /// <summary>
        /// Shorthand for asking with versionNum 0.
        /// </summary>
        public static void GetCompetList(Action<int, List<SeasonCompetEntity>> onFinish)
        {
            GetCompetList(0, onFinish);
        }

        public static void GetCompetList(int versionNum, Action<int, List<SeasonCompetEntity>> onFinish)
        {
            MyWWWForm postForm = new MyWWWForm();
            postForm.AddField("versionNum", versionNum);
            DataNetManager.SendMsg(LIST, postForm, (int result, string msg) =>
            {
                if (onFinish != null)
                {
                    if (result == 0)
                    {
                        // JsonUtility only decodes an object at the top level, so the reply is
                        // read through JsonListHelpEntity and its list field is passed on as
                        // decoded.
                        JsonListHelpEntity<SeasonCompetEntity> entity = JsonUtility.FromJson<JsonListHelpEntity<SeasonCompetEntity>>(msg);
                        onFinish(result, entity.list);
                    }
                    else
                    {
                        onFinish(result, null);
                    }
                }
            }, 0);
        }


        public static void GetCompetInfo(int competId, Action<int, SeasonCompetInfoEntity> onFinish)
        {
            MyWWWForm postForm = new MyWWWForm();
            postForm.AddField("competId", competId);
            DataNetManager.SendMsg(GET_COMPET_INFO, postForm, (int result, string msg) =>
            {
                if (onFinish != null)
                {
                    if (result == 0)
                    {
                        SeasonCompetInfoEntity entity = JsonUtility.FromJson<SeasonCompetInfoEntity>(msg);
                        // Init runs before the callback, so callers only ever receive an entity
                        // that has been through it.
                        entity.Init();
                        onFinish(result, entity);
                    }
                    else
                    {
                        onFinish(result, null);
                    }
                }
            }, 0);
        }

        /// <summary>
        /// Decodes the season info stored for one save order; a failed call gives null.
        /// </summary>
        public static void GetUserInfo(int order, Action<int, SeasonCompetUserInfoEntity> onFinish)
        {
            MyWWWForm postForm = new MyWWWForm();
            postForm.AddField("order", order);
            DataNetManager.SendMsg(GET_INFO, postForm, (int result, string msg) =>
            {
                if (onFinish != null)
                {
                    if (result == 0)
                    {
                        SeasonCompetUserInfoEntity entity = JsonUtility.FromJson<SeasonCompetUserInfoEntity>(msg);
                        onFinish(result, entity);
                    }
                    else
                    {
                        onFinish(result, null);
                    }
                }
            }, 0);
        }

        public static void SetUserInfo(int order, int competId, string status, Action<int> onFinish)
        {
            MyWWWForm postForm = new MyWWWForm();
            postForm.AddField("order", order);
            postForm.AddField("competId", competId);
            postForm.AddField("status", status);

            // onFinish goes straight to SendMsg, so the caller gets the raw result code and no
            // decoding happens here.
            DataNetManager.SendMsg(SAVE_INFO, postForm, onFinish, 0);
        }

        public static void SetUserRankData(int order, int competId, int score, string tag, Action<int> onFinish)
        {
            MyWWWForm postForm = new MyWWWForm();
            postForm.AddField("order", order);
            postForm.AddField("competId", competId);
            postForm.AddField("score", score);

            // A null tag leaves the field out of the form instead of sending an empty value.
            if (tag != null)
            {
                postForm.AddField("tag", tag);
            }

            DataNetManager.SendMsg(SET_RANK_DATA, postForm, onFinish, 0);
        }

        /// <summary>
        /// Looks up by the caller's save order, while GetUserRankDataByUserId below looks up by
        /// userId; both decode the same entity type.
        /// </summary>
        public static void GetUserRankData(int order, int competId, Action<int, SeasonCompetUserRankDataEntity> onFinish)
        {
            MyWWWForm postForm = new MyWWWForm();
            postForm.AddField("order", order);
            postForm.AddField("competId", competId);

            DataNetManager.SendMsg(GET_RANK_DATA, postForm, (int result, string msg) =>
            {
                if (onFinish != null)
                {
                    if (result == 0)
                    {
                        SeasonCompetUserRankDataEntity entity = JsonUtility.FromJson<SeasonCompetUserRankDataEntity>(msg);
                        onFinish(result, entity);
                    }
                    else
                    {
                        onFinish(result, null);
                    }
                }
            }, 0);


        }

        public static void GetUserRankDataByUserId(int userId, int competId, Action<int, SeasonCompetUserRankDataEntity> onFinish)
        {
            MyWWWForm postForm = new MyWWWForm();
            postForm.AddField("userId", userId);
            postForm.AddField("competId", competId);

            DataNetManager.SendMsg(GET_RANK_DATA_BY_USERID, postForm, (int result, string msg) =>
            {
                if (onFinish != null)
                {
                    if (result == 0)
                    {
                        SeasonCompetUserRankDataEntity entity = JsonUtility.FromJson<SeasonCompetUserRankDataEntity>(msg);
                        onFinish(result, entity);
                    }
                    else
                    {
                        onFinish(result, null);
                    }
                }
            }, 0);
        }

        /// <summary>
        /// The reply body is read as a bare integer, so "57" gives rank 57; on failure the rank
        /// passed on is 0.
        /// </summary>
        public static void GetMyRank(int order, int competId, string tag, Action<int, int> onFinish)
        {

            MyWWWForm postForm = new MyWWWForm();
            postForm.AddField("order", order);
            postForm.AddField("competId", competId);

            if (tag != null)
            {
                postForm.AddField("tag", tag);
            }


            DataNetManager.SendMsg(GET_MY_TOTAL_RANK, postForm, (int result, string msg) =>
            {
                if (onFinish != null)
                {
                    int rank = 0;
                    if (result == 0)
                    {
                        // int.Parse throws on a body that is not plain integer text, and then
                        // onFinish is not reached.
                        rank = int.Parse(msg);
                    }

                    onFinish(result, rank);
                }
            }, 0);
        }



        public static void GetRankList(int competId, int count, string tag, Action<int, List<SeasonRankUserEntity>> onFinish)
        {
            MyWWWForm postForm = new MyWWWForm();
            postForm.AddField("count", count);
            postForm.AddField("competId", competId);


            if (tag != null)
            {
                postForm.AddField("tag", tag);
            }

            DataNetManager.SendMsg(GET_TOTAL_RANK_LIST, postForm, (int result, string msg) =>
            {
                if (onFinish != null)
                {
                    List<SeasonRankUserEntity> list = null;
                    if (result == 0)
                    {
                        JsonListHelpEntity<SeasonRankUserEntity> entity = JsonUtility.FromJson<JsonListHelpEntity<SeasonRankUserEntity>>(msg);
                        list = entity.list;
                        // Ranks are rewritten from list position, index 0 becoming rank 1, so any
                        // rank in the reply is replaced and equal scores still get distinct ranks.
                        for (int i = 0; i < list.Count; i++)
                        {
                            list[i].rank = i + 1;
                        }



                    }

                    onFinish(result, list);
                }
            }, 0);
        }

        /// <summary>
        /// Returns entries around the player and re-derives each entry's rank from entity.rank,
        /// which is given to the player's own entry, and from the distance to that entry in the
        /// score-sorted list.
        /// </summary>
        public static void GetTotalNearbyRankList(int order, int competId, int greaterCount, int lessCount, string tag, Action<int, SeasonNearbyRankEntity> onFinish)
        {
            MyWWWForm postForm = new MyWWWForm();
            postForm.AddField("order", order);
            postForm.AddField("competId", competId);
            postForm.AddField("greaterCount", greaterCount);
            postForm.AddField("lessCount", lessCount);

            if (tag != null)
            {
                postForm.AddField("tag", tag);
            }

            DataNetManager.SendMsg(GET_TOTAL_NEARBY_RANK_LIST, postForm, (int result, string msg) =>
            {
                if (onFinish != null)
                {
                    SeasonNearbyRankEntity entity = null;
                    if (result == 0)
                    {
                        entity = JsonUtility.FromJson<SeasonNearbyRankEntity>(msg);
                        entity.list.Sort((SeasonRankUserEntity userA, SeasonRankUserEntity userB) =>
                        {
                            // Sorts by score, highest first.
                            return userB.score - userA.score;
                        });
                        // If the player's userId is not in the list, selfIndex and scoreValue stay
                        // 0 and offsets are measured from the top entry.
                        int selfIndex = 0;
                        int scoreValue = 0;
                        for (int i = 0; i < entity.list.Count; i++)
                        {
                            if (entity.list[i].userId == entity.userId)
                            {
                                selfIndex = i;
                                scoreValue = entity.list[i].score;
                                break;
                            }
                        }

                        // Example: entity.rank 50 and sorted scores 300, 200, 200, 100 with the
                        // player at index 1 (score 200) give ranks 49, 50, 50, 52; ties with the
                        // player's score share its rank, and the others are offset by index
                        // distance.
                        for (int i = 0; i < entity.list.Count; i++)
                        {
                            SeasonRankUserEntity entry = entity.list[i];
                            if (entry.score == scoreValue)
                            {
                                entry.rank = entity.rank;
                            }
                            else
                            {
                                entry.rank = entity.rank + (i - selfIndex);
                            }
                        }
                    }
                    onFinish(result, entity);
                }
            }, 0);
        }
    }
}
