/*
 * Runs the season arena and endless-tower sessions. Begin resets the session state, stops the
 * player and hands control to the endless or trial handler for the chosen mode. Exit and
 * PlayerDieExit end the session, move the player back to a normal level and reopen the season race
 * view. The static running flag, mode, difficulty and dead flag are shared with the handlers, and
 * the revive event is subscribed only between Begin and an exit. Death goes through
 * ShowDieReviveCanvas to the matching handler, which then calls ReviveRole or PlayerDieExit. Rank
 * saving and rank-reward checks run as coroutines on this singleton, checking callback flags each
 * frame.
 */
using System.Collections;
using CommonCode;
using DataNet;
using static SCompet.SCData;
using Season2;
using JalmeDex;
using UnityEngine;

namespace SCompet
{
    /// <summary>
    /// <para>竞技场/无尽塔 基础逻辑</para>
    /// <para>负责开始/结束/死亡/复活等</para>
    /// </summary>
    public class SCBattleManager : ASingleton<SCBattleManager>
    {
        /// <summary>
        /// Set by Begin and cleared by every exit path and by OnDestroy; the revive callback
        /// ignores events while it is false.
        /// </summary>
        public static bool running { get; private set; }

        /// <summary>
        /// Static so the handlers can read the current mode and difficulty without a reference;
        /// nothing here resets them on exit, so they keep their last values.
        /// </summary>
        public static SCGameMode gameMode { get; private set; }
        public static SCDifficultyMode difficultyMode { get; private set; }

        /// <summary>
        /// Only the endless (RogueLike) mode reports a special killed UI; every other mode returns
        /// false.
        /// </summary>
        public static bool HasSpecialKilledUI()
        {
            return gameMode == SCGameMode.RogueLike;
        }


        #region UnityMethods
        /// <summary>
        /// Renames and hides the singleton's GameObject; SCEndlessBHandler is added as a component
        /// to this same object.
        /// </summary>
        private void Awake()
        {
            gameObject.name = "SCBattleManager";
            gameObject.hideFlags = HideFlags.HideInHierarchy;
        }

        /// <summary>
        /// Unsubscribing here keeps the static event from calling back into a destroyed instance.
        /// </summary>
        private void OnDestroy()
        {
            running = false;
            Game_Event.onPlayerReviveCallBack -= onPlayerReviveCallBack;
        }
        #endregion

        // 死亡并自动退出
        private static bool _playerDead;

        /// <summary>
        /// True after a declined revive during a running session or after any exit through
        /// OnExitFromOther; only Begin resets it.
        /// </summary>
        public static bool IsPlayerDead()
        {
            return _playerDead;
        }

        // 复活
        public static void ReviveRole(Game_Role target)
        {
            // The skill UI, when one exists, is told about the revive before the role is reset.
            if (Glb<Ui_Battle_Skills>.hasInst)
            {
                Glb<Ui_Battle_Skills>.Inst.ReviveStopSkill();
            }

            // The role reappears at the nearest standable map position to where it was killed, not
            // at the exact kill point.
            var targetStandPos = target.killPos;
            var pos = Game_ExFunc.getStandPosInNearMap(targetStandPos);
            target.transform.position = pos;
            target.revive(eLayer.team_0);
            target.rAni.Initialize(true);
            // Equipment is first cleared with an empty six-slot array and then re-applied from the
            // save, so the revived role's gear matches the saved loadout.
            target.setEquips(new object[6], true);
            target.setEquips(Game_SaveLoad.rEquips, true);
            target.instCdAllSkills();
            // Perks are applied twice from the same saved list, once with the second argument
            // false and once with it true.
            target.setPerks(Game_SaveLoad.getPerks(false), false, null, null, false);
            target.setPerks(Game_SaveLoad.getPerks(false), true, null, null, false);
            target.refreshRtSkin();
            var fData = target.getFData(false);
            // 保留无伤怒气
            JalmeDex.Ex.setProp(fData, eRolePropType.rtAngry, JalmeDex.Ex.getProp(fData, eRolePropType.angry, target), false);
            var lightMgr = Glb<Game_LightMgr>.Inst;
            // The light manager is pointed at the revived role's transform so it follows the role
            // again.
            lightMgr.rwChaseTrans = target.transform;
            Game_ExFunc.refreshEquipNeedExp();

            // 复活特效
            var fx = Object.Instantiate(ResLoader.Load<GameObject>(string.Format("pfb/fx/{0}", "fx_buff_fuhuo")));
            fx.transform.position = target.rTrans.position;

            // 复活加buff
            var reviveBuff = ResLoader.Load<GameObject>("pfb/buff/buff_revive");
            target.addBuff(reviveBuff, target);

            // 以下人物复活一定要最后做
            target.rwWaitRevive = false;
            Game_Level.rwInst.addLevelBuff(target);
        }

