/*
 * Caches the newcomer leaderboard's top-ten list and the player's own entry for 180 seconds each,
 * keeping the player's score in step with the locally saved level. Each cache has an expiry
 * coroutine hosted on Game_SaveLoad.Inst. Assigning a value restarts its timer and patches in
 * local progress. Once registered on Game_SaveLoad.onNewLevelReach, the level-up handler rewrites
 * the player's score, re-sorts the list and recomputes ranks without a server call. The player is
 * always matched by both role id and server name.
 */
using System.Collections;
using System.Collections.Generic;
using DataNet;
using JalmeDex;
using UnityEngine;

public static class NewComerRankCache
{
    // ===== 缓存过期时长（秒）=====
    private const float EXPIRE_SECONDS = 180f;

    // ===== Top10 排行榜缓存 =====

    private static List<GlobalRankUserEntity> _rankList;
    /// <summary>
    /// Handle of the running expiry timer for _rankList, kept so a new assignment or an
    /// invalidation can stop the old timer before it clears fresh data.
    /// </summary>
    private static Coroutine _rankListCoroutine;

    /// <summary>缓存的 Top10 排行榜数据，过期后自动失效</summary>
    public static List<GlobalRankUserEntity> rankList
    {
        get => _rankList;
        set
        {
            // 停掉之前的过期协程
            if (_rankListCoroutine != null && Game_SaveLoad.Inst != null)
                Game_SaveLoad.Inst.StopCoroutine(_rankListCoroutine);
            _rankListCoroutine = null;

            _rankList = value;
            // 赋非 null 时开始计时，null 时直接清空
            if (value != null)
            {
                // Each non-null assignment starts a full new 180-second window, then raises the
                // player's own score in the list to the local level if it is lower.
                _rankListCoroutine = Game_SaveLoad.Inst.StartCoroutine(CoExpireRankList());
                SyncLocalProgress();
            }
        }
    }

    // ===== 玩家自身排名缓存 =====

    private static GlobalRankUserEntity _selfRank;
    private static Coroutine _selfRankCoroutine;

    /// <summary>缓存的玩家自身排名数据，过期后自动失效</summary>
    public static GlobalRankUserEntity selfRank
    {
        get => _selfRank;
        set
        {
            if (_selfRankCoroutine != null && Game_SaveLoad.Inst != null)
                Game_SaveLoad.Inst.StopCoroutine(_selfRankCoroutine);
            _selfRankCoroutine = null;

            _selfRank = value;
            if (value != null)
            {
                // Same pattern as rankList: a fresh timer, then the stored score is lifted to the
                // local level when the server reported less.
                _selfRankCoroutine = Game_SaveLoad.Inst.StartCoroutine(CoExpireSelfRank());
                SyncSelfProgress();
            }
        }
    }

    /// <summary>
    /// 检查自身排名是否已出现在当前缓存的 Top10 排行榜中
    /// </summary>
    public static bool IsSelfInCachedList()
    {
        if (_rankList == null)
            return false;

        int myUserId = Game_SaveLoad.rwRoleId_real;
        string myServerName = Ex_DataNetOp.getServerName();

        for (int i = 0; i < _rankList.Count; i++)
        {
            if (_rankList[i].userId == myUserId && _rankList[i].serverName == myServerName)
                return true;
        }

        return false;
    }

    // ===== 本地进度同步（新手赛道专用）=====
    // 玩家的新手赛道最终关卡已存在 rwReachLevel，直接读本地数据更新

