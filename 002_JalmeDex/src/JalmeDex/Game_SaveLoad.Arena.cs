/*
 * Caches two rank lists in memory only. Each assignment starts a coroutine on Inst that drops that
 * cache after six real-time minutes, so a later read gets null and a fresh list has to be
 * assigned. The file also holds the role info shown for the selected slot and cleanLocalSave,
 * which drops these caches and ids and stops every coroutine running on Inst.
 */
using JalmeDex;
using System.Collections;
using System.Collections.Generic;
using DataNet;

namespace JalmeDex {
public static partial class Game_SaveLoad {
    static List<GlobalRankUserEntity> _seasonRankList;

    public static List<GlobalRankUserEntity> rwSeasonRankLikst {
        get { return _seasonRankList; }
        set {
            _seasonRankList = value;
            Inst.StartCoroutine(coRefreshSeasonRank(true));
        }
    }

    static List<GlobalRankUserEntity> _seasonRaceRankList;
    public static List<GlobalRankUserEntity> rwSeasonRaceRankLikst
    {
        get { return _seasonRaceRankList; }
        set
        {
            _seasonRaceRankList = value;
            Inst.StartCoroutine(coRefreshSeasonRank(false));
        }
    }

    static IEnumerator coRefreshSeasonRank(bool isSeaonRank) {
        // 60 * 6 = 360 seconds, measured in real time so that timeScale changes do not stretch the
        // wait.
        yield return new UnityEngine.WaitForSecondsRealtime(60 * 6);
        if (isSeaonRank) {
            _seasonRankList = null;
        }
        else {
            _seasonRaceRankList = null;
        }
        UnityEngine.Debug.Log("赛季排行缓存清除.");
    }


    /// <summary>
    /// 缓存ui选择角色时显示的角色信息
    /// </summary>
    public static DataNet.UserInfoEntity rCurSlotRoleInfo {
        get { return _curSlotRoleInfo; }
    }
    public static DataNet.UserInfoEntity wCurSlotRoleInfo {
        set { _curSlotRoleInfo = value; }
    }

    /// <summary>
    /// 清除本地存档，重新登录。（和Global排一样）。
    /// 但内部存档并没有直接修改。
    /// </summary>
    public static void cleanLocalSave() {
        _seasonRaceRankList = null;
        _seasonRankList = null;
        NewComerRankCache.ClearAll();
        rwGameClientId = null;
        rwThirdId = null;
        // Also cancels any pending cache-clearing timers, along with every other coroutine started
        // on Inst.
        Inst.StopAllCoroutines();
    }
}
}