        /// <summary>
        /// Dispatches on gameMode: RogueLike goes to the endless handler, and every other mode, not
        /// only Trial, goes to the trial handler.
        /// </summary>
        public static void ShowDieReviveCanvas(Game_Role caster, Game_Role target, float oriDamage = 0, eDamageType damageType = eDamageType.anyType, System.Action<bool> cbFun = null)
        {
            if (gameMode == SCGameMode.RogueLike)
            {
                SCEndlessBHandler.instance.ShowDieReviveCanvas(caster, target, oriDamage, damageType, cbFun);
                return;
            }
            else
            {
                SCTrial.SCTrialBHandler.instance.ShowDieReviveCanvas(caster, target, oriDamage, damageType, cbFun);
                return;
            }
        }

        /// <summary>
        /// Only a false value during a running session marks the player dead; a true value never
        /// clears the flag.
        /// </summary>
        private void onPlayerReviveCallBack(bool value)
        {
            if (!running) return;
            if (!value)
            {
                _playerDead = true;
            }
        }

        /// <summary>
        /// Marks the player dead and ends the session without changing level; the current level
        /// must be an ASCGame_Level, since the as-cast result is used without a null check.
        /// </summary>
        public void OnExitFromOther()
        {
            _playerDead = true;
            running = false;
            Game_Event.onPlayerReviveCallBack -= onPlayerReviveCallBack;

            (Game_Level.rwInst as ASCGame_Level).Exit();
        }

