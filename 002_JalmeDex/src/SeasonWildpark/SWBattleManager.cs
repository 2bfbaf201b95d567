/*
 * Runs one boss challenge session. Enter checks that the game is not loading, that the boss config
 * exists and that there is a player, records the type and boss id, and teleports the player into
 * the boss level. Exit, RoleDieOver and OtherExit all leave through OnExitFromOther, then change
 * back to a normal level, reopen the wildpark view and pass this GameObject to safeDestory.
 * LoadBossInfo loads the daily challenge count and then the rank data under a screen lock, and
 * upLoadDamage sends damage to two servers in order. Every network step waits each frame on a flag
 * set by its callback, and on failure it offers a retry message box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DataNet;
using JalmeDex;
using SeasonActivity;
using UnityEngine;
using Ex = CommonCode.Ex;

namespace SeasonWildpark
{
    /// <summary>
    /// Per-session values live in instance fields, while _swType and _dicRankList are static, so
    /// they outlive this object after an exit passes its GameObject to safeDestory.
    /// </summary>
    public class SWBattleManager : SingletonUnity<SWBattleManager>
    {
        public bool rRunning => _running;

        public int rBossId => _bossId;

        public eSWType rSWType => _swType;


        /// <summary>
        /// -1 means the daily challenge count has not been fetched; coRefreshSWDailyChallengeCount
        /// asks the server only in that state, and a successful UserDamageRecord in coUpLoadDamage
        /// replaces the value with the server's count.
        /// </summary>
        public int _challengesCount = -1;

        /// <summary>
        /// While true, coLoadRank also fetches the player's own per-type and all-boss damage
        /// records; it is cleared only after both succeed, so later loads skip those two requests.
        /// </summary>
        public bool _isGetRankScore = true;
        /// <summary>
        /// Keyed by the eSWType cast to int; each successful GetBossRank replaces that type's
        /// entry, and a failed one leaves the previous list in place.
        /// </summary>
        public static Dictionary<int, BossRankList> _dicRankList = new Dictionary<int, BossRankList>();

        static eSWType _swType;

        int _bossId;
        bool _running;

        /// <summary>
        /// Returns silently, changing no state, while a level is loading, when SWConfig has no
        /// entry for bossId, or when there is no player.
        /// </summary>
        public void Enter(eSWType swType, int bossId)
        {
            Ex.log(Game_Level.isInLoading(), Color.red);
            if (Game_Level.isInLoading())
            {
                return;
            }

            SWBossInfo bossInfo = SingletonConfig<SWConfig>.instance.GetBossInfo(bossId);
            if (bossInfo == null)
            {
                return;
            }

            Game_Role player = Game_Level.rwInst.rPlayer;
            if (player == null)
            {
                return;
            }
            // Prepares the current scene before teleporting: revive is allowed, monsters are
            // killed and the player's action is stopped. The AI and battle UI calls pass false
            // here, and the completion callback repeats them with true.
            player.isCanRevive = true;
            Game_Role.killAllMon();
            player.actionStop();
            if (player.rAi != null)
            {
                player.rAi.to(false);
            }
            Ex_GameObject.to(Ui_Battle.Inst.gameObject, false);

            Game_ExFunc.timeScaleSet(1);

            // These are set before changeToLevel is called, so rSWType, rBossId and rRunning
            // already hold the new session while the level change runs.
            _swType = swType;
            _bossId = bossId;
            _running = true;
            Game_Level.changeToLevel(bossInfo._level, false, eGame_Level_Change.teleport, nameof(Game_Level_SeasonWildpark), null, () =>
            {
                // The player is looked up again after the level change, rather than reusing the
                // reference taken before it.
                Game_Role plyaer = Game_Level.rwInst.rPlayer;
                if (plyaer != null)
                {
                    if (plyaer.rAi != null)
                    {
                        plyaer.rAi.to(true);
                    }
                    plyaer.isCanRevive = true;
                }
                Ex_GameObject.to(Ui_Battle.Inst.gameObject, true);
                Ui_Battle.Inst.wCanTouch = true;
            }, true);

            Game_ExFunc.sendGa("game", "SeasonWildpark", "enter", _bossId.ToString());
        }

        public void Exit()
        {
            // A missing or dead player makes Exit do nothing; the death path goes through
            // RoleDieOver instead.
            Game_Role player = Game_Level.rwInst.rPlayer;
            if (player == null || !player.rIsAlive)
            {
                return;
            }
            OnExitFromOther(() =>
            {
                player.isCanRevive = true;
                // StopAllCoroutines cancels any rank load or damage upload still running on this
                // manager before DoExit starts.
                StopAllCoroutines();
                StartCoroutine(DoExit(player));
            });
        }

        IEnumerator DoExit(Game_Role player)
        {
            Ex_GameObject.to(Ui_Battle.Inst.gameObject, false);
            // One frame passes after the battle UI is hidden, before guides are hidden and
            // monsters killed.
            yield return null;

            Ui_Guide.hideGuide();
            GameRolesManager.killAllMon();
            // The return level is the last normal level, capped at the play level: with 50 normal
            // levels and rwPlayLevel 12 it is index 12, and with rwPlayLevel 60 it is 49.
            int lastLevelIdx = Vals.Inst.getTotalNormalLevelCount() - 1;
            if (Game_SaveLoad.rwPlayLevel < lastLevelIdx)
            {
                lastLevelIdx = Game_SaveLoad.rwPlayLevel;
            }
            Data_Level lastLevelData = Vals.Inst.getLevelByIndex(lastLevelIdx);
            player.actionStop();
            player.changeAni("");
            if (player.rAi != null)
            {
                player.rAi.to(false);
            }
            // The completion callback uses only the captured player and static UI helpers, not
            // this instance, because safeDestory is called on this GameObject right after the
            // change starts.
            Game_Level.changeToLevel(lastLevelData, true, eGame_Level_Change.teleport, null, null, () =>
            {
                if (player.rAi != null)
                {
                    player.rAi.to(true);
                }
                if (Ui_Battle.hasInst)
                {
                    Ex_GameObject.to(Ui_Battle.Inst.gameObject, true);
                    Ui_Battle.Inst.slowUpdate();
                }
                Game_ExFunc.showCtrlHint();
                Ui_SeasonView.OpenWildpark();
            }, true);
            Ex_GameObject.safeDestory(gameObject);
        }

        /// <summary>
        /// Acts only when the current level is an SAGame_Level. Otherwise _running stays true and
        /// onEnd is not invoked, so Exit and OtherExit then do nothing further.
        /// </summary>
        public void OnExitFromOther(Action onEnd)
        {
            SAGame_Level lv = Game_Level.rwInst as SAGame_Level;
            if (lv)
            {
                _running = false;
                lv.Exit(onEnd);
            }
        }

        public void RoleDieOver()
        {
            PlayerDieExit();
        }

        /// <summary>
        /// Passes 1f and OtherExit to Ex.delayCallAbs, so a death ends through the same return path
        /// as other exits.
        /// </summary>
        public void PlayerDieExit()
        {
            Ex.delayCallAbs(1f, () =>
            {
                OtherExit();
            });
        }

        public void OtherExit()
        {
            OnExitFromOther(delegate ()
            {
                // Resets light, fog and weather on the current level data to "normal" before
                // leaving.
                Game_Level.changeLightFogWeather(Game_Level.rwInst.rData, "normal", "normal", "normal");
                int clearLevel = Game_SaveLoad.rwClearLevel;
                // Unlike DoExit, this always returns to the last normal level. The second
                // changeToLevel argument is backLevel <= clearLevel: with 50 levels (index 49) it
                // is true when rwClearLevel is 49 and false when it is 30.
                int backLevel = Vals.Inst.getTotalNormalLevelCount() - 1;
                Data_Level backLevelData = Vals.Inst.getLevelByIndex(backLevel);
                if (Game_Level.rwInst.rPlayer != null)
                {
                    // Roles are frozen and battle disabled only when a player exists, and the
                    // completion callback undoes this under the same check.
                    ComBattleUtil.FreeRoles();
                    ComBattleUtil.EnableBattle(false);
                }
                Ex_GameObject.to(Ui_Battle.Inst.gameObject, false);
                // The level change starts inside the screen-lock callback, and the lock is
                // released only when the level change completes.
                Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink, "uiFx_arenaLoading", delegate
                {
                    Game_Level.changeToLevel(backLevelData, backLevel <= clearLevel, eGame_Level_Change.blackScreen, null, null, delegate
                    {
                        if (Game_Level.rwInst.rPlayer != null)
                        {
                            ComBattleUtil.UnFreeRoles();
                            ComBattleUtil.EnableBattle(true);
                        }
                        Ex_GameObject.to(Ui_Battle.Inst.gameObject, true);
                        Ui_Battle.Inst.wCanTouch = true;
                        Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink);
                        Ui_SeasonView.OpenWildpark();
                    }, true);
                });
                Ex_GameObject.safeDestory(base.gameObject);
            });
        }

        public void LoadBossInfo(int[] bossId, SeasonWildpark.eSWType type, Action<int> onComplete)
        {
            StartCoroutine(coLoadBossInfo(bossId, type, onComplete));
        }

        /// <summary>
        /// Runs the challenge-count refresh and then the rank load. Both report through onEnd,
        /// which overwrites isLoadSucceed each time. The screen lock is released before every
        /// onComplete call, which gets 1 if either step fails and 0 otherwise.
        /// </summary>
        public IEnumerator coLoadBossInfo(int[] bossId, SeasonWildpark.eSWType type, Action<int> onComplete)
        {
            Game_GlbFunc.screenLock("ui_loading", true, eScreenLock.msgBlink, "uiFx_seasonLoading");
            bool isLoadSucceed = false;
            Action<int> onEnd = (code) =>
            {
                if (code == 0)
                {
                    isLoadSucceed = true;
                }
                else
                {
                    isLoadSucceed = false;
                }
            };
            yield return coRefreshSWDailyChallengeCount(onEnd);
            if (!isLoadSucceed)
            {
                Game_GlbFunc.screenLock("ui_loading", false, eScreenLock.msgBlink);
                onComplete(1);
                yield break;
            }

            //异步加载排行榜数据
            yield return coLoadRank(type, onEnd);
            if (!isLoadSucceed)
            {
                Game_GlbFunc.screenLock("ui_loading", false, eScreenLock.msgBlink);
                onComplete(1);
                yield break;
            }
            Game_GlbFunc.screenLock("ui_loading", false, eScreenLock.msgBlink);
            onComplete(0);

        }

        /// <summary>
        /// Fetches only while _challengesCount is -1 and otherwise reports 0 at once; a failed
        /// fetch leaves it at -1, so the next call asks again. The isWait loop works whether the
        /// callback fires at once or on a later frame.
        /// </summary>
        public IEnumerator coRefreshSWDailyChallengeCount(Action<int> onComplete)
        {
            yield return null;
            bool isWait = true;
            if (_challengesCount == -1)
            {
                HuntingBossDao.getDamageRecordTimes(Game_SaveLoad.rwRoleId_real, (result, Count) =>
                {
                    if (result == 0)
                    {
                        _challengesCount = Count;
                    }
                    isWait = false;
                    onComplete(result);
                });
            }
            else
            {
                isWait = false;
                onComplete(0);
            }
            while (isWait)
            {
                yield return null;
            }

        }

        /// <summary>
        /// Runs up to three server steps in order: the boss rank list for type, then, while
        /// _isGetRankScore is set, the player's own rank for that type and then across all bosses.
        /// Each step has its own loop: on failure a message box offers retry, which repeats only
        /// that step, while the other button ends with onComplete(1).
        /// </summary>
        IEnumerator coLoadRank(SeasonWildpark.eSWType type, Action<int> onComplete)
        {
            bool isFail;
            bool isWait = true;

            while (true)
            {
                isWait = true;
                isFail = false;
                HuntingBossDao.GetBossRank((int)type, Vals_Season.Inst._seasonID, (result, rankList) =>
                {
                    if (result == 0)
                    {
                        _dicRankList[(int)type] = rankList;
                    }
                    else
                    {
                        isFail = true;
                    }
                    isWait = false;
                });
                while (isWait)
                {
                    yield return null;
                }

                if (isFail)
                {
                    bool isReload = false;
                    isWait = true;
                    Game_ExFunc.popMsgBox("error", "tip_account_check_fail", "retry", false, () =>
                    {
                        isReload = true;
                        isWait = false;
                    }, () =>
                    {
                        isWait = false;
                    });
                    while (isWait)
                    {
                        yield return null;
                    }

                    if (isReload)
                    {
                        continue;
                    }
                    onComplete(1);
                    yield break;
                }
                else
                {
                    break;
                }
            }

            if (_isGetRankScore)
            {
                while (true)
                {
                    isWait = true;
                    isFail = false;
                    HuntingBossDao.GetSelfBossRank((int)type, Vals_Season.Inst._seasonID, Game_SaveLoad.rwRoleId_real, (result, rank) =>
                    {
                        if (result == 0)
                        {
                            // Stores the damage from the player's own rank for this type.
                            Game_SaveLoad.SetSWTypeDamageRecord(type, rank.damage);
                        }
                        else
                        {
                            isFail = true;
                        }
                        isWait = false;
                    });
                    while (isWait)
                    {
                        yield return null;
                    }
                    if (isFail)
                    {
                        bool isReload = false;
                        isWait = true;
                        Game_ExFunc.popMsgBox("error", "tip_account_check_fail", "retry", false, () =>
                        {
                            isReload = true;
                            isWait = false;
                        }, () =>
                        {
                            isWait = false;
                        });
                        while (isWait)
                        {
                            yield return null;
                        }
                        if (isReload)
                        {
                            continue;
                        }
                        onComplete(1);
                        yield break;
                    }
                    else
                    {
                        break;
                    }
                }

                while (true)
                {
                    isWait = true;
                    isFail = false;
                    HuntingBossDao.GetSelfAllBossRank(Vals_Season.Inst._seasonID, Game_SaveLoad.rwRoleId_real, (result, rank) =>
                    {
                        if (result == 0)
                        {
                            Game_SaveLoad.SetSWAllDamageRecord(rank.damage);
                        }
                        else
                        {
                            isFail = true;
                        }
                        isWait = false;
                    });
                    while (isWait)
                    {
                        yield return null;
                    }
                    if (isFail)
                    {
                        bool isReload = false;
                        isWait = true;
                        Game_ExFunc.popMsgBox("error", "tip_account_check_fail", "retry", false, () =>
                        {
                            isReload = true;
                            isWait = false;
                        }, () =>
                        {
                            isWait = false;
                        });
                        while (isWait)
                        {
                            yield return null;
                        }
                        if (isReload)
                        {
                            continue;
                        }
                        onComplete(1);
                        yield break;
                    }
                    else
                    {
                        break;
                    }
                }

                // Reached only after both self-rank steps succeeded.
                _isGetRankScore = false;
            }
            onComplete(0);
        }

        /// <summary>
        /// onFinish gets (0, firstDamage) on success or (1, 0) on failure.
        /// </summary>
        public void upLoadDamage(int bossId, int swType, long damage, Action<int, long> onFinish)
        {
            StartCoroutine(coUpLoadDamage(bossId, swType, damage, onFinish));
        }

        /// <summary>
        /// Uploads in two stages. BossDamageRecord is sent the raw damage and returns a BossInfo,
        /// and its firstDamage then goes to UserDamageRecord with the role name and season. A retry
        /// in the first stage repeats only that call. A retry in the second stage continues the
        /// outer loop, so BossDamageRecord runs again before UserDamageRecord.
        /// </summary>
        IEnumerator coUpLoadDamage(int bossId, int swType, long damage, Action<int, long> onFinish)
        {
            BossInfo mBossInfo;
            bool isFail;
            bool isWait;
            Game_GlbFunc.screenLock("tip_synchronizationServer", true, eScreenLock.msgNotBlink);
            while (true)
            {
                while (true)
                {
                    isWait = true;
                    isFail = false;
                    // Reset on every attempt; the second stage runs only after a successful first
                    // call has stored a BossInfo here.
                    mBossInfo = null;
                    GangNetDao.BossDamageRecord(bossId, Game_SaveLoad.rwRoleId_real, damage, (result, bossInfo) =>
                    {
                        if (result == 0)
                        {
                            mBossInfo = bossInfo;
                        }
                        else
                        {
                            isFail = true;
                        }
                        isWait = false;
                    });
                    while (isWait)
                    {
                        yield return null;
                    }
                    if (isFail)
                    {
                        bool isReload = false;
                        isWait = true;
                        Game_ExFunc.popMsgBox("error", "error_msgBox_msg_syncTimeFailed", "retry", false, () =>
                        {
                            isReload = true;
                            isWait = false;
                        }, () =>
                        {
                            isWait = false;
                        });
                        while (isWait)
                        {
                            yield return null;
                        }
                        if (isReload)
                        {
                            continue;
                        }
                        Game_GlbFunc.screenLock("tip_synchronizationServer", false, eScreenLock.msgBlink);
                        // After the unlock, waits one second by real time, unaffected by
                        // timeScale, before reporting.
                        yield return new WaitForSecondsRealtime(1);
                        onFinish(1, 0);
                        yield break;
                    }
                    else
                    {
                        break;
                    }
                }

                isWait = true;
                isFail = false;
                HuntingBossDao.UserDamageRecord(bossId, swType, Game_SaveLoad.rwRoleId_real, mBossInfo.firstDamage, Game_SaveLoad.rwRoleName, Vals_Season.Inst._seasonID, (result, challengesCount) =>
                {
                    if (result == 0)
                    {
                        // A successful record replaces the cached daily challenge count with the
                        // server's value.
                        _challengesCount = challengesCount;
                    }
                    else
                    {
                        isFail = true;
                    }
                    isWait = false;
                });
                while (isWait)
                {
                    yield return null;
                }
                if (isFail)
                {
                    bool isReload = false;
                    isWait = true;
                    Game_ExFunc.popMsgBox("error", "error_msgBox_msg_syncTimeFailed", "retry", false, () =>
                    {
                        isReload = true;
                        isWait = false;
                    }, () =>
                    {
                        isWait = false;
                    });
                    while (isWait)
                    {
                        yield return null;
                    }
                    if (isReload)
                    {
                        continue;
                    }
                    Game_GlbFunc.screenLock("tip_synchronizationServer", false, eScreenLock.msgBlink, "", null);
                    yield return new WaitForSecondsRealtime(1);
                    onFinish(1, 0);
                    yield break;
                }
                else
                {
                    break;
                }
            }
            Game_GlbFunc.screenLock("tip_synchronizationServer", false, eScreenLock.msgBlink, "", null);
            yield return new WaitForSecondsRealtime(1);
            // Success reports the server's firstDamage, which need not equal the damage passed in.
            onFinish(0, mBossInfo.firstDamage);
        }

    }
}