    /// <summary>
    /// levelup 回调：新手赛道下任何等级提升都同步到缓存
    /// 注册在 Game_SaveLoad.onNewLevelReach 静态事件上。
    /// 更新 selfRank 和 rankList 中自己的 score，无需触发 API 请求。
    /// 始终以本地真实等级（Game_SaveLoad.rwReachLevel）为准，防止作弊者将榜单条目刷高后无法覆盖。
    /// </summary>
    public static void OnLocalLevelUp(int newLevel)
    {
        // 仅在新手赛道激活时响应
        if (!NewcomerRankState.isActive)
            return;

        int myUserId = Game_SaveLoad.rwRoleId_real;
        string myServerName = Ex_DataNetOp.getServerName();
        int myRank = -1;

        // 始终用本地写入的真实等级，而非 levelup 回调参数——防止榜单里已有自己的条目（score 可能被刷高），
        // 导致 newScore > existing.score 恒为 false 而永远无法修正。
        int actualLevel = Game_SaveLoad.rwReachLevel;

        // With no cached list, myRank stays -1 and only selfRank's score is updated below.
        if (_rankList != null)
        {
            GlobalRankUserEntity existing = null;
            for (int i = 0; i < _rankList.Count; i++)
            {
                if (_rankList[i].userId == myUserId && _rankList[i].serverName == myServerName)
                {
                    existing = _rankList[i];
                    break;
                }
            }

            if (existing != null)
            {
                // 榜单里已有自己的条目：直接用真实等级覆盖（无条件更新，防止作弊刷榜残留）
                existing.score = actualLevel;
                // 重新排序并计算新名次
                _rankList.Sort((a, b) => b.score.CompareTo(a.score));
                // After the descending sort, ranks are renumbered from 1. For example, scores 50,
                // 40, 30 with the player's 30 raised to 45 become 50, 45, 40, and the player gets
                // rank 2.
                for (int i = 0; i < _rankList.Count; i++)
                {
                    _rankList[i].rank = i + 1;
                    if (_rankList[i] == existing)
                        myRank = i + 1;
                }
            }
            else
            {
                // 条目不存在：仅当真实等级 >= 榜尾分数时才插入
                int bottomScore = _rankList.Count > 0 ? _rankList[_rankList.Count - 1].score : 0;
                // A tie with the last entry still inserts. On an empty list the bottom score is 0,
                // so any non-negative level enters. On a full list whose last score is 20, level
                // 20 is added and the list is cut back to ten.
                if (actualLevel >= bottomScore)
                {
                    GlobalRankUserEntity newEntry = new GlobalRankUserEntity();
                    newEntry.userId = myUserId;
                    newEntry.serverName = myServerName;
                    newEntry.userName = Game_SaveLoad.rwRoleName;
                    newEntry.score = actualLevel;
                    _rankList.Add(newEntry);

                    _rankList.Sort((a, b) => b.score.CompareTo(a.score));

                    // List.Sort is not stable, so among equal scores the new entry can sort last
                    // and be the one removed; myRank then stays -1.
                    while (_rankList.Count > 10)
                        _rankList.RemoveAt(_rankList.Count - 1);

                    for (int i = 0; i < _rankList.Count; i++)
                    {
                        _rankList[i].rank = i + 1;
                        if (_rankList[i] == newEntry)
                            myRank = i + 1;
                    }
                }
            }
        }

        // 同步更新 selfRank
        if (_selfRank != null)
        {
            _selfRank.score = actualLevel;
            // An existing selfRank always takes the local level, but its rank changes only when
            // the list yielded a position.
            if (myRank > 0)
                _selfRank.rank = myRank;
        }
        else if (myRank > 0)
        {
            // 首次创建 selfRank
            _selfRank = new GlobalRankUserEntity
            {
                userId = myUserId,
                serverName = myServerName,
                userName = Game_SaveLoad.rwRoleName,
                score = actualLevel,
                rank = myRank
            };
            // A selfRank created here gets the same 180-second expiry as one set through the
            // setter. It skips SyncSelfProgress because its score is already the local level.
            _selfRankCoroutine = Game_SaveLoad.Inst.StartCoroutine(CoExpireSelfRank());
        }
    }

    /// <summary>
    /// 丢弃所有缓存并注销事件
    /// </summary>
    public static void ClearAll()
    {
        InvalidateData();
        UnregisterEvents();
    }

    /// <summary>
    /// 清除数据缓存（不影响事件注册）
    /// </summary>
    public static void InvalidateData()
    {
        // 停掉计时协程
        if (_rankListCoroutine != null)
        {
            // Timers are stopped only while the host object exists; the handles and cached data
            // are cleared either way.
            if (Game_SaveLoad.Inst != null)
                Game_SaveLoad.Inst.StopCoroutine(_rankListCoroutine);
            _rankListCoroutine = null;
        }
        _rankList = null;

        if (_selfRankCoroutine != null)
        {
            if (Game_SaveLoad.Inst != null)
                Game_SaveLoad.Inst.StopCoroutine(_selfRankCoroutine);
            _selfRankCoroutine = null;
        }
        _selfRank = null;
    }

