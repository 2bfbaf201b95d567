/*
 * Runs the trip into and out of the new-year boss battle. EnterBattle stores the boss index and
 * restarts one coroutine, which clears monsters, freezes roles and input, loads that boss's level
 * through a teleport change, waits for the load callback, then restores input and calls
 * BeginBattle on the new level. ManualExit ends the activity level and, when the player is alive,
 * starts DoExit. DoExit returns to a normal level through DoChangeLevel, which puts up a loading
 * screen, reopens the activity UI and then destroys the manager's own object. IsInRunning is true
 * only while the manager exists and the current level is the new-year level.
 */
using CommonCode;
using DG.Tweening;
using Season2;
using SuperScrollView;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class NewYearBattleManager : ASingleton<NewYearBattleManager>
    {
        /// <summary>
        /// Index into the new-year config's boss array; EnterBattle sets it and DoEnterBattle reads
        /// it to pick the level to load.
        /// </summary>
        int _bossIndex;
        public int bossIndex => _bossIndex;
        void Awake()
        {
            this.gameObject.name = nameof(NewYearBattleManager);
            gameObject.hideFlags = HideFlags.HideInHierarchy;
        }
        /// <summary>
        /// Gives false whenever the singleton is gone or the current level is some other level
        /// type, even while a manager object still exists.
        /// </summary>
        public static bool IsInRunning
        {
            get
            {
                if (!InstanceIsNull())
                {
                    if (Game_Level.rwInst != null)
                    {
                        if (Game_Level.rwInst is Game_Level_ActivityNewYear)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// StopAllCoroutines runs first, so a second call drops any enter or exit sequence still in
        /// progress and two level changes never run side by side.
        /// </summary>
        public void EnterBattle(int bossIndex)
        {
            _bossIndex = bossIndex;
            StopAllCoroutines();
            StartCoroutine(DoEnterBattle());
        }
        IEnumerator DoEnterBattle()
        {
            var role = Game_Level.rwInst.rPlayer;
            CommonCode.Ex.log(Game_Level.isInLoading(), Color.red);
            Game_Role.killAllMon();
            role.actionStop();
            // The player's AI object is switched off only when one is attached.
            if (role.rAi != null)
            {
                role.rAi.to(false);
            }
            Glb<Ui_Battle>.Inst.gameObject.to(false);
            Game_ExFunc.timeScaleSet(1);
            ComBattleUtil.FreeRoles();
            // Roles stay frozen and battle logic stays off for the whole load; the same pair is
            // reversed once the level change finishes.
            ComBattleUtil.EnableBattle(false);

            // Input stays off until the new level is ready, and the yield lets one frame pass
            // before the load starts.
            UIEventSystem.EnableInput = false;
            yield return null;

            // The level comes from the boss entry chosen in EnterBattle, so an index outside the
            // boss array throws here.
            var data = Vals_GameActivity.Inst.newYearCfg._bosses[_bossIndex]._levelData;
            var hash = new Hashtable();
            bool wait = true;
            // The completion callback clears wait, and the loop below polls each frame until the
            // level change reports that it is done.
            Game_Level.changeToLevel(data, false, eGame_Level_Change.teleport, nameof(Game_Level_ActivityNewYear), hash, () =>
            {
                wait = false;
            }, true);
            while (wait)
            {
                yield return null;
            }

            Glb<Ui_Battle>.Inst.gameObject.to(false);
            Ex.fmod_play("bgm", "event:/void/void_bgm");
            ComBattleUtil.UnFreeRoles();
            ComBattleUtil.EnableBattle(true);

            // This call is reached only after the load completes, so rwInst here is the freshly
            // created activity level.
            UIEventSystem.EnableInput = true;
            (Game_Level.rwInst as Game_Level_ActivityNewYear).BeginBattle();
        }
        /// <summary>
        /// Exit is called whenever the activity level is current, but the return trip to a normal
        /// level starts only when the player exists and is alive.
        /// </summary>
        public void ManualExit()
        {
            GameRolesManager.killAllMon();
            var level = Game_Level.rwInst as Game_Level_ActivityNewYear;
            if (level != null)
            {
                level.Exit();
            }
            var role = Game_Level.rwInst.rPlayer;
            if (role == null || !role.rIsAlive)
            {
                return;
            }
            role.isCanRevive = true;
            StopAllCoroutines();
            StartCoroutine(DoExit());
        }
        IEnumerator DoExit()
        {
            yield return null;
            #region 退出
            Ui_Guide.hideGuide();
            GameRolesManager.killAllMon();

            // Picks the normal level to return to: the player's saved level, capped at the last
            // normal level. With 30 normal levels the cap is 29, so a saved level of 12 gives 12
            // and a saved level of 40 gives 29.
            var macInfd = Vals.Inst.getTotalNormalLevelCount() - 1;
            if (Game_SaveLoad.rwPlayLevel < macInfd)
            {
                macInfd = Game_SaveLoad.rwPlayLevel;
            }

            var nextLevel = Vals.Inst.getLevelByIndex(macInfd);
            ComBattleUtil.FreeRoles();
            ComBattleUtil.EnableBattle(false);
            // Waits for the whole loading-screen and level-change sequence to finish before battle
            // is re-enabled.
            yield return DoChangeLevel(nextLevel, true);
            yield return null;

            ComBattleUtil.EnableBattle(true);
            ComBattleUtil.UnFreeRoles();
            if (Glb<Ui_Battle>.hasInst)
            {
                Glb<Ui_Battle>.Inst.gameObject.to(true);
                Glb<Ui_Battle>.Inst.slowUpdate();
            }
            Game_ExFunc.showCtrlHint(null);
            Glb<Ui_Battle>.Inst.gameObject.to(false);
            Game_ExFunc.cancelTimeCtrl();
            Game_ExFunc.timeScaleSet(0.0001f);
            Ex.fmod_volume("bgm", 0.5f);
            Glb<Ui_Battle>.Inst.gameObject.to(true);

            if (!Glb<Ui_GameActivity>.hasInst)
            {
                // Creates the activity UI from its loaded prefab when none exists, so the
                // ui_btnNewYear call below has an instance to use.
                Glb.glbInst(Vals.Inst._ui_refs._uiGameActivity.loaded);
            }
            Glb<Ui_GameActivity>.Inst.ui_btnNewYear();
            #endregion
            // The manager destroys its own object at the end of the exit, so it does not carry
            // over into the normal level.
            Destroy(gameObject);
        }
        /// <summary>
        /// Switches levels directly, optionally behind a loading screen. With hasMask, the screen
        /// is created 0.2 s in and the method waits 1 s so the screen is up before the change.
        /// Without it, uiLoad stays null and no teardown happens.
        /// </summary>
        IEnumerator DoChangeLevel(Data_Level nextLevelData, bool isInfinite, string mode = null, bool hasMask = true)
        {
            Ui_LevelLoading uiLoad = null;

            if (hasMask)
            {
                CommonCode.Ex.delayCallAbsLite(.2f, () =>
                {
                    uiLoad = GameObject.Instantiate(Vals.Inst._ui_refs._uiLevelLoading.loaded).GetComponent<Ui_LevelLoading>();
                    Glb.gcReg(uiLoad.gameObject);
                    uiLoad.ui_init(1001, false);
                    uiLoad.ui_show("rc_tongyong", false);
                });
                yield return new WaitForSeconds(1);
            }
            bool wait = true;
            // The player reference is taken before the change and moved to the new level's start
            // position afterwards.
            var player = Game_Level.rwInst.rPlayer;
            Game_Level.changeToLevel(nextLevelData, isInfinite, eGame_Level_Change.Direct, mode, null, () =>
            {
                wait = false;
            }, true);
            while (wait)
            {
                yield return null;
            }
            yield return null;

            // A frame and then a short real-time wait pass before the player is placed;
            // WaitForSecondsRealtime ignores the game's time scale.
            yield return new WaitForSecondsRealtime(.15f);

            // Placing the player is wrapped so that a failure is logged and the camera below is
            // still unlocked and recentred.
            try
            {
                var trans = Game_Level.rwInst.getPlayerStartPos();
                player.rTrans.position = trans;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }

            Glb<Game_CamMgr>.Inst.UnLockState();
            Glb<Game_CamMgr>.Inst.DirectMoveToLookTrans();

            if (uiLoad != null)
            {
                // The value ui_show returns for the closing animation is used as the delay before
                // the loading screen object is destroyed.
                CommonCode.Ex.delayCallAbsLite(uiLoad.ui_show("tc_tongyong", false), () =>
                {
                    if (uiLoad != null)
                    {
                        Ex_GameObject.safeDestory(uiLoad.gameObject);
                    }
                });
            }
        }
    }
}
