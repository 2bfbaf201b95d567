/*
 * Runs a season activity battle session as a Unity singleton. EnterMode clears the current battle,
 * records the chosen mode, difficulty and role prefab id, and lets that mode's config load its
 * level. Exit (reached from the exit button) and PlayerDieExit (reached when the player role dies)
 * both leave through the current SAGame_Level, then change back to a normal level and reopen the
 * activity UI. The static running flag is raised in EnterMode and cleared in OnDestroy, and both
 * exit paths end by passing this object's gameObject to Ex_GameObject.safeDestory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using UnityEngine;
using Ex = CommonCode.Ex;

namespace SeasonActivity
{
    public class SABattleManager : SingletonUnity<SABattleManager>
    {
        eSAGameMode _gameMode;
        eSADifficultyMode _difficultyMode;
        /// <summary>
        /// Static, so it can be read through rRunning without touching Instance; it stays true from
        /// EnterMode until this component's OnDestroy runs.
        /// </summary>
        static bool _running;

        List<SALvInfoMonData> _monData;
        /// <summary>
        /// Public and written from outside; SAMarksmanBattleUI.BtnExInfo passes it to
        /// SALvInfoCanvas to list the level's monsters.
        /// </summary>
        public List<SALvInfoMonData> rwMonData;

        public eSAGameMode rGameMode
        {
            get
            {
                return _gameMode;
            }
        }

        public eSADifficultyMode rDifficultyMode
        {
            get
            {
                return _difficultyMode;
            }
        }

        public string rRolePrefabId
        {
            get
            {
                return _rolePrefabId;
            }
        }

        public static bool rRunning
        {
            get
            {
                return _running;
            }
        }
        
        /// <summary>
        /// Returns without changing anything while a level is loading or when there is no player.
        /// Otherwise it allows revival, kills all monsters, stops the player and turns off its AI,
        /// hides the battle UI and resets time scale before storing the mode. Only Sumo, Marksman
        /// and ElemCharges load a level; any other mode still sets the running flag, saves and
        /// sends the event.
        /// </summary>
        public void EnterMode(eSAGameMode mode, eSADifficultyMode difficultyMode = eSADifficultyMode.Common, string rolePrefabId = "")
        {
            CommonCode.Ex.log(Game_Level.isInLoading(), UnityEngine.Color.red);
            if (Game_Level.isInLoading())
            {
                return;
            }

            var player = Game_Level.rwInst.rPlayer;
            if (player == null)
            {
                return;
            }

            player.isCanRevive = true;
            Game_Role.killAllMon();
            player.actionStop();

            if (player.rAi != null)
            {
                player.rAi.to(false);
            }
            Ex_GameObject.to(Ui_Battle.Inst.gameObject, false);

            Game_ExFunc.timeScaleSet();
            _gameMode = mode;
            // The difficulty is also written to the activity's saved info, so the last choice can
            // be read back after this object is gone.
            GActivity_SeasonActivity.rInfo.lastSelectDifficultyMode = difficultyMode;
            _difficultyMode = difficultyMode;
            _rolePrefabId = rolePrefabId;

            // Raised before the level config's EnterLevel runs, so code reached from level loading
            // already sees rRunning as true.
            _running = true;

            switch (_gameMode)
            {
                case eSAGameMode.Sumo:

                    SingletonConfig<SABattleConfig_Sumo>.instance.EnterLevel();
                    break;

                case eSAGameMode.Marksman:

                    SingletonConfig<SABattleConfig_Marksman>.instance.EnterLevel();
                    break;

                case eSAGameMode.ElemCharges:

                    SingletonConfig<SABattleConfig_ElemCharges>.instance.EnterLevel();
                    break;
            }
            
            // Saves after the mode is entered, then sends an analytics event tagged with the mode
            // name.
            Game_SaveLoad.save(false);
            Game_ExFunc.sendGa("game", "seasonActivity", "enter", _gameMode.ToString());
        }

        /// <summary>
        /// Does nothing when the player is missing or dead, which leaves death exits to
        /// PlayerDieExit. The player is rebuilt from the saved equipment and perks before the
        /// level's own exit runs.
        /// </summary>
        public void Exit()
        {
            var player = Game_Level.rwInst.rPlayer;
            if (player == null || !player.rIsAlive)
            {
                return;
            }

            // 重新创建一个角色
            GameRolesManager.reCreatePlayer(Game_SaveLoad.rEquips, Game_SaveLoad.getPerks(), default(Vector3));


            // This callback only runs if OnExitFromOther finds an SAGame_Level; otherwise the
            // rebuilt player stays and this object is not destroyed.
            OnExitFromOther(() =>
            {
                player.isCanRevive = true;
                // Stopping every coroutine first means only one DoExit can run on this component,
                // even if Exit is called twice.
                StopAllCoroutines();
                StartCoroutine(DoExit(player));
            });
        }

        IEnumerator DoExit(Game_Role player)
        {
            Ex_GameObject.to(Ui_Battle.Inst.gameObject, false);

            // Waits one frame after hiding the battle UI before clearing guides and monsters.
            yield return null;

            Ui_Guide.hideGuide();

            GameRolesManager.killAllMon();

            // 需要转场的等级
            int index = Vals.Inst.getTotalNormalLevelCount() - 1;
            // Clamps the target to the last normal level. Example: with 30 normal levels the cap
            // is 29; a play level of 12 gives index 12, and a play level of 40 gives 29.
            if (Game_SaveLoad.rwPlayLevel < index)
            {
                index = Game_SaveLoad.rwPlayLevel;
            }
            Data_Level dl = Vals.Inst.getLevelByIndex(index);

            player.actionStop();
            player.changeAni("");

            if (player.rAi != null)
            {
                player.rAi.to(false);
            }

            // The callback restores the player's AI and the battle UI once the teleport change
            // completes, then reopens the activity panel on this mode's button.
            Game_Level.changeToLevel(dl, true, eGame_Level_Change.teleport, null, null, () =>
            {
                if(player.rAi != null)
                {
                    player.rAi.to(true);
                }

                if (Ui_Battle.hasInst)
                {
                    Ex_GameObject.to(Ui_Battle.Inst.gameObject, true);
                    Ui_Battle.Inst.slowUpdate();
                }

                Game_ExFunc.showCtrlHint();

                Glb.glbInst(Vals.Inst._ui_refs._uiGameActivity.loaded);
                Ui_GameActivity.Inst.ui_btnSeasonActivity(_gameMode.ToString());
            }, true);
            
            // Called right after the level change is requested, not inside its callback. The
            // callback still reads _gameMode.
            Ex_GameObject.safeDestory(gameObject);
        }

        /// <summary>
        /// Calls onEnd through SAGame_Level.Exit and adds one ChallengeSA achievement step, but
        /// only when the current level is an SAGame_Level. On any other level neither happens.
        /// </summary>
        public void OnExitFromOther(Action onEnd)
        {
            var gameLevel = Game_Level.rwInst as SAGame_Level;
            if (gameLevel)
            {
                gameLevel.Exit(onEnd);
                // 增加成就
                Game_SaveLoad.AddSeasonAchvProgress(Season.eActiveAchvType.ChallengeSA, 1);
            }   
        }

        /// <summary>
        /// Empty unless EnterMode is given a role prefab id; isCantOpenBackpack tests it.
        /// </summary>
        string _rolePrefabId = "";

        public static void ReviveRole(Game_Role target)
        {
        }

        /// <summary>
        /// Turns off the boss AI at once when the current level is a SeasonWildpark level. After a
        /// one-second delay it exits the level, restores light, fog and weather from the current
        /// level's data, and moves to the same clamped normal level as DoExit.
        /// </summary>
        public void PlayerDieExit()
        {
            var seasonWildparkGameLevel = Game_Level.rwInst as SeasonWildpark.Game_Level_SeasonWildpark;
            if (seasonWildparkGameLevel != null)
            {
                seasonWildparkGameLevel.rBoss.rAi.enabled = false;
            }

            Ex.delayCallAbs(1f, () =>
            {
                OnExitFromOther(() =>
                {
                    Game_Level.changeLightFogWeather(Game_Level.rwInst.rData);
                    // 需要转场的等级
                    int index = Vals.Inst.getTotalNormalLevelCount() - 1;
                    if (Game_SaveLoad.rwPlayLevel < index)
                    {
                        index = Game_SaveLoad.rwPlayLevel;
                    }
                    Data_Level nextLevelData = Vals.Inst.getLevelByIndex(index);

                    Ex_GameObject.to(Ui_Battle.Inst.gameObject, false);
                    // The screen is locked with a loading effect before the black-screen change.
                    // It is unlocked only in the change's completion callback, which also turns
                    // touch back on for the battle UI.
                    Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink, "uiFx_arenaLoading", () =>
                    {
                        Game_Level.changeToLevel(nextLevelData, true, eGame_Level_Change.blackScreen, null, null, () =>
                        {
                            Ex_GameObject.to(Ui_Battle.Inst.gameObject, true);
                            Ui_Battle.Inst.wCanTouch = true;
                            Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "", null);

                            Glb.glbInst(Vals.Inst._ui_refs._uiGameActivity.loaded);
                            Ui_GameActivity.Inst.ui_btnSeasonActivity(_gameMode.ToString());
                        }, true);
                    });

                    Ex_GameObject.safeDestory(gameObject);
                });
            });
        }

        public void RoleDieOver()
        {
            // 玩家角色死亡
            PlayerDieExit();
        }

        /// <summary>
        /// True only while a mode is running and Ex.isNotNull accepts the stored role prefab id. It
        /// reads Instance, so it depends on the singleton existing while _running is set.
        /// </summary>
        public static bool isCantOpenBackpack()
        {
            return rRunning && Ex.isNotNull(SABattleManager.Instance.rRolePrefabId);
        }

        /// <summary>
        /// The only place the running flag is cleared.
        /// </summary>
        void OnDestroy()
        {
            _running = false;
        }
    }
}
