/*
 * Static wrappers for the boss-hunting endpoints. Each method packs its arguments into a MyWWWForm
 * and posts it through DataNetManager.SendMsg to one of the relative paths below. The (code, msg)
 * reply then becomes a typed callback. Most methods treat code 0 as success, parse msg with
 * JsonUtility or int.Parse only then, and otherwise pass null or -1. getDamageRecordTimes instead
 * parses whenever msg passes isNotNull. No state is kept between calls, so the methods can be
 * called in any order, and every method skips the reply handling when onFinish is null.
 */
using System;
using UnityEngine;
using CommonCode;

namespace DataNet
{
    // BOSS
    public class HuntingBossDao
    {
        /// <summary>
        /// Relative paths only. They go to the SendMsg overload that takes no server address, so
        /// the base address is whatever DataNetManager supplies.
        /// </summary>
        const string USERDAMAGERECORD = "/game/boss/userDamageRecord";//伤害(伤害数据上传)
        const string GETBOSSRANK = "/game/boss/getBossRank";//排行榜（获取我的排行和击杀BOSS排行榜）
        const string GETBOSSALLRANK = "/game/boss/getBossAllRank";
        const string GETSELFBOSSRANK = "/game/boss/getSelfBossRank";//获取玩家排行
        const string GETSELFBOSSALLRANKINFO = "/game/boss/getSelfBossAllRankInfo";//排行榜（获取总积分排行榜）
        const string GETDAMAGERECORDTIMES = "/game/boss/getDamageRecordTimes";
        /// <summary>
        /// Used by GetBossAllRankScore, whose reply body is a bare integer rather than JSON.
        /// </summary>
        const string GETBOSSSELFRANK = "/game/boss/getBossSelfRank";


        /// <summary>
        /// Requests the ranking for one bossType within competition competId. The body is
        /// deserialized only when code is 0 and msg passes isNotNull, so an empty success reply
        /// reaches the caller as (0, null) and datas must be null-checked even on code 0.
        /// </summary>
        public static void GetBossRank(int bossType, int competId, Action<int, BossRankList> onFinish)
        {
            MyWWWForm wf = new MyWWWForm();
            wf.AddField("bossType", bossType);
            wf.AddField("competId", competId);
            DataNetManager.SendMsg(GETBOSSRANK, wf, (code, msg) =>
            {
                if (onFinish != null)
                {
                    if (code == 0 && msg.isNotNull())
                    {
                        var datas = JsonUtility.FromJson<BossRankList>(msg);
                        onFinish?.Invoke(code, datas);
                    }
                    else
                    {
                        onFinish?.Invoke(code, null);
                    }
                }

            });
        }

        /// <summary>
        /// Same request keyed only by competId, across boss types. On code 0 msg goes straight to
        /// JsonUtility.FromJson, with no isNotNull check.
        /// </summary>
        public static void GetBossRankAll(int competId, Action<int, BossRankList> onFinish)
        {
            MyWWWForm wf = new MyWWWForm();
            wf.AddField("competId", competId);
            DataNetManager.SendMsg(GETBOSSALLRANK, wf, (code, msg) =>
            {
                if(onFinish != null)
                {
                    if(code == 0)
                    {
                        var datas = JsonUtility.FromJson<BossRankList>(msg);
                        onFinish?.Invoke(code, datas);
                    }
                    else
                    {
                        onFinish?.Invoke(code, null);
                    }
                }
            });
        }

        /// <summary>
        /// Expects the body to be digits, e.g. "1250", which int.Parse turns into 1250. Failure
        /// reports -1 in place of a value.
        /// </summary>
        public static void GetBossAllRankScore(int competId, int userId, Action<int, int> onFinish)
        {
            MyWWWForm wf = new MyWWWForm();
            wf.AddField("competId", competId);
            wf.AddField("userId", userId);
            DataNetManager.SendMsg(GETBOSSSELFRANK, wf, (code, msg) =>
            {
                if (onFinish != null)
                {
                    if (code == 0)
                    {
                        int val = int.Parse(msg);
                        onFinish?.Invoke(code, val);
                    }
                    else
                    {
                        onFinish?.Invoke(code, -1);
                    }
                }
            });
        }