    // ===== 事件注册 =====

    public static void RegisterEvents()
    {
        // 先无论如何清掉旧订阅，防止重复注册
        Game_SaveLoad.onNewLevelReach -= OnLocalLevelUp;

        // 仅在新手赛道激活时注册
        if (!NewcomerRankState.isActive)
            return;
        // Removing a handler that was never added is a no-op for C# events. Any number of calls
        // therefore leaves at most one subscription, and none while the newcomer track is
        // inactive.
        Game_SaveLoad.onNewLevelReach += OnLocalLevelUp;
    }

    public static void UnregisterEvents()
    {
        Game_SaveLoad.onNewLevelReach -= OnLocalLevelUp;
    }

    // ===== 私有缓存过期协程 =====

    private static IEnumerator CoExpireRankList()
    {
        // A realtime wait, so the 180 seconds run even when Time.timeScale is 0 or slowed.
        yield return new WaitForSecondsRealtime(EXPIRE_SECONDS);
        // Clearing the handle after expiry keeps a later setter or InvalidateData from stopping a
        // coroutine that has already finished.
        _rankList = null;
        _rankListCoroutine = null;
    }

    private static IEnumerator CoExpireSelfRank()
    {
        yield return new WaitForSecondsRealtime(EXPIRE_SECONDS);
        _selfRank = null;
        _selfRankCoroutine = null;
    }

    // ===== 本地进度同步 =====

    /// <summary>
    /// 根据本地存档的玩家当前等级，更新 rankList 中自己的 score 值并重新排序。
    /// 在 rankList 被赋值时调用，使排行榜显示玩家真实进度。
    /// </summary>
    private static void SyncLocalProgress()
    {
        if (_rankList == null) return;
        // 仅在新手赛道激活时同步
        if (!NewcomerRankState.isActive)
            return;

        int myUserId = Game_SaveLoad.rwRoleId_real;
        string myServerName = Ex_DataNetOp.getServerName();
        int localLevel = Game_SaveLoad.rwReachLevel;

        GlobalRankUserEntity myEntry = null;
        for (int i = 0; i < _rankList.Count; i++)
        {
            if (_rankList[i].userId == myUserId && _rankList[i].serverName == myServerName)
            {
                myEntry = _rankList[i];
                break;
            }
        }

        // Unlike OnLocalLevelUp, this only raises an existing score and never inserts a missing
        // entry. A player absent from the server's top ten stays absent until a level-up.
        if (myEntry != null && localLevel > myEntry.score)
        {
            myEntry.score = localLevel;
            // 重新按 score 降序排列并更新 rank 字段
            _rankList.Sort((a, b) => b.score.CompareTo(a.score));
            for (int i = 0; i < _rankList.Count; i++)
                _rankList[i].rank = i + 1;
        }
    }

    /// <summary>
    /// 根据本地玩家等级同步 selfRank.score（防止返回的数据比本地进度低）
    /// </summary>
    private static void SyncSelfProgress()
    {
        if (_selfRank == null)
            return;
        // 仅在新手赛道激活时同步
        if (!NewcomerRankState.isActive)
            return;

        int localLevel = Game_SaveLoad.rwReachLevel;
        // Only a higher local level changes anything. The rank is then copied from the player's
        // row in the cached list, so it keeps the server rank when the player is not listed.
        if (localLevel > _selfRank.score)
        {
            _selfRank.score = localLevel;

            // 如果 rankList 也有缓存，同步联动
            if (_rankList != null)
            {
                int myUserId = Game_SaveLoad.rwRoleId_real;
                string myServerName = Ex_DataNetOp.getServerName();
                for (int i = 0; i < _rankList.Count; i++)
                {
                    if (_rankList[i].userId == myUserId && _rankList[i].serverName == myServerName)
                    {
                        _selfRank.rank = _rankList[i].rank;
                        break;
                    }
                }
            }
        }
    }
}
