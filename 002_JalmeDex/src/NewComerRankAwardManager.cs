/*
 * Grants the one-time newcomer leaderboard reward. A claim checks the saved claimed flag first. It
 * then uses the saved final rank, or asks the server when none is saved. The rank picks a band
 * from the config asset, that band's items are added, and the claimed flag and finished state are
 * written so later claims stop early. CheckAndShowAward wraps the claim in a coroutine and opens
 * the award window when items were granted.
 */
using System.Collections;
using DataNet;
using Season2;
using JalmeDex;
using UnityEngine;

public static class NewComerRankAwardManager
{
    private static NewComerRankAwardConfig _config;

    private static NewComerRankAwardConfig Config
    {
        get
        {
            // Loaded from resources on first access and kept; if the load yields null, the next
            // access tries again.
            if (_config == null)
                _config = CommonCode.ResLoader.Load<NewComerRankAwardConfig>("NewComerRankAwardConfig");
            return _config;
        }
    }

    // ===== 状态查询 =====

    public static bool isClaimed => Game_SaveLoad.GetNewcomerRankAwardClaimed();

    /// <summary>最终排名是否有奖牌</summary>
    public static bool hasMedal
    {
        get
        {
            int rank = Game_SaveLoad.GetNewcomerRankFinalRank();
            // 排名 <= 0 视为未上榜（未知），无勋章
            if (rank <= 0 || Config == null)
                return false;
            var entry = Config.GetEntryByRank(rank);
            return entry != null && entry.HasMedal;
        }
    }

    /// <summary>最终排名</summary>
    public static int finalRank => Game_SaveLoad.GetNewcomerRankFinalRank();

    // ===== 发奖 =====

    /// <summary>
    /// 尝试领取新手赛道排行榜奖励（发奖逻辑，不含 UI）
    /// onFinish(success, rank, entry)
    /// </summary>
    public static void TryClaimAward(System.Action<bool, int, NewComerRankAwardEntry> onFinish)
    {
        if (isClaimed)
        {
            Debug.Log("[NewcomerRankAward] 已领取过奖励");
            onFinish?.Invoke(false, 0, null);
            return;
        }

        if (Config == null)
        {
            Debug.LogError("[NewcomerRankAward] 奖励配置未找到");
            onFinish?.Invoke(false, 0, null);
            return;
        }

        // A positive saved rank came from an earlier successful query, so the reward is granted
        // without another request.
        int rank = finalRank;
        if (rank > 0)
        {
            // 已缓存排名，直接发奖
            ClaimWithRank(rank, onFinish);
            return;
        }

        // 本地没有缓存排名，通过接口查询
        NewComerRankDao.GetMyNewComerRank((rankResult, selfEntity) =>
        {
            if (rankResult != 0)
            {
                // 查询失败 → 不标记已领取，下次再查
                Debug.Log($"[NewcomerRankAward] 查询排名失败: result={rankResult}");
                onFinish?.Invoke(false, 0, null);
                return;
            }

            if (rankResult != 0 || selfEntity == null || selfEntity.rank <= 0)
            {
                // 未上榜 → 视为未知排名，不发奖，标记已领取
                Debug.Log($"[NewcomerRankAward] 未上榜或查询失败: result={rankResult}");
                Game_SaveLoad.SetNewcomerRankFinalRank(0);
                Game_SaveLoad.SetNewcomerRankAwardClaimed(true);
                NewcomerRankState.rwState = eNewcomerRankState.Finished;
                onFinish?.Invoke(false, 0, null);
                return;
            }

            int apiRank = selfEntity.rank;
            // The rank is saved before granting, so hasMedal and later reads of finalRank see it.
            Game_SaveLoad.SetNewcomerRankFinalRank(apiRank);
            ClaimWithRank(apiRank, onFinish);
        });
    }

    private static void ClaimWithRank(int rank, System.Action<bool, int, NewComerRankAwardEntry> onFinish)
    {
        // When no band covers the rank, the reward is still marked claimed and the state finished,
        // and the callback gets the rank with no entry. For example, rank 120 with a largest
        // rankMax of 100 ends here.
        var entry = Config.GetEntryByRank(rank);
        if (entry == null)
        {
            Debug.Log($"[NewcomerRankAward] 排名{rank}无对应奖励档位");
            Game_SaveLoad.SetNewcomerRankAwardClaimed(true);
            NewcomerRankState.rwState = eNewcomerRankState.Finished;
            onFinish?.Invoke(false, rank, null);
            return;
        }

        // Items are granted before the claimed flag is set and the save is written, and success is
        // reported only after both.
        GrantReward(entry);
        Game_SaveLoad.SetNewcomerRankAwardClaimed(true);
        NewcomerRankState.rwState = eNewcomerRankState.Finished;
        Game_SaveLoad.save();

        Debug.Log($"[NewcomerRankAward] 发奖成功: 排名={rank}, rewards={entry.rewards?.Length ?? 0}项");
        onFinish?.Invoke(true, rank, entry);
    }

    private static void GrantReward(NewComerRankAwardEntry entry)
    {
        if (entry.rewards == null) return;
        for (int i = 0; i < entry.rewards.Length; i++)
        {
            var item = entry.rewards[i];
            // Gem amounts are first reported to Ex_CheatCheck under the tag newcomerRankAward.
            // Every item, gems included, then goes through Game_CompositeItem.AddItem.
            if (item.rwType == Game_CompositeItem.eCompositeItem.gem && item.num > 0)
            {
                Ex_CheatCheck.Inst.legalAddSource(eCheckType.gem, item.num, "newcomerRankAward");
            }
            Game_CompositeItem.AddItem(item);
        }
    }

    // ===== 运行时检查 =====

    public static IEnumerator CheckAndShowAward()
    {
        // 未完成或已领取，直接返回
        if (NewcomerRankState.rwState != eNewcomerRankState.Completed || isClaimed)
            yield break;

        // 发奖
        bool waiting = true;
        bool success = false;
        int rank = 0;
        NewComerRankAwardEntry awardEntry = null;

        // The callback may run at once when a rank is cached, or later when the server answers.
        // The loop below yields one frame at a time until it has run.
        TryClaimAward((s, r, e) =>
        {
            success = s;
            rank = r;
            awardEntry = e;
            waiting = false;
        });

        while (waiting)
            yield return null;

        // The window opens only for a successful claim whose band has at least one item; failures
        // and empty bands end the coroutine quietly.
        if (!success || awardEntry == null || awardEntry.rewards == null || awardEntry.rewards.Length == 0)
            yield break;

        // 展示发奖 UI
        Debug.Log($"[NewcomerRankAward] 展示发奖UI: 排名={rank}");

        bool isShowing = true;
        // The localized title is a format string that receives the rank as its first argument.
        string titleStr = string.Format(CommonCode.Ex.local("ui_newcomer_rank_getRewardTitile"), rank);
        AComCanvas<Ui_AwardWindow>.instance.Show(awardEntry.rewards, Ui_AwardWindow.eAwardLayer.high,
            () => isShowing = false, titleStr);

        // Keeps the coroutine alive until the window's close callback clears the flag, so a caller
        // yielding on it resumes after the award is dismissed.
        while (isShowing)
            yield return null;
    }
}