        /// <summary>
        /// Uploads one damage result for a user against a boss in a competition. On success only
        /// remain_times from the BossChallengesCount reply is handed on; any failure code hands on
        /// -1.
        /// </summary>
        public static void UserDamageRecord(int bossId, int bossType, int userId, long damage, string userName, int competId, Action<int, int> onFinish)
        {
            MyWWWForm wf = new MyWWWForm();
            wf.AddField("bossId", bossId);
            wf.AddField("bossType", bossType);

            wf.AddField("userId", userId);
            // damage is a long and goes out as its decimal text, so a value such as 3000000000,
            // above int.MaxValue, is sent unchanged as "3000000000".
            wf.AddField("damage", damage.ToString());
            wf.AddField("userName", userName);
            wf.AddField("competId", competId);

            DataNetManager.SendMsg(USERDAMAGERECORD, wf, (result, msg) =>
            {
                if (onFinish != null)
                {
                    if (result == 0)
                    {
                        BossChallengesCount record = JsonUtility.FromJson<BossChallengesCount>(msg);
                        onFinish.Invoke(result, record.remain_times);
                    }
                    else
                    {
                        onFinish.Invoke(result, -1);
                    }
                }

            });
        }
        /// <summary>
        /// Fetches the given user's own entry for one bossType in a competition. It is parsed as a
        /// single BossRank on code 0, else null.
        /// </summary>
        public static void GetSelfBossRank(int bossType, int competId, int userId, Action<int, BossRank> onFinish)
        {
            MyWWWForm wf = new MyWWWForm();
            wf.AddField("bossType", bossType);
            wf.AddField("competId", competId);
            wf.AddField("userId", userId);
            DataNetManager.SendMsg(GETSELFBOSSRANK, wf, (code, msg) =>
            {
                if (onFinish != null)
                {
                    if (code == 0)
                    {
                        BossRank br = JsonUtility.FromJson<BossRank>(msg);
                        onFinish?.Invoke(code, br);
                    }
                    else
                    {
                        onFinish?.Invoke(code, null);
                    }
                }
            });
        }

        /// <summary>
        /// Same single-entry lookup as GetSelfBossRank, but without bossType and against
        /// GETSELFBOSSALLRANKINFO.
        /// </summary>
        public static void GetSelfAllBossRank(int competId, int userId, Action<int, BossRank> onFinish)
        {
            MyWWWForm wf = new MyWWWForm();
            wf.AddField("userId", userId);
            wf.AddField("competId", competId);
            DataNetManager.SendMsg(GETSELFBOSSALLRANKINFO, wf, (code, msg) =>
            {
                if (onFinish != null)
                {
                    if (code == 0)
                    {
                        BossRank br = JsonUtility.FromJson<BossRank>(msg);
                        onFinish?.Invoke(code, br);
                    }
                    else
                    {
                        onFinish?.Invoke(code, null);
                    }
                }
            });
        }


        /// <summary>
        /// Result is not checked here. times starts at 0 and is replaced by remain_times whenever
        /// msg passes isNotNull, so a failed call with no body yields (result, 0) rather than the
        /// -1 that UserDamageRecord gives.
        /// </summary>
        public static void getDamageRecordTimes(int userId ,Action<int, int> onFinish)
        {
            MyWWWForm wf = new MyWWWForm();
            wf.AddField("userId", userId);
            DataNetManager.SendMsg(GETDAMAGERECORDTIMES, wf, (result, msg) =>
            {
                if(onFinish != null)
                {
                    int times = 0;
                    if(msg.isNotNull())
                    {
                        times = JsonUtility.FromJson<BossChallengesCount>(msg).remain_times;
                    }
                    onFinish.Invoke(result, times);
                }
            });
        }
    }
}
