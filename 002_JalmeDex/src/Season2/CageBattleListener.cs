/*
 * Runs the cage rescue battle on the object that also holds a GhostCageGroup. StartBattleListen
 * starts ListenBattle, which stages the cage camera, raises totems, spawns monsters and starts a
 * timer, then checks the outcome every frame. A timeout leads to OnFailSaveGhost and player death
 * leads to OnPlayerDie. Once all totems are dead, the battle goes either to DoBoss (a percentage
 * roll, made only when bosses exist) or straight to OnSuccessSaveGhost. While the battle runs,
 * BanJumpLevel is subscribed to the static Game_Level.onLevelOverCheckEvent, and the fail,
 * player-death and success endings each remove it. The _listening flag lets OnDestroy close a
 * battle that is still running as a success.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Spine;
using Season;
using JalmeDex;

namespace Season2
{
    /// <summary>
    /// Expects a GhostCageGroup on the same GameObject, which Start fetches. StartBattleListen
    /// needs Start to have run first, or _cageGroup is still null.
    /// </summary>
    public class CageBattleListener : MonoBehaviour
    {
        /// <summary>
        /// Source of the cages, totems, camera states, monster creator and map that every sequence
        /// here reads.
        /// </summary>
        private GhostCageGroup _cageGroup;


        /// <summary>
        /// Camera held during the success sequence before the selected cage plays SuccessSave.
        /// </summary>
        public CameraLookState savedCameState;
        /// <summary>
        /// Camera blended to while the totems rise in ListenBattle.
        /// </summary>
        public CameraLookState totemCameState;
        /// <summary>
        /// Used twice in ListenBattle: as the blend time into totemCameState and as the wait that
        /// follows it.
        /// </summary>
        public float enterSavingCamTime = 1.0f;
        /// <summary>
        /// Duration and strength passed to hitShake when the totems open.
        /// </summary>
        public float totemBirthHitTime = 2.0f;
        public float totemBirthHitPower = 0.8f;
        /// <summary>
        /// ListenBattle waits this long after the totem shake, plus a fixed 0.5 seconds, before
        /// giving control back.
        /// </summary>
        public float totemBirthTime = 2.0f;

        [Tooltip("���ʱ�ȴ�ʱ��")]
        public float saveWaitTime = 2f;
        [Tooltip("���ʱ�����ʱ��")]
        public float saveCamShakTime = 2f;

        [Header("���ʧ��")]
        public float failSaveDelayTime = 1f;
        public float failCageExitDelay = 1f;
        public float failMonKillDelay = 1f;
        public float failCamRestoreDelay = 0.9f;
        /// <summary>
        /// saveFailCameState is set as the failure starts; saveFailCamePullBackState is blended
        /// over 3 seconds after the cage exits.
        /// </summary>
        public CameraLookState saveFailCameState;
        public CameraLookState saveFailCamePullBackState;
        /// <summary>
        /// Start deactivates this object without a null check, and OnFailSaveGhost turns it on
        /// after killing the monsters.
        /// </summary>
        public GameObject monsterDieGlobalEffect;
        /// <summary>
        /// Spawned with no parent or position by DoSlowTime.
        /// </summary>
        public GameObject bossDieUIEffect;
        /// <summary>
        /// Death effect returned by MonDieEffectProxy for monsters killed on failure.
        /// </summary>
        public GameObject monDieEffectPre;

        [Tooltip("��ȳɹ���ȴ�ʱ��")]
        public float afterSaveWaiting;


        private void Start()
        {
            // Must be fetched before StartBattleListen is called, because ListenBattle uses it on
            // its first line.
            _cageGroup = GetComponent<GhostCageGroup>();
            // ��ʼʱ��ʾ
            monsterDieGlobalEffect.SetActive(false);
        }

        /// <summary>
        /// Plays a rise-style boss entrance in three waits, each ended by the coStop flag that a
        /// completion callback clears. The boss tweens up from one unit below enterPos, then plays
        /// a landing animation, then a roar animation whose Spine events go to fireEvts. If a
        /// completion callback never fires, the coroutine never ends.
        /// </summary>
        protected IEnumerator coBoss_enter_rise(Game_Role boss, Vector3 enterPos)
        {
            // Ԥ��
            Vals_BossEnterCfg fxCfg = CommonCode.Ex.find(Vals.Inst._bossEnterCfg, val => { return val._tag == "rise"; });

            Game_CamMgr.Inst.changeCamState("boss", 2.0f);

            Vector3 _pos = enterPos;
            // Start one unit lower so the 2-second tween below rises to enterPos.
            _pos.y--;
            boss.rTrans.position = _pos;
            Vector3 poss = Game_Level.rwInst.rPlayer.transform.position;
            // Faces the player's position at the moment of entry.
            boss.faceTo(poss);

            Instantiate(fxCfg._bossEnter_start.loaded, enterPos, Quaternion.identity);
            boss.changeAni("rc_xh");

            // Reset to true before each wait and cleared by that stage's completion callback.
            bool coStop = true;
            boss.rTrans.DOMove(enterPos, 2.0f).SetDelay(1).SetEase(Ease.Linear).OnStart(() =>
            {
                Ex.fmod_play("onBossShow", Vals_Audio.Inst["onBossShow"]);
            }).OnComplete(() =>
            {
                coStop = false;
            });

            while (coStop)
            {
                yield return null;
            }

            // After the rise finishes, the approach sound is stopped and the entry sound is
            // played.
            Ex.fmod_stop("onBossComing"); 

            Ex.fmod_play("", Vals_Audio.Inst["onBossEnter"]);
            Ex.fmod_stop("onBossShow"); // ��ֹ�Ⱥ��س�������Ч

            coStop = true;
            boss.changeAni("rc_luodi", false).Complete += (e) => {
                coStop = false;
            };

            while (coStop)
            {
                yield return null;
            }
            

            // Moves to the "high" camera and turns CG lighting off only when that blend completes.
            Game_CamMgr.Inst.changeCamState("high",2.0f,false,()=> {
                Game_LightMgr.Inst.setCgMode(false);
            });

            // ��bossʱ��ʼ
            boss.notify("msg_on_bossEnter",enterPos);
            coStop = true;
            // The TrackEntry is kept so both its Complete and its Event handlers can be attached.
            TrackEntry trackEntry = boss.changeAni("rc_houjiao", false);
            trackEntry.Complete += (e) => {
                coStop = false;
            };
            // Forwards each Spine event name from the roar animation to fireEvts, along with the
            // rise config.
            trackEntry.Event += (t, e) =>
            {
                // ������Ч
                Game_Level.rwInst.fireEvts(fxCfg, boss, e.Data.Name);

            };
            while (coStop)
            {
                yield return null;
            }
        }

        private void OnDestroy()
        {
            // Kills DOTween tweens whose id or target is this component, such as the HSB
            // screen-effect tweens.
            DOTween.Kill(this);
            // If the object is destroyed mid-battle, the battle is closed out as a success: UI
            // reopened, FinishSuccessSave run, battle re-enabled.
            if (_listening)
            {
                _listening = false;
                OpenUI();
                FinishSuccessSave();
                if (_cageGroup != null)
                {
                    _cageGroup.EnableBattle(true);
                }
            }
        }
        /// <summary>
        /// Sets the flag that OnDestroy checks, then starts the main battle coroutine.
        /// </summary>
        public void StartBattleListen()
        {
            _listening = true;
            StartCoroutine(ListenBattle());
        }
        /// <summary>
        /// Set by StartBattleListen and cleared by Stop and FinishSuccessSave.
        /// </summary>
        private bool _listening = false;
        /// <summary>
        /// Halts every coroutine on this component, including nested ones such as DoBoss. It does
        /// not reopen the UI, unfreeze roles or remove the BanJumpLevel subscription.
        /// </summary>
        public void Stop()
        {
            _listening = false;
            StopAllCoroutines();

        }

        /// <summary>
        /// After half a second, calls Exit on each current cage except the selected one.
        /// </summary>
        private IEnumerator DoCageExit()
        {
            yield return new WaitForSeconds(0.5f);
            foreach (var cage in _cageGroup.nowCages)
            {
                if (cage != _cageGroup.nowSelectCage)
                {
                    cage.Exit();
                }
            }
        }

        Game_Role _boss;

        /// <summary>
        /// Tweens a value from 0 to 1 over 1 second (InCirc) and lerps the HSB screen effect from
        /// (0,0,1) to (0,1,1). For example, at a tween value of 0.5 it sends (0,0.5,1). The getter
        /// always returns 0, so each call starts from the beginning. The effect is switched off on
        /// completion.
        /// </summary>
        private void RestoreCamEffect()
        {
            var startHsb = new Vector3(0, 0, 1f);
            var endHsb = new Vector3(0, 1f, 1);
            // �ָ�������ɫЧ������
            DOTween.To(() => 0, val =>
            {
                // Frames after the camera manager is gone are skipped instead of dereferenced.
                if (!Game_CamMgr.hasInst)
                {
                    return;
                }
                var hsb = Vector3.Lerp(startHsb, endHsb, val);
                Game_CamMgr.Inst.screenEffect("Hsb", hsb.x, hsb.y, hsb.z);
            }, 1, 1).SetEase(Ease.InCirc).OnComplete(() =>
            {
                Game_CamMgr.Inst.screenEffectOff();
            });
        }
        /// <summary>
        /// Reverse of RestoreCamEffect: the middle HSB component goes from 1 to 0. It does not
        /// switch the effect off, so the screen stays at (0,0,1) until RestoreCamEffect runs.
        /// </summary>
        private void GreayCamEffect()
        {
            var startHsb = new Vector3(0, 1, 1);
            var endHsb = new Vector3(0, 0f, 1);
            DOTween.To(() => 0, val =>
            {
                if (!Game_CamMgr.hasInst)
                {
                    return;
                }
                var hsb = Vector3.Lerp(startHsb, endHsb, val);
                Game_CamMgr.Inst.screenEffect("Hsb", hsb.x, hsb.y, hsb.z);
            }, 1, 1).SetEase(Ease.InCirc);
        }

        /// <summary>
        /// Failure sequence after the timer runs out. With the default delays: the cage exits at 1
        /// s, the delayed effect and fog restore is queued then and fires at 3 s, the camera pulls
        /// back at 2 s, monsters die at 3 s, and the camera, UI and roles come back at 3.9 s.
        /// </summary>
        private IEnumerator OnFailSaveGhost()
        {
            // ʧ��֮�����ǻ���
            
            CloseUI();
            _cageGroup.FreeRoles();

            _cageGroup.SetCameraState(saveFailCameState);
            _cageGroup.globalFog.gameObject.SetActive(true);
            GreayCamEffect();

            Ex.fmod_play("", "event:/ghost/save_ghost_lose");

            yield return new WaitForSeconds(failSaveDelayTime);


            _cageGroup.nowSelectCage.FailSaveExit();


            // Measured from the cage exit, so it fires during the failMonKillDelay wait when the
            // defaults are used.
            Ex.delayCall(this, 2f, () =>
            {
                RestoreCamEffect();
                _cageGroup.globalFog.gameObject.SetActive(false);
            });
            yield return new WaitForSeconds(failCageExitDelay);


            _cageGroup.SetCameraState(saveFailCamePullBackState, 3);

            // ������
            yield return new WaitForSeconds(failMonKillDelay);

            Ex.fmod_play("", "event:/ghost/totem_disappear");
            // The death effect proxy has to be set before KillAllMon so the dying monsters use
            // monDieEffectPre.
            SetAllMonsterDieEffect();
            KillAllMon();

            if (monsterDieGlobalEffect)
            {
                monsterDieGlobalEffect.gameObject.SetActive(true);
            }

            yield return new WaitForSeconds(failCamRestoreDelay);
            
            _cageGroup.RestoreCamState();

            OpenUI();
            // Removed here because this ending does not go through FinishSuccessSave.
            Game_Level.onLevelOverCheckEvent -= BanJumpLevel;
            _cageGroup.UnFreeRoles();

            _cageGroup.FinishBattle(false);
        }

        /// <summary>
        /// ����ɻ��
        /// </summary>
        public void AddEndlessMultiple()
        {
            if (Game_SaveLoad.rwEndlessMultipleNum > 0 && Check.isInEndlessLevel)
            {
                bool hitFailed = true;
                for (int i = 0; i < Game_SaveLoad.rwEndlessMultipleNum; i++) {
                    float addRate = Game_SaveLoad.GetEndlessEventModeAddRate(EndlessEventMod.Cage);
                   
                    if (UnityEngine.Random.Range(0, 1f) < addRate) {
                        int bagSize = FreeListDao.GetFreeMemberBagSize();

                        Hashtable endlessMultipleAward = Game_SaveLoad.GetEndlessMultipleAward(Game_SaveLoad.eEndlessMultipleAwardType.s2Ghost);
                        int awardCount = 0;
                        // Sums the pending award counts; each value is cast straight to int.
                        foreach (DictionaryEntry dictionaryEntry in endlessMultipleAward) {
                            awardCount += (int)dictionaryEntry.Value;
                        }
                        // The tip is shown at most once per call, when current free members plus
                        // pending awards reach the bag size. The award below is still added after
                        // the tip.
                        if (hitFailed && Season2Data.Data.freeMembers.Count + awardCount >= bagSize)
                        {
                            Ex.showTip(Ex.local("tip_endlessMultiple_ghostMax"));
                            hitFailed = false;
                        }
                        bool isEliteLv;
                        int ghostLv = _cageGroup.battleLvSetting.RandomGhostLv(out isEliteLv);
                        Game_SaveLoad.AddEndlessMultipleAward(Game_SaveLoad.eEndlessMultipleAwardType.s2Ghost, ghostLv.ToString(), 1);
                    }
                }
            }
        }

        /// <summary>
        /// The rescued entity, the endless awards and the save all happen before any presentation,
        /// so they are kept even if the sequence is stopped.
        /// </summary>
        private IEnumerator OnSuccessSaveGhost()
        {
            FreeListDao.AddNewMember(_cageGroup.nowSelectCage.cavalierEntity);
            AddEndlessMultiple();
            Season2Dao.Save(false);

            Game_Role player = Game_Level.rwInst.rPlayer;
            _cageGroup.FreeRoles();


            // ��սBOSS
            _cageGroup.EnableBattle(false);
            // The battle is disabled first, then the slow-time effect runs and its wait finishes
            // before the UI is hidden.
            yield return DoSlowTime();

            Ex.fmod_play("", "event:/ghost/save_ghost_win");
            CloseUI();

            _cageGroup.SetCameraState(savedCameState);
            yield return new WaitForSeconds(saveWaitTime);

            CommonCode.Glb<Game_CamMgr>.Inst.hitShake(saveCamShakTime, 0.8f);

            // Cleared by the SuccessSave callback. If that callback has not come within 10
            // seconds, the loop closes the battle itself.
            bool waitToClose = true;
            float beginWaitTime = Time.time;
            // ���������
            _cageGroup.nowSelectCage.SuccessSave(() =>
            {
                _cageGroup.RestoreCamState();
                try
                {
                    waitToClose = false;
                    // Unity's destroyed-object check: when this component is gone, the delayed
                    // call is skipped and the battle is finished at once. The catch swallows any
                    // exception from these steps.
                    if (this != null)
                    {
                        Ex.delayCall(this, afterSaveWaiting, () =>
                        {
                            OpenUI();
                            FinishSuccessSave();
                            _cageGroup.EnableBattle(true);
                        });
                    }
                    else
                    {
                        OpenUI();
                        FinishSuccessSave();
                        _cageGroup.EnableBattle(true);
                    }
                }
                catch
                {

                }
            });


            while (waitToClose)
            {
                // Time.time is scaled time. A wait that began at 12.0 gives up once Time.time
                // passes 22.0.
                if (beginWaitTime + 10f < Time.time)
                {
                    OpenUI();
                    FinishSuccessSave();
                    _cageGroup.EnableBattle(true);


                    break;
                }
                yield return null;
            }
        }

        /// <summary>
        /// Waits one frame, spawns bossDieUIEffect, starts the kill-time curve, then waits
        /// _killTime minus 1.5 seconds of scaled time.
        /// </summary>
        private IEnumerator DoSlowTime()
        {
            yield return null;
            Instantiate(bossDieUIEffect);
            Game_ExFunc.timeCtrl(0f, Vals.Inst._killTime, Vals.Inst._curves._killBossTimeCurve);
            yield return new WaitForSeconds(Vals.Inst._killTime - 1.5f);
        }


        public void SetAllMonsterDieEffect()
        {
            // Iterates a copy of rTeam_1 and gives each living role the proxy, skipping null and
            // dead entries.
            HashSet<Game_Role> temp = new HashSet<Game_Role>(GameRolesManager.rTeam_1);
            foreach (var item in temp)
            {
                if (item == null)
                    continue;
                if (!item.rIsAlive)
                    continue;
                item.dieEffectProxy = MonDieEffectProxy;
            }
        }
        GameObject MonDieEffectProxy()
        {
            return monDieEffectPre;
        }

        //��ֹ��������ת
        bool BanJumpLevel()
        {
            return false;
        }

        /// <summary>
        /// Drops the static event subscription whenever this component is disabled, so it is not
        /// left registered after Stop.
        /// </summary>
        private void OnDisable()
        {
            // [��ҵ�ȳԵ�BOSS���������жϲ������һ�] �������� ��
            Game_Level.onLevelOverCheckEvent -= BanJumpLevel;
        }

        /// <summary>
        /// �ر�UI
        /// </summary>
        private void CloseUI()
        {
            // Does nothing when isSkipBossEnter is set. Otherwise it shows the CG mask over 0.4
            // seconds, blocks touch and hides the battle UI, and swallows any exception. OpenUI
            // undoes these steps with no exception guard.
            try
            {
                if (!Game_SaveLoad.isSkipBossEnter)
                {
                    Ui_Battle ui_battle = CommonCode.Glb<Ui_Battle>.Inst;
                    Ui_CgMode.showCgMask(true, 0.4f);
                    ui_battle.wCanTouch = false;
                    CommonCode.Ex_GameObject.to(ui_battle.gameObject, false);
                }
            }
            catch { }
        }

        /// <summary>
        /// ��UI
        /// </summary>
        private void OpenUI()
        {

            if (!Game_SaveLoad.isSkipBossEnter)
            {
                Ui_Battle ui_battle = CommonCode.Glb<Ui_Battle>.Inst;
                Ui_CgMode.showCgMask(false, 0.4f);
                CommonCode.Ex_GameObject.to(ui_battle.gameObject, true);
                ui_battle.wCanTouch = true;
            }
        }

        /// <summary>
        /// Shared success ending, reached from the SuccessSave callback, the 10-second timeout or
        /// OnDestroy. It unsubscribes, unfreezes roles, calls FinishBattle(true) and sets the
        /// event_s2_cage status.
        /// </summary>
        private void FinishSuccessSave()
        {
            if (Ui_Battle.hasInst)
            {
                Ui_Battle.Inst.rEvtState.showTimeUp(0f);
            }

            _listening = false;
            Game_Level.onLevelOverCheckEvent -= BanJumpLevel;
            _cageGroup.UnFreeRoles();
            _cageGroup.FinishBattle(true);
            var ui = CommonCode.Glb<Ui_Battle_evtState>.Inst;
            if (ui != null)
            {
                var tag = "event_s2_cage";
                ui.SetEventStatus(tag, true);
                ui.refreshState();
            }
        }

        /// <summary>
        /// Player-death ending, used by both ListenBattle and DoBoss. It runs no camera sequence:
        /// the selected cage exits, FinishBattle(false) runs before the monsters are killed, and
        /// the same event_s2_cage status is set as on success.
        /// </summary>
        private void OnPlayerDie()
        {
            Ui_Battle.Inst.rEvtState.showTimeUp(0f);
            Debug.Log("���ʧ��");
            Ex.fmod_stop("bgm");
            S2BattleBar.instance.Hide();

            _cageGroup.monsterCreator.Stop();
            _cageGroup.nowSelectCage.FailSaveExit();

            _cageGroup.FinishBattle(false);


            KillAllMon();

            Game_Level.onLevelOverCheckEvent -= BanJumpLevel;
            //�վ����ʾ
            var ui = CommonCode.Glb<Ui_Battle_evtState>.Inst;
            if (ui != null)
            {
                var tag = "event_s2_cage";
                ui.SetEventStatus(tag, true);
                ui.refreshState();
            }
        }

        /// <summary>
        /// Level, quality and power come from the level's boss list, or from a random level monster
        /// list if that yields nothing. The model comes from the cage's
        /// battleLvSetting.RandomBossPre.
        /// </summary>
        Game_Role CreateBoss()
        {
            Data_Level_MonCfg monCfg = null;
            if(Game_Level.rwInst.rData._rBoss != null)
            {
                monCfg = Game_Level.rwInst.rData._rBoss.randChoose();
            }
            if(monCfg == null)
            {
                monCfg = CommonCode.Ex.randGet(Game_Level.rwInst.rData._rLevelMonList, null).randChoose();
            }

            // ����boss
            GameObject monPrefab = _cageGroup.battleLvSetting.RandomBossPre();

            // Spawned at Const._objInitPos; DoBoss moves it to the entry point afterwards.
            var obj = Instantiate(monPrefab, Const._objInitPos, Quaternion.identity);
            obj.name = monPrefab.name;
            Game_Role holderRole = obj.GetComponent<JalmeDex.Game_Role>();

            // ˢbossʱ�������Ĳ߻�����ʱ��д�Լ������ò߻�
            holderRole.setLv(monCfg._lv, monCfg._quality, monCfg._exPower, monCfg._equipPower);
            holderRole.initSkills(true);
            // No drops, Elite type, and status UI not forced on; the boss is then registered in
            // the level's boss dictionary.
            holderRole.rwDropTpye = eRoleDropType.none;

            holderRole.rwMonType = MonType.Elite;
            holderRole.rMisc._uiStatusAlways = false;

            Game_Level.rwInst.addInBossDic(holderRole);
            return holderRole;
        }

        /// <summary>
        /// Guards against _cageGroup being null, since OnFailSaveGhost and the endings call this.
        /// </summary>
        void KillAllMon()
        {
            if (_cageGroup != null)
            {
                _cageGroup.killAllMon();
            }
        }

        /// <summary>
        /// Boss branch: a slow-time kill effect, then spawning and entrance, then a per-frame
        /// check. Player death kills a living boss and runs OnPlayerDie. Boss death gives
        /// achievement progress and runs the success sequence.
        /// </summary>
        private IEnumerator DoBoss()
        {
            Game_ExFunc.timeCtrl(0f, Vals.Inst._killTime, Vals.Inst._curves._killBossTimeCurve);
            yield return new WaitForSeconds(Vals.Inst._killTime - 1.5f);

            KillAllMon();
            CloseUI();
            _cageGroup.EnableBattle(false);
            _cageGroup.FreeRoles();

            var boss = CreateBoss();

            // Real-time wait, so any time scaling left by timeCtrl does not stretch it.
            yield return new WaitForSecondsRealtime(0.3f);

            if (boss.rAi != null)
            {
                boss.rAi.to(false);
            }
            Game_Level.rwInst.addLevelBuff(boss);
            Game_Level.rwInst.addLevelSkill(boss);
            Game_CamMgr.Inst.rwLookTrans = boss.rTrans;
            CommonCode.Glb<Game_LightMgr>.Inst.setCgMode(true);
            Ex.fmod_play("", Vals_Audio.Inst["onBossWoosh"]);

            Vector3 enterPos;
            // Prefers the position of the last totem that died. Otherwise it uses the map's boss
            // grid, falling back to a random ground grid when that grid is missing or tagged
            // map_block.
            GhostTotem totem = _cageGroup.GetLastDieTotem();
            if (totem != null)
            {
                enterPos = totem.transform.position.fitOnTerrain();
            }
            else
            {
                var grid = _cageGroup.map.getGrid(_cageGroup.map.rData._bossGridPos.x, _cageGroup.map.rData._bossGridPos.y);
                if (grid == null || (grid.rwMisc != null && grid.rwMisc.tag == eTag.map_block.ToString()))
                {
                    grid = _cageGroup.map.randGetGroundGrid();
                }
                enterPos = grid.rCenterPos.fitOnTerrain();

            }
            boss.transform.position = enterPos;

            // The camera change is delayed 0.1 seconds so it runs after the entrance has started.
            Ex.delayCall(this, 0.1f, () => Game_CamMgr.Inst.changeCamState("s2_boss", 2));
            yield return Game_Level.rwInst.CallBossEnterByType(boss, enterPos, eBossEnterType.rise);


            boss.changeAni("", true, true);
            Ex.fmod_play("bgm", Vals_Audio.Inst["bgm_boss"]);
            Ui_Battle battle = Ui_Battle.Inst;


            _cageGroup.RestoreCamState();

            _cageGroup.UnFreeRoles();
            OpenUI();
            _cageGroup.EnableBattle(true);

            while (true)
            {
                if (Game_Level.rwInst.rPlayer == null || !Game_Level.rwInst.rPlayer.rIsAliveOrRevive)
                {
                    if (boss != null && boss.rIsAlive)
                    {
                        boss.kill(Vector3.up);
                    }
                    OnPlayerDie();
                    break;
                }
                else if (boss == null || !boss.rIsAlive)
                {
                    Debug.Log("��ȳɹ�");
                    Ex.fmod_stop("bgm");

                    Ex.fmod_play("", "event:/node/boss_die");
                    KillAllMon();
                    S2BattleBar.instance.Hide();

                    _cageGroup.monsterCreator.Stop();


                    // ���s2ʥʳ�ɾ׶����ɻ��
                    try
                    {
                        // Achievement progress is guarded, so a failure there does not skip the
                        // success sequence.
                        Game_SaveLoad.AddSeasonAchvProgress(eActiveAchvType.S2KillBoss, 1);
                    }
                    catch { }
                    yield return OnSuccessSaveGhost();
                    break;
                }

                yield return null;
            }

            yield return null;
        }

        /// <summary>
        /// Main sequence. It stages the camera, cage entry and totem rise with roles frozen and UI
        /// hidden, then spawns monsters and starts the battle timer. After that it checks once per
        /// frame, in priority order: timeout, player death, battle UI absent or hidden (the totem
        /// check is skipped), totems all dead.
        /// </summary>
        private IEnumerator ListenBattle()
        {
            _cageGroup.SetCameraState(new CameraLookState() { stateTag = _cageGroup.sureSaveCameStateTag, lookPoint = _cageGroup.nowSelectCage.transform });
            // Removed before being added, so a repeated start does not subscribe BanJumpLevel
            // twice.
            Game_Level.onLevelOverCheckEvent -= BanJumpLevel;
            Game_Level.onLevelOverCheckEvent += BanJumpLevel;
            _cageGroup.EnableBattle(false);
            _cageGroup.FreeRoles();
            CloseUI();


            _cageGroup.nowSelectCage.EnterSaving();
            // Runs beside this coroutine; the other cages leave 0.5 seconds after the selected one
            // enters saving.
            StartCoroutine(DoCageExit());
          
            yield return new WaitForSeconds(_cageGroup.enterSavingCamReadyTime);
            Ex.delayCall(this,0.6f,()=> {
                _cageGroup.sureSaveGroundEffect.SetActive(true);
            });
           
            _cageGroup.SetCameraState(totemCameState, enterSavingCamTime);
            yield return new WaitForSeconds(enterSavingCamTime);


            Ex.fmod_play("", "event:/ghost/totem_rise");// ͼ������� ͼ�������..

            _cageGroup.CreateTotems();
            foreach (var totem in _cageGroup.totems)
            {
                if (totem != null)
                {
                    totem.Open();
                }
            }

            _cageGroup.toemLight.gameObject.SetActive(false);
            Game_CamMgr.Inst.hitShake(totemBirthHitTime, totemBirthHitPower);
            yield return new WaitForSeconds(totemBirthTime);
            yield return new WaitForSeconds(0.5f);

            // ��һ�ϳ�Ӣ��
            OpenUI();
            _cageGroup.UnFreeRoles();
            _cageGroup.RestoreCamState();

            _cageGroup.EnableBattle(true);
            _cageGroup.monsterCreator.CreateMonsters();

            bool timing = true;
            // The timer callback only clears timing; the loop below then reacts on its next pass.
            S2BattleBar.instance.Timing(SingletonConfig<Season2BattleConfig>.instance.data.battleTotalTime
                , () => { timing = false; });

            // Read once, so the check below uses the instance that existed when the battle began.
            var uiBattle = Ui_Battle.Inst;
            while (true)
            {
                if (!timing)
                {
                    Debug.Log("���ʧ��");
                    S2BattleBar.instance.Hide();
                    _cageGroup.monsterCreator.Stop();

                    yield return OnFailSaveGhost();
                    break;

                }
                else if (Game_Level.rwInst.rPlayer == null || !Game_Level.rwInst.rPlayer.rIsAliveOrRevive)
                {
                    OnPlayerDie();
                    break;
                }
                else if (uiBattle == null || !uiBattle.gameObject.activeSelf)
                {
                    yield return null;
                }
                else if (!_cageGroup.IsTotemsAlive())
                {
                    // bossPercet is read as a percentage. For example, 30 sends roughly 30% of
                    // wins to DoBoss, and this only happens when the cage has at least one boss
                    // prefab.
                    float config = SingletonConfig<Season2BattleConfig>.instance.data.bossPercet;
                    if (_cageGroup.battleLvSetting.bosses.Count > 0 && UnityEngine.Random.Range(0f, 100f) < config)
                    {
                        S2BattleBar.instance.Hide();

                        _cageGroup.monsterCreator.Stop();

                        yield return DoBoss();
                        break;
                    }
                    else
                    {
                        Debug.Log("��ȳɹ�");

                        S2BattleBar.instance.Hide();

                        _cageGroup.monsterCreator.Stop();

                        yield return OnSuccessSaveGhost();
                        break;
                    }

                }

                yield return null;
            }
        }
    }
}