        /// <summary>
        /// Used as the confirm action of the killed canvas. After ending the session it restores
        /// the level's light, fog and weather, hides the battle UI and changes to the last normal
        /// level behind a screen lock.
        /// </summary>
        public void PlayerDieExit()
        {
            OnExitFromOther();

            Game_Level.changeLightFogWeather(Game_Level.rwInst.rData);

            var clearLevel = Game_SaveLoad.rwClearLevel;
            // Index of the last normal level: with 20 normal levels this is 19. The second
            // argument to changeToLevel is true only when that index is at or below the cleared
            // level.
            var backLevel = Vals.Inst.getTotalNormalLevelCount() - 1;
            var backLevelData = Vals.Inst.getLevelByIndex(backLevel);
            Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, false);

            Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink, "uiFx_arenaLoading", () =>
            {
                Game_Level.changeToLevel(backLevelData, backLevel <= clearLevel, eGame_Level_Change.blackScreen, null, null,
                    () =>
                    {
                        // Once the level has loaded, the battle UI is shown and made touchable
                        // again and the lock is lifted before the season race view opens.
                        Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);
                        Glb<Ui_Battle>.Inst.wCanTouch = true;
                        Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink);

                        Ui_SeasonView.OpenSeasonRace();
                    });
            });
        }

        public void Begin(SCGameMode mode, SCDifficultyMode difMode = SCDifficultyMode.Normal)
        {
            // The dead flag and cached server score are reset before any early return, so they are
            // cleared even when the level is still loading.
            _playerDead = false;
            _serverScore = -1;
            if (NetSeasonRace.rInst.rCurCompet != null)
            {
                Data.JoinCompet(NetSeasonRace.rInst.rCurCompet.id, NetSeasonRace.rInst.rCurCompet.mode);
            }

            Data.lastDifMod = difMode;
            CommonCode.Ex.log(Game_Level.isInLoading());
            // While a level is loading nothing else starts: running stays false and no handler
            // begins.
            if (Game_Level.isInLoading()) return;

            var player = Game_Level.rwInst.rPlayer;
            if (player == null)
                return;

            // Monsters are cleared, and the player, its AI and the battle UI are stopped before
            // the handler changes level; the handler's level-change callback turns AI and UI back
            // on.
            Game_Role.killAllMon();
            player.actionStop();
            if (player.rAi != null)
                player.rAi.to(false);

            Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, false);
            Game_ExFunc.timeScaleSet(1);

            gameMode = mode;
            difficultyMode = difMode;
            running = true;
            // Removing the handler before adding it keeps a single subscription even when Begin
            // runs twice without an exit.
            Game_Event.onPlayerReviveCallBack -= onPlayerReviveCallBack;
            Game_Event.onPlayerReviveCallBack += onPlayerReviveCallBack;
            // A mode other than RogueLike or Trial starts no handler but still leaves running
            // true.
            switch (mode)
            {
                case SCGameMode.RogueLike:
                    SCEndlessBHandler.instance.Begin();
                    break;
                case SCGameMode.Trial:
                    SCTrial.SCTrialBHandler.instance.Begin();
                    break;
            }

            // Sends an analytics event labelled with the mode and a server-name plus role-id
            // string.
            Game_ExFunc.sendGa("game", "seasonRace", mode.ToString(), Ex_DataNetOp.getServerName() + "_" + Game_SaveLoad.rwRoleId);
        }

        /// <summary>
        /// Ends the session normally. The level script's Exit runs only when the current level is
        /// an ASCGame_Level, and the trip back starts only for a living player.
        /// </summary>
        public void Exit()
        {
            running = false;
            Game_Event.onPlayerReviveCallBack -= onPlayerReviveCallBack;
            GameRolesManager.killAllMon();

            var levelComponent = Game_Level.rwInst as ASCGame_Level;
            if (levelComponent != null) levelComponent.Exit();

            var player = Game_Level.rwInst.rPlayer;
            if (player == null || !player.rIsAlive) return;
            player.isCanRevive = true;
            // Stopping every coroutine on this manager keeps two exit sequences from running at
            // once.
            StopAllCoroutines();
            StartCoroutine(DoExit());
        }

        IEnumerator DoExit()
        {
            // The battle UI is hidden and the code waits one frame before clearing the guide and
            // monsters.
            Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, false);

            yield return null;
            Ui_Guide.hideGuide();
            GameRolesManager.killAllMon();

            // Returns to the play level, capped at the last normal level: with 20 normal levels,
            // rwPlayLevel 7 gives 7 and rwPlayLevel 25 gives 19.
            var backLevel = Vals.Inst.getTotalNormalLevelCount() - 1;
            if (Game_SaveLoad.rwPlayLevel < backLevel) backLevel = Game_SaveLoad.rwPlayLevel;
            var backLevelData = Vals.Inst.getLevelByIndex(backLevel);
            // Roles, battle and input stay frozen during the teleport and are restored in reverse
            // order one frame after it finishes.
            ComBattleUtil.FreeRoles();
            ComBattleUtil.EnableBattle(false);
            UIEventSystem.EnableInput = false;

            yield return DoChangeLevel(backLevelData, true);

            yield return null;
            UIEventSystem.EnableInput = true;
            ComBattleUtil.EnableBattle(true);
            ComBattleUtil.UnFreeRoles();
            if (Glb<Ui_Battle>.hasInst)
            {
                Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);
                Glb<Ui_Battle>.Inst.slowUpdate();
            }
            Game_ExFunc.showCtrlHint(null);

            Ui_SeasonView.OpenSeasonRace();
        }

        /// <summary>
        /// Starts a teleport level change, passing the mode through, and yields each frame until
        /// the completion callback clears the flag; that callback also turns the player's AI and
        /// the battle UI back on.
        /// </summary>
        IEnumerator DoChangeLevel(Data_Level nextLevelData, bool isInfinite, string mode = null)
        {
            bool wait = true;
            var player = Game_Level.rwInst.rPlayer;
            Game_Level.changeToLevel(nextLevelData, true, eGame_Level_Change.teleport, mode, null, () =>
            {
                wait = false;

                if (player.rAi != null)
                    player.rAi.to(true);
                Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);
            });

            while (wait)
            {
                yield return null;
            }

        }

        /// <summary>
        /// <para>保存排名</para>
        /// 弹窗时保存,确定后调用此方法
        /// </summary>
        public void SaveRank()
        {
            // Normal-difficulty endless runs upload nothing; every other case goes on to
            // DoSaveRank.
            if (gameMode == SCGameMode.RogueLike && difficultyMode == SCDifficultyMode.Normal)
                return;
            StartCoroutine(DoSaveRank());
        }

        /// <summary>
        /// Cached server-side score for this session; the -1 set by Begin means it has not been
        /// fetched yet.
        /// </summary>
        private int _serverScore;

        IEnumerator DoSaveRank()
        {
            var competId = Data.competId;
            var userOrder = Game_SaveLoad.rwNetSaveSlot;

            int score = 0;
            switch (gameMode)
            {
                case SCGameMode.RogueLike:
                    // The endless score is read from the hard-difficulty floor.
                    var data = Data.endlessData.GetDifModeData(SCDifficultyMode.Hard);
                    score = (int)data.floor;
                    break;
                case SCGameMode.Trial:
                    score = Data.trialData.maxFloorRecord;
                    break;
            }

            yield return null;

            // The server score is fetched only while the cache holds no value; later saves in the
            // session reuse it.
            if (_serverScore < 0)
            {
                int tryCount = 0;
                while (true)
                {
                    // tryCount is increased before the check, so at most two requests are made; if
                    // neither succeeds the coroutine ends without uploading.
                    if (++tryCount >= 3)
                    {
                        yield break;
                    }

                    int tempCode = -1;
                    SeasonCompetDao.GetUserRankData(userOrder, competId, (result, data) =>
                    {
                        tempCode = result;
                        if (result == 0)
                        {
                            _serverScore = data.score;
                        }
                    });

                    // The callback stores the result code in tempCode, so this loop waits until
                    // the request answers.
                    while (tempCode < 0)
                    {
                        yield return null;
                    }

                    if (tempCode == 0)
                    {
                        break;
                    }

                    yield return null;
                }
            }

            // Uploads only an improvement: a local score of 12 against a server score of 10 is
            // sent, while 10 against 12 is not. The uploaded score is not written back to
            // _serverScore.
            if (score > _serverScore)
            {
                SeasonCompetDao.SetUserRankData(userOrder, competId, score, Game_SaveLoad.rMainEquipType.ToString(), null);
            }
        }

        private bool _checkingRank;
        private bool _hasChecked;
        /// <summary>
        /// True once a check has finished in this session, or when no joined competition other than
        /// the current one is still without a reward.
        /// </summary>
        public bool hasCheckRankReward
        {
            get
            {
                if (_hasChecked) return true;
                var nowCompetId = -1;
                if (NetSeasonRace.rInst.rCurCompet != null)
                {
                    nowCompetId = NetSeasonRace.rInst.rCurCompet.id;
                }
                var checkCompetId = -1;
                // Scans from the newest joined competition backwards and takes the first one that
                // is neither current nor already rewarded; a found id of 0 or less counts as none.
                for (var i = Data.joinedCompets.Count - 1; i >= 0; i--)
                {
                    var compet = Data.joinedCompets[i];
                    if (compet.id != nowCompetId && !Data.rewardCompets.Contains(compet.id))
                    {
                        checkCompetId = compet.id;
                        break;
                    }
                }

                if (checkCompetId <= 0)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Uses the same scan as hasCheckRankReward. _checkingRank stops a second check from
        /// starting while one runs, and onFinish runs at once when nothing needs checking.
        /// </summary>
        public void CheckGetRankReward(System.Action onFinish = null)
        {
            if (_checkingRank) return;
            var nowCompetId = -1;
            if (NetSeasonRace.rInst.rCurCompet != null)
            {
                nowCompetId = NetSeasonRace.rInst.rCurCompet.id;
            }
            SCompetDomain checkCompet = null;
            for (var i = Data.joinedCompets.Count - 1; i >= 0; i--)
            {
                var compet = Data.joinedCompets[i];
                if (compet.id != nowCompetId && !Data.rewardCompets.Contains(compet.id))
                {
                    checkCompet = compet;
                    break;
                }
            }

            if (checkCompet==null || checkCompet.id <= 0)
            {
                onFinish?.Invoke();
                return;
            }
            _checkingRank = true;
            // The completion callback clears the busy flag and marks the session as checked, which
            // makes hasCheckRankReward true.
            StartCoroutine(DoCheckGetRankReward(checkCompet, () =>
            {
                _checkingRank = false;
                _hasChecked = true;
                onFinish?.Invoke();
            }));
        }

        /// <summary>
        /// Refreshes the competition list first; a reward is fetched only when the chosen
        /// competition is not the current one after the refresh.
        /// </summary>
        IEnumerator DoCheckGetRankReward(SCompetDomain compet, System.Action onFinish)
        {
            bool wait = true;
            StartCoroutine(NetSeasonRace.rInst.GetCompetList(() =>
            {
                wait = false;
            }));
            while (wait)
            {
                yield return null;
            }

            var curCompet = NetSeasonRace.rInst.rCurCompet;
            if (curCompet == null || curCompet.id != compet.id)
            {
                int tryCount = 0;
                // Up to three rank requests are made, and each waits for either the success
                // callback or the error callback.
                while (tryCount++ < 3)
                {
                    int code = -1;
                    int rank = -1;
                    NetSeasonRace.rInst.GetMyRank(compet.id, tempRank =>
                    {
                        rank = tempRank;
                        code = 0;
                    }, eCode => { code = eCode; });
                    while (code < 0)
                    {
                        yield return null;
                    }

                    if (code == 0)
                    {
                        // With a known rank, only the endless mode shows and grants the reward;
                        // DoShowEndlessReward then calls onFinish itself.
                        if (gameMode == SCGameMode.RogueLike)
                        {
                            yield return SCEndlessBHandler.DoShowEndlessReward(compet, rank, onFinish);
                        }
                        yield break;
                    }

                    yield return null;
                }
                // After three failed requests onFinish still runs, but the competition is not
                // marked as rewarded, so a later check picks it again.
                onFinish?.Invoke();
            }
            else
            {
                onFinish?.Invoke();
            }
        }


    }
}
