/*
 * Keeps a saved newcomer-ranking state and moves it through Lock, Active, Showing and Completed
 * based on server replies. Init resets the in-flight flag and the cache, checks the stored state,
 * then subscribes to level-reach events, but only in Lock or Active. In Lock it signs up once the
 * unlock check passes. In Active it reports the reached floor until the server's report end time
 * passes. Showing then stores its own end time, and once that passes the final rank is fetched and
 * the state becomes Completed. The rwState setter keeps the rank cache and saved flags in step
 * with each state.
 */
using System;
using System.Collections;
using DataNet;

public static class NewcomerRankState
{
    /// <summary>
    /// Set while a final-rank request runs, so a second fresh FinalizeRankAndComplete from another
    /// path does not start a parallel request; cleared on success or once retries run out.
    /// </summary>
    private static bool _finalizing = false;
    /// <summary>
    /// Backed by a saved raw int. Writing also updates side state: Finished or Expired delete the
    /// opened flag and clear the cache, Active invalidates cached data and hooks cache events, and
    /// Showing unhooks them. The setter does not save, so callers such as EnterShowing and
    /// FinalizeRankAndComplete call save themselves.
    /// </summary>
    public static eNewcomerRankState rwState
    {
        get { return (eNewcomerRankState)JalmeDex.Game_SaveLoad.GetNewcomerRankStateRaw(); }
        set
        {
            JalmeDex.Game_SaveLoad.SetNewcomerRankStateRaw((int)value);
            if (value == eNewcomerRankState.Finished || value == eNewcomerRankState.Expired)
            {
                JalmeDex.Game_SaveLoad.DelNewcomerRankOpened();
                NewComerRankCache.ClearAll();
            }
            if (value == eNewcomerRankState.Active)
            {
                NewComerRankCache.InvalidateData();
                NewComerRankCache.RegisterEvents();
            }
            if (value == eNewcomerRankState.Showing)
                NewComerRankCache.UnregisterEvents();
        }
    }

    /// <summary>
    /// The order matters: the state check runs before RegisterLevelEvent, so a None state has
    /// already become Lock or Expired when the subscription decision is made.
    /// </summary>
    public static void Init()
    {
        _finalizing = false;
        NewComerRankCache.ClearAll();
        CheckNewcomerRankState();
        RegisterLevelEvent();
        NewComerRankCache.RegisterEvents();
    }

    public static void CheckNewcomerRankState()
    {
        UnityEngine.Debug.Log($"[NewcomerRank] 新秀排行榜状态:{rwState}@{JalmeDex.Game_SaveLoad.rwReachLevel}/{Vals.Inst._exVals._unlockNewcomerRankOnClear}");
        switch (rwState)
        {
            case eNewcomerRankState.None:
                CheckInitState();
                break;

            // Signs up at once if the unlock check already passes, so an unlock met before this
            // check does not wait for the next level event.
            case eNewcomerRankState.Lock:
                if (JalmeDex.Check.isNewcomerRankUnlocked())
                {
                    DoSignUp(JalmeDex.Game_SaveLoad.rwReachLevel);
                }
                break;

            case eNewcomerRankState.Active:
                SyncActiveState();
                break;

            case eNewcomerRankState.Showing:
                CheckShowingExpired();
                break;
            // Completed, Finished, Expired and any other value need no work here.
            default:
                break;
        }
    }

    /// <summary>
    /// Asks the server for the report end time. If that time has passed, it enters Showing;
    /// otherwise it reports the saved reached level as the score. The floor is read before the
    /// request, so the callback reports the level as it was when the call started.
    /// </summary>
    private static void SyncActiveState(int retryCount = 0)
    {
        int floor = JalmeDex.Game_SaveLoad.rwReachLevel;
        NewComerRankDao.GetNewComerRankInfo((result, reportEndAt) =>
        {
            if (result == 0 && reportEndAt > 0)
            {
                // reportEndAt is Unix seconds, converted to local time so it can be compared with
                // rDateNow.
                DateTime reportEndTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)
                    .AddSeconds(reportEndAt).ToLocalTime();
                if (JalmeDex.Game_SaveLoad.rDateNow >= reportEndTime)
                {
                    UnityEngine.Debug.Log("[NewcomerRank] 排行榜已结束，进入公示期");
                    EnterShowing(reportEndAt);
                }
                else
                {
                    UnityEngine.Debug.Log($"[NewcomerRank] 初始化同步Active状态，上报当前楼层={floor}");
                    NewComerRankDao.SetNewComerRankScore(floor);
                }
            }
            else if (result == 4101)
            {
                UnityEngine.Debug.Log("[NewcomerRank] 初始化发现未报名，重新报名");
                DoSignUp(floor);
            }
            else if (retryCount < 3)
            {
                UnityEngine.Debug.LogWarning($"[NewcomerRank] 新秀排行榜同步Active状态失败(result={result})，{10f}秒后第{retryCount + 1}次重试");
                DataNetManager.Instance.StartCoroutine(RetrySyncActiveState(retryCount + 1, 10f));
            }
            else
            {
                UnityEngine.Debug.LogError($"[NewcomerRank] 新秀排行榜同步Active状态失败，已达最大重试次数，result={result}");
            }
        });
    }

    private static IEnumerator RetrySyncActiveState(int retryCount, float delay)
    {
        yield return new UnityEngine.WaitForSeconds(delay);
        SyncActiveState(retryCount);
    }

    /// <summary>
    /// The showing end is the report end plus the configured hours. For example, a report end at
    /// 20:00 with 48 hours gives a showing end at 20:00 two days later. It is stored as local
    /// DateTime ticks, which CheckShowingExpired, isVisible and the rank UI read back.
    /// </summary>
    private static void EnterShowing(long reportEndAt)
    {
        int showingHours = (int)Vals.Inst._exVals._newcomerRankShowingHours;
        DateTime reportEndTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(reportEndAt).ToLocalTime();
        DateTime showingEndTime = reportEndTime.AddHours(showingHours);
        JalmeDex.Game_SaveLoad.SetNewcomerRankShowingEndTime(showingEndTime.Ticks);
        // The state is set and saved before the fetches, so a restart resumes in Showing even if
        // the fetches never return.
        rwState = eNewcomerRankState.Showing;
        JalmeDex.Game_SaveLoad.save(false);
        UnityEngine.Debug.Log($"[NewcomerRank] 进入公示期，公示时长={showingHours}小时，主动同步最新排名");

        // The cache is replaced only on a successful, non-empty reply; failures keep whatever the
        // cache already held.
        NewComerRankDao.GetNewComerRankList((listResult, rankList) =>
        {
            if (listResult == 0 && rankList != null && rankList.Count > 0)
                NewComerRankCache.rankList = rankList;
        });
        NewComerRankDao.GetMyNewComerRank((rankResult, selfEntity) =>
        {
            if (rankResult == 0 && selfEntity != null && selfEntity.rank > 0)
                NewComerRankCache.selfRank = selfEntity;
        });

        // Checked immediately, so a report end older than the whole showing window goes straight
        // to finalizing.
        CheckShowingExpired();
    }

    private static void CheckShowingExpired()
    {
        long endTicks = JalmeDex.Game_SaveLoad.GetNewcomerRankShowingEndTime();
        // Zero or negative ticks mean there is no usable end time, so the final rank is fetched
        // instead of waiting.
        if (endTicks <= 0)
        {
            UnityEngine.Debug.LogWarning("[NewcomerRank] 公示期结束时间异常，查询排名后进入Completed");
            FinalizeRankAndComplete();
            return;
        }
        DateTime showingEndTime = new DateTime(endTicks);
        if (JalmeDex.Game_SaveLoad.rDateNow >= showingEndTime)
        {
            UnityEngine.Debug.Log("[NewcomerRank] 公示期已结束，查询最终排名");
            FinalizeRankAndComplete();
        }
        else
        {
            UnityEngine.Debug.Log($"[NewcomerRank] 公示期中，剩余{(showingEndTime - JalmeDex.Game_SaveLoad.rDateNow).TotalHours:F1}小时");
        }
    }

    /// <summary>
    /// A call with retryCount 0 is a fresh call and is dropped while one is already running;
    /// retries pass a higher count to get past that guard. Retries follow immediately, with no
    /// delay, up to two of them, for three requests in total.
    /// </summary>
    private static void FinalizeRankAndComplete(int retryCount = 0)
    {
        if (_finalizing && retryCount == 0) return;
        _finalizing = true;
        NewComerRankDao.GetMyNewComerRank((rankResult, selfEntity) =>
        {
            if (rankResult == 0)
            {
                // A successful reply with no entry, or with rank 0, stores 0 as the final rank.
                int finalRank = (selfEntity != null && selfEntity.rank > 0) ? selfEntity.rank : 0;
                JalmeDex.Game_SaveLoad.SetNewcomerRankFinalRank(finalRank);
                rwState = eNewcomerRankState.Completed;
                JalmeDex.Game_SaveLoad.save(false);
                _finalizing = false;
                UnityEngine.Debug.Log($"[NewcomerRank] 最终排名已固化={finalRank}，进入Completed状态");
            }
            else
            {
                if (retryCount < 2)
                {
                    UnityEngine.Debug.LogWarning($"[NewcomerRank] 查询最终排名失败(result={rankResult})，第{retryCount + 1}次重试");
                    FinalizeRankAndComplete(retryCount + 1);
                }
                else
                {
                    // After the third failure, the flag is cleared and the state stays Showing, so
                    // the next CheckNewcomerRankState tries again.
                    _finalizing = false;
                    UnityEngine.Debug.LogError($"[NewcomerRank] 查询最终排名失败且重试耗尽(result={rankResult})，保留Showing状态");
                }
            }
        });
    }

    private static void RegisterLevelEvent()
    {
        // Removing the handler first keeps repeated Init calls from adding it twice; removing a
        // handler that was never added does nothing in C#.
        JalmeDex.Game_SaveLoad.onNewLevelReach -= OnNewLevelReach;
        if (rwState != eNewcomerRankState.Lock && rwState != eNewcomerRankState.Active)
            return;
        JalmeDex.Game_SaveLoad.onNewLevelReach += OnNewLevelReach;
    }

    /// <summary>
    /// In Lock, signs up when the unlock check passes. In Active, resyncs, which either reports the
    /// floor or moves to Showing. In any other state, it unsubscribes itself. reachLevel goes only
    /// to DoSignUp; SyncActiveState reads the saved level instead.
    /// </summary>
    private static void OnNewLevelReach(int reachLevel)
    {
        int floor = reachLevel;
        switch (rwState)
        {
            case eNewcomerRankState.Lock:
                if (JalmeDex.Check.isNewcomerRankUnlocked())
                {
                    DoSignUp(floor);
                }
                break;

            case eNewcomerRankState.Active:
                SyncActiveState();
                break;

            default:
                UnregisterLevelEvent();
                break;
        }
    }

    private static void DoSignUp(int floor)
    {
        UnityEngine.Debug.Log($"[NewcomerRank] 到达解锁楼层{floor}，触发报名");
        // Both success and result 4100, which the code logs as a duplicate sign-up, set Active,
        // and that also hooks the cache events through the setter. Other results leave the state
        // unchanged with no retry until the next level event or state check.
        NewComerRankDao.SignUpNewComerRank(floor, (result) =>
        {
            if (result == 0)
            {
                UnityEngine.Debug.Log($"[NewcomerRank] 报名成功，当前楼层={floor}");
                rwState = eNewcomerRankState.Active;
            }
            else if (result == 4100)
            {
                UnityEngine.Debug.Log($"[NewcomerRank] 重复报名，已设为Active状态");
                rwState = eNewcomerRankState.Active;
            }
            else
            {
                UnityEngine.Debug.LogError($"[NewcomerRank] 报名失败，result={result}");
            }
        });
    }

    private static void DoReportScore(int floor)
    {
        UnityEngine.Debug.Log($"[NewcomerRank] 到达新楼层{floor}，上报分数");
        NewComerRankDao.SetNewComerRankScore(floor);
    }

    private static void UnregisterLevelEvent()
    {
        JalmeDex.Game_SaveLoad.onNewLevelReach -= OnNewLevelReach;
    }

    private static bool CheckUnlock()
    {
        if (!JalmeDex.Check.isNewcomerRankUnlocked()) return false;
        rwState = eNewcomerRankState.Active;
        return true;
    }

    /// <summary>
    /// A first-time None state becomes Expired if the unlock check already passes, and both the
    /// state switch and level events leave Expired alone. Otherwise it becomes Lock, waiting for
    /// the unlock.
    /// </summary>
    private static void CheckInitState()
    {
        rwState = JalmeDex.Check.isNewcomerRankUnlocked() ?
            eNewcomerRankState.Expired :
            eNewcomerRankState.Lock;
    }

    /// <summary>
    /// 界面是否可见（仅Active状态）
    /// </summary>
    public static bool isActive
    {
        get { return rwState == eNewcomerRankState.Active; }
    }

    /// <summary>
    /// 界面是否可见（Active或Showing状态）
    /// </summary>
    public static bool isVisible
    {
        // Showing counts only until the stored end time; missing end ticks make this false even
        // while the state is still Showing.
        get
        {
            if (rwState == eNewcomerRankState.Active)
                return true;
            if (rwState == eNewcomerRankState.Showing)
            {
                long endTicks = JalmeDex.Game_SaveLoad.GetNewcomerRankShowingEndTime();
                return endTicks > 0 && JalmeDex.Game_SaveLoad.rDateNow < new DateTime(endTicks);
            }
            return false;
        }
    }

    public static bool isNeedRefresh
    {
        // Relies on the enum's numeric order: this is true for every state whose value is below
        // Completed.
        get { return (int)rwState < (int)eNewcomerRankState.Completed; }
    }

    public static bool canClaimAward
    {
        get { return rwState == eNewcomerRankState.Completed && !NewComerRankAwardManager.isClaimed; }
    }
}
