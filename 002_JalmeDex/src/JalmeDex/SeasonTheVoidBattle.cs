/*
 * Scripts a two-stage boss fight as one coroutine started from Start. coBossBattle runs coOnReady
 * to gather the team at the boss grid's center, spawns _shenti and _shou, then plays the entrance.
 * While the level reports a boss, _shenti trails the player until checkHP finds _shou's HP ratio
 * below _HPRate. coBoss_secondState then plays once, and afterward _shenti eases toward the center
 * plus _shentiSecondPos. The global mana and damage flags are set around each cutscene. When the
 * loop ends, monsters are killed, the clip plane is restored, level clear runs and this object is
 * destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using Spine;
using UnityEngine;

namespace JalmeDex
{
    public class SeasonTheVoidBattle : MonoBehaviour
    {
        private Game_Role _player;
        private Game_Role _shenti;
        public Game_Role Shenti => _shenti;
        private Game_Role _shou;
        public Game_Role Shou => _shou;
        /// <summary>
        /// Grid at the end map's _bossGridPos. Its terrain-fitted center anchors the team's
        /// gathering point, the entrance positions and _shenti's second-state spot.
        /// </summary>
        private Game_TileMap_Grid _mapCenterGrid;
        /// <summary>
        /// Scale _shou had when spawned. _shou is shrunk to zero while hidden and later restored to
        /// this value by tween or direct assignment.
        /// </summary>
        private Vector3 _shouInitScale;
        private float _startFarClipPlane = 0;
        void Start()
        {
            _startFarClipPlane = Glb<Game_CamMgr>.Inst.rCam.farClipPlane;
            _player = Game_Level.rwInst.rPlayer;
            var map = Game_Level.rwInst.rEndMap;
            _mapCenterGrid = map.getGrid(map.rData._bossGridPos.x, map.rData._bossGridPos.y);
            // _player and _mapCenterGrid must be set before this line, because the coroutine
            // reaches coOnReady, which reads both, before its first yield.
            StartCoroutine(coBossBattle());
        }

        private void initBoss()
        {
            // One entry from the level's boss list supplies level, quality and powers to both
            // spawned roles, so _shenti and _shou share the same stats.
            var bossData = Game_Level.rwInst.rData._rBoss.randChoose();
            var prefab = UnityEngine.Object.Instantiate(Vals_SeasonBoss_3.Inst._seasonBossCfg_shenti._monRef.loaded, Const._objInitPos, Quaternion.identity);
            this._shenti = prefab.GetComponent<Game_Role>();
            this._shenti.setLv(bossData._lv, bossData._quality, bossData._exPower, bossData._equipPower);
            this._shenti.initSkills();
            this._shenti.rwDropTpye = eRoleDropType.boss;
            Game_Level.rwInst.addLevelBuff(_shenti);
            Game_Level.rwInst.addLevelSkill(_shenti);
            // Nothing in this class clears _shenti's stealth or damage-ignoring flags.
            this._shenti.rwStealth = true;
            this._shenti.rwIgnoreDamage = true;
            if(this._shenti.rAi != null)
            {
                this._shenti.rAi.to(false);
            }
            var prefab2 = UnityEngine.Object.Instantiate(Vals_SeasonBoss_3.Inst._seasonBossCfg_shou._monRef.loaded, Const._objInitPos, Quaternion.identity);
            this._shou = prefab2.GetComponent<Game_Role>();
            this._shou.setLv(bossData._lv, bossData._quality, bossData._exPower, bossData._equipPower);
            this._shou.initSkills();
            this._shou.rwDropTpye = eRoleDropType.boss;
            // Captured before the scale is zeroed, because both cutscenes restore _shou to exactly
            // this value.
            _shouInitScale = this._shou.rTrans.localScale;
            this._shou.rTrans.localScale *= 0;
            this._shou.rwStealth = true;
            this._shou.rMisc._isCheckRole = false;
            // Only _shou is added to the level's boss dictionary and reported through
            // onCreateBossEvent.
            Game_Level.rwInst.addInBossDic(_shou, false);
            Game_Level.rwInst.addLevelBuff(_shou);
            Game_Level.rwInst.addLevelSkill(_shou);
            Game_Level.rwInst.onCreateBossEvent?.Invoke(_shou);
        }

        IEnumerator coBossBattle()
        {
            _startFarClipPlane = Glb<Game_CamMgr>.Inst.rCam.farClipPlane;
            Glb<Game_CamMgr>.Inst.rCam.farClipPlane = 200;
            yield return coOnReady();
            // Bosses spawn only after coOnReady returns. Unless the entrance is skipped, that
            // means after the player has come within 5 units of the arena center.
            initBoss();
            // Mana cost and damage calculation stay stopped through the entrance cutscene and are
            // released just before the fight loop.
            Game_GlbRtData._gStopManaCost = true;
            Game_GlbRtData._gStopCalDamage = true;
            yield return coBoss_enter();
            Ui_CgMode.showCgMask(false, 0.4f);
            Glb<Ui_Battle>.Inst.wCanTouch = true;
            Glb<Ui_Battle>.Inst.gameObject.to(true);
            Glb<Ui_BossStatus>.Inst.gameObject.to(true);
            Glb<Game_CamMgr>.Inst.rwLookTrans = _player.rTrans;
            Glb<Game_CamMgr>.Inst.changeCamState("theVoid_first", 2);

            if (_player.rAi != null)
            {
                _player.rAi.to(true);
            }
            Game_GlbRtData._gStopManaCost = false;
            Game_GlbRtData._gStopCalDamage = false;

            bool secondState = false;
            while (Game_Level.rwInst != null && !Game_Level.rwInst.NoBoss())
            {
                // Below the threshold, _shenti follows a fixed offset from a living player. Lerp
                // with a constant factor covers that fraction of the remaining gap each frame.
                // With a factor of 0.1 and a 10-unit gap, it moves 1 unit this frame and 0.9 the
                // next, so its pace depends on frame rate.
                if (!checkHP(_shou) && _player != null && _player.rIsAlive)
                {
                    var position = _player.rTrans.position + Vals_SeasonBoss_3.Inst._shentiRelativePlayerPos;
                    _shenti.rTrans.position = Vector3.Lerp(_shenti.rTrans.position,position, Vals_SeasonBoss_3.Inst._lerpSpeed);
                }
                // secondState lets the cutscene play at most once. The loop is suspended until the
                // cutscene finishes, so no following runs during it.
                if (checkHP(_shou) && !secondState)
                {
                    yield return coBoss_secondState();
                    secondState = true;
                }

                if (secondState)
                {
                    var pos = _mapCenterGrid.rCenterPos.fitOnTerrain() + Vals_SeasonBoss_3.Inst._shentiSecondPos;
                    if (_shenti.rTrans != null)
                    {
                        _shenti.rTrans.position = Vector3.Lerp(_shenti.rTrans.position, pos, Vals_SeasonBoss_3.Inst._lerpSpeed);
                    }
                }
                yield return null;
            }
            
            Game_GlbRtData._gStopCalDamage = true;
            Game_GlbRtData._gStopManaCost = true;
            //清除boss对象 
            Ex.fmod_stop("bgm");
            GameRolesManager.killAllMon();
            Glb<Game_CamMgr>.Inst.rCam.farClipPlane = _startFarClipPlane;
            if (Game_Level.rwInst != null)
            {
                yield return Game_Level.rwInst.coOnLevelClear();
            }
            CommonCode.Ex_GameObject.safeDestory(gameObject);
        }

        /// <summary>
        /// True once current HP (rtHp) divided by max HP (hp) falls below _HPRate. The same test
        /// gates both _shenti's following and the start of the second state.
        /// </summary>
        private bool checkHP(Game_Role boss)
        {
            var hp = boss.getFData().getProp(eRolePropType.rtHp, boss);
            var fullHp = boss.getFData().getProp(eRolePropType.hp, boss);
            var rate = hp / fullHp;
            return rate < Vals_SeasonBoss_3.Inst._HPRate;
        }

        /// <summary>
        /// Opens every loaded map, locks the player's AI position to the arena center and sends
        /// each living summon of the player there by a Move state change. UI hiding and the CG mask
        /// apply only when the entrance is not skipped.
        /// </summary>
        IEnumerator coOnReady()
        {
            //开场
            if (!Game_SaveLoad.isSkipBossEnter)
            {
                Glb<Ui_Battle>.Inst.wCanTouch = false;
                Glb<Ui_Battle>.Inst.gameObject.to(false);
                Ui_CgMode.showCgMask(true);
            }

            Ex.fmod_stop("bgm");
            Ex.fmod_play("onBossComing", Vals_Audio.Inst["onBossComing"]);
            foreach (var map in Game_Level.rwInst.loadedMap)
            {
                map.rwIsOpen = true;
            }

            _player.rAi.rwLockPos = _mapCenterGrid.rCenterPos.fitOnTerrain();
            foreach (var mem in GameRolesManager.rTeam_0)
            {
                if (mem != null && mem.rIsAlive)
                {
                    if (_player.mySummon(mem))
                    {
                        if (mem.rAi != null)
                        {
                            mem.rAi.changeState(AI_State_Type.Move, _mapCenterGrid.rCenterPos.fitOnTerrain());
                        }
                    } 
                }
            }

            Glb<Game_CamMgr>.Inst.rwLookTrans = _player.rTrans;
            Glb<Game_CamMgr>.Inst.changeCamState("low");

            //等待角色进入指定区域
            if (!Game_SaveLoad.isSkipBossEnter)
            {
                // Waits frame by frame until the player is within 5 units of the locked center. A
                // skipped entrance returns at once.
                while (Vector3.Distance(_player.rTrans.position,_player.rAi.rwLockPos) > 5)
                {
                    yield return null;
                }
            }
        }

        IEnumerator coBoss_enter()
        {
            yield return null;
            if (_shou.rAi != null)
            {
                _shou.rAi.to(false);
            }
            Glb<Ui_BossStatus>.Inst.gameObject.to(false);
            setPlayerTeamState(false);

            var enterPos = _mapCenterGrid.rCenterPos.fitOnTerrain();
            var initPos = enterPos;
            var stopPos = enterPos;
            // stopPos keeps the center's x and z but a fixed height of 2, the point where _shou
            // finishes its entrance.
            stopPos.y = 2;
            if (!Game_SaveLoad.isSkipBossEnter)
            {
                Ex.fmod_play("", Vals_Audio.Inst["onBossWoosh"]);
                
                // The rise starts 22 units under the center. With the center at height 3, _shou
                // starts at -19 and _shenti at -19 plus its player offset.
                initPos.y -= 22;
                _shenti.rTrans.position = initPos + Vals_SeasonBoss_3.Inst._shentiRelativePlayerPos;
                _shou.rTrans.position = initPos;
                _shenti.faceTo(Game_Level.rwInst.getPlayerStartPos());
                _shou.faceTo(Game_Level.rwInst.getPlayerStartPos());

                // Camera, light and fog blend over 3 seconds (4 × 0.75). The rise tween also lasts
                // 3 seconds after a 1-second delay, so it ends at 4 seconds, exactly when the wait
                // below releases.
                float initTime = 4;
                Glb<Game_CamMgr>.Inst.rwLookTrans = _shenti.rTrans;
                Glb<Game_CamMgr>.Inst.changeCamState("theVoid_enter", initTime * 0.75f);
                Glb<Game_LightMgr>.Inst.rwChaseTrans = null;
                Glb<Game_LightMgr>.Inst.changeLightState("theVoid_enter", true, initTime * 0.75f);
                Glb<Game_LightMgr>.Inst.changeFog("theVoid_enter", initTime * 0.75f);
                Glb<Game_LightMgr>.Inst.setCgMode(true);
                _shenti.changeAni("rc_xh", true);
                _shenti.rTrans.DOMove(enterPos + Vals_SeasonBoss_3.Inst._shentiRelativePlayerPos, initTime * 0.75f).SetDelay(1).SetEase(
                    Ease.Linear).OnStart(() =>
                {
                    Ex.fmod_play("onBossShow", Vals_Audio.Inst["onBossShow"]);
                    Glb<Game_CamMgr>.Inst.hitShake(Vals_SeasonBoss_3.Inst._enterShake._time, Vals_SeasonBoss_3.Inst._enterShake._power, Vals_SeasonBoss_3.Inst._enterShake._shakeRate, Vals_SeasonBoss_3.Inst._enterShakeCurve);
                });
                yield return new WaitForSeconds(initTime);

                // playAnimation returns the clip's duration, so each such wait holds until that
                // clip has played once.
                yield return new WaitForSeconds(playAnimation(_shenti, "rc_luodi"));
                // The temporary base skill is used on the player here and cleared after both
                // branches rejoin.
                var skill = _shenti.setTempBaseSkill(Vals_SeasonBoss_3.Inst._firstAreaSkill.loaded, true);
                if (skill != null)
                {
                    skill.use(true, _player);
                }
                // The shake and the eye sound fire from the clip event whose name before '#' is
                // houjiao.
                yield return new WaitForSeconds(playAnimation(_shenti, "rc_houjiao", "houjiao",
                    () =>
                    {
                        Glb<Game_CamMgr>.Inst.hitShake(Vals_SeasonBoss_3.Inst._enterShake2._time,
                            Vals_SeasonBoss_3.Inst._enterShake2._power, Vals_SeasonBoss_3.Inst._enterShake2._shakeRate);
                        Ex.fmod_play(Vals_SeasonBoss_3.Inst._sndOpenEye, _shenti);
                    }));
                
                // _shou reappears at the center offset by (-2, 5, 2) while still at zero scale.
                // Over 1 second it then grows back and moves to stopPos.
                var initPos2 = _mapCenterGrid.rCenterPos.fitOnTerrain() + new Vector3(-2, 5, 2);
                _shou.rTrans.position = initPos2;
                Glb<Game_CamMgr>.Inst.rwLookTrans = _shou.rTrans;
                Glb<Game_CamMgr>.Inst.changeCamState("theVoid_first", 0.3f);
                Glb<Game_LightMgr>.Inst.rwChaseTrans = _player.rTrans;
                Glb<Game_LightMgr>.Inst.changeLightState("theVoid_first", true, 2);
                Glb<Game_LightMgr>.Inst.changeFog("theVoid_first", 2);
                
                if (Vals_SeasonBoss_3.Inst._shouEnterFxPfb.loaded)
                {
                    initTime = 1;
                    Vals_SeasonBoss_3.Inst._shouEnterFxPfb.loaded.instFx(initPos2, 1);
                    yield return new WaitForSeconds(initTime);
                }
                
                initTime = 1;
                _shou.changeAni("rc_xh", true);
                _shou.rTrans.DOMove(stopPos, initTime).SetEase(Ease.Linear);
                _shou.rTrans.DOScale(_shouInitScale, initTime).SetEase(Ease.Linear);
                yield return new WaitForSeconds(initTime);

                yield return new WaitForSeconds(playAnimation(_shou, "rc_luodi"));
            }
            else
            {
                // For a skipped entrance, the same end positions, scale and skill use are applied
                // at once, with no tweens, animations or waits.
                _shenti.rTrans.position = enterPos + Vals_SeasonBoss_3.Inst._shentiRelativePlayerPos;
                var skill = _shenti.setTempBaseSkill(Vals_SeasonBoss_3.Inst._firstAreaSkill.loaded, true);
                if (skill != null)
                {
                    skill.use(true, _player);
                }
                _shou.rTrans.position = stopPos;
                _shou.rTrans.localScale = _shouInitScale;
                
                Glb<Game_CamMgr>.Inst.changeCamState("theVoid_first", 0.3f);
                Glb<Game_LightMgr>.Inst.rwChaseTrans = _player.rTrans;
                Glb<Game_LightMgr>.Inst.changeLightState("theVoid_first", true, 2);
                Glb<Game_LightMgr>.Inst.changeFog("theVoid_first", 2);
            }
            
            // Both branches end here: _shou loses stealth and is checked again, the temporary
            // skill is cleared, both bosses are notified with enterPos and the team is released.
            _shou.rwStealth = false;
            _shou.rMisc._isCheckRole = true;
            Ex.fmod_stop("onBossComing");
            Ex.fmod_play("", Vals_Audio.Inst["onBossEnter"]);
            Ex.fmod_stop("onBossShow");
            Glb<Game_LightMgr>.Inst.setCgMode(false);
            _shenti.setTempBaseSkill(Vals_SeasonBoss_3.Inst._firstAreaSkill.loaded, false);
            //降落完成准备开始
            if (_shou.rAi != null)
            {
                _shou.rAi.to(true);
            }
            _shenti.notify("msg_on_bossEnter", enterPos);
            _shou.notify("msg_on_bossEnter", enterPos);
            setPlayerTeamState(true);
            Ex.fmod_play("bgm", Vals_Audio.Inst["bgm_boss"]);
        }

        /// <summary>
        /// Stops mana and damage, hides the UI and halts both bosses and the team. _shou plays
        /// ji_tc and drops to zero scale. _shenti then moves for 3 seconds to the center plus
        /// _shentiSecondPos while an area effect, camera, light and fog change. It lands and uses
        /// the second area skill, and _shou returns with ji_rc. Everything switched off at the
        /// start is switched back on at the end.
        /// </summary>
        IEnumerator coBoss_secondState()
        {
            Ex.fmod_play(Vals_SeasonBoss_3.Inst._sndHalfHP, _shenti);
            Game_GlbRtData._gStopManaCost = true;
            Game_GlbRtData._gStopCalDamage = true;
            Glb<Ui_Battle>.Inst.wCanTouch = false;
            Glb<Ui_Battle>.Inst.gameObject.to(false);
            Glb<Ui_BossStatus>.Inst.gameObject.to(false);
            Ui_CgMode.showCgMask(true);
            
            _shenti.actionStop();
            _shou.actionStop();
            _shou.rwStealth = true;
            _shou.rMisc._isCheckRole = false;
            if (_shenti.rAi != null)
            {
                _shenti.rAi.to(false);
            }
            if (_shou.rAi != null)
            {
                _shou.rAi.to(false);
            }
            setPlayerTeamState(false);
            
            Glb<Game_CamMgr>.Inst.rwLookTrans = _player.rTrans;
            float time = playAnimation(_shou, "ji_tc");
            yield return new WaitForSeconds(time);
            
            _shou.rTrans.localScale *= 0;
            
            var pos = _mapCenterGrid.rCenterPos.fitOnTerrain();
            
            time = 3;
            playAnimation(_shenti, "rc_xh", null, ()=>
            {
                Glb<Game_CamMgr>.Inst.hitShake(Vals_SeasonBoss_3.Inst._enterShake3._time,
                    Vals_SeasonBoss_3.Inst._enterShake3._power, Vals_SeasonBoss_3.Inst._enterShake3._shakeRate);
            });
            // The move time matches the 3-second wait below, so _shenti arrives just as the wait
            // ends.
            _shenti.rTrans.DOMove(pos + Vals_SeasonBoss_3.Inst._shentiSecondPos, time);
            var secondArea = Vals_SeasonBoss_3.Inst._secondAreaInitFxPfb.loaded.instFx(pos, 10).GetComponent<Game_Fx>();
            Glb<Game_CamMgr>.Inst.rwLookTrans = secondArea.transform;
            Glb<Game_CamMgr>.Inst.changeCamState("theVoid_change", time);
            Glb<Game_LightMgr>.Inst.changeLightState("theVoid_second", true, time);
            Glb<Game_LightMgr>.Inst.changeFog("theVoid_second", time);
            
            yield return new WaitForSeconds(time);
            
            time = playAnimation(_shenti, "rc_luodi", null, ()=>
            {
                Glb<Game_CamMgr>.Inst.hitShake(Vals_SeasonBoss_3.Inst._enterShake3._time,
                    Vals_SeasonBoss_3.Inst._enterShake3._power, Vals_SeasonBoss_3.Inst._enterShake3._shakeRate);
            });
                
            yield return new WaitForSeconds(time);
            
            Glb<Game_CamMgr>.Inst.rwLookTrans = _player.rTrans;
            Glb<Game_CamMgr>.Inst.changeCamState("theVoid_second", 2);
            
            // The area effect spawned for the transition is ended once the landing clip finishes.
            secondArea.selfEnd();
            
            var skill = _shenti.setTempBaseSkill(Vals_SeasonBoss_3.Inst._secondAreaSkill.loaded, true);
            if (skill != null)
            {
                skill.use(true, _player);
            }

            time = playAnimation(_shenti, "rc_houjiao", null, ()=>
            {
                Glb<Game_CamMgr>.Inst.hitShake(Vals_SeasonBoss_3.Inst._enterShake3._time,
                    Vals_SeasonBoss_3.Inst._enterShake3._power, Vals_SeasonBoss_3.Inst._enterShake3._shakeRate);
            });
            yield return new WaitForSeconds(time);
            
            _shou.rTrans.localScale = _shouInitScale;
            yield return new WaitForSeconds(playAnimation(_shou, "ji_rc"));
            _shenti.setTempBaseSkill(Vals_SeasonBoss_3.Inst._secondAreaSkill.loaded, false);
            
            Glb<Ui_Battle>.Inst.gameObject.to(true);
            Glb<Ui_BossStatus>.Inst.gameObject.to(true);
            Ui_CgMode.showCgMask(false, 0.5f);
            setPlayerTeamState(true);
            _shou.rwStealth = false;
            _shou.rMisc._isCheckRole = true;
            if (_shenti.rAi != null)
            {
                _shenti.rAi.to(true);
            }
            if (_shou.rAi != null)
            {
                _shou.rAi.to(true);
            }
            Game_GlbRtData._gStopManaCost = false;
            Game_GlbRtData._gStopCalDamage = false;
            Glb<Ui_Battle>.Inst.wCanTouch = true;
        }

        /// <summary>
        /// Plays clipName once on the role and returns the clip's duration for callers to wait on.
        /// Each call adds a handler to the returned track entry. The handler splits a Spine event's
        /// name on '#' and calls evt when the first part equals key, so an event named houjiao#1
        /// triggers the callback for key houjiao.
        /// </summary>
        private float playAnimation(Game_Role role, string clipName, string key = "", Action evt = null)
        {
            var track = role.changeAni(clipName, false);
            track.Event += (trackEntry, e) =>
            {
                string[] strArr = e.Data.Name.Split('#');
                if (key.isNotNull() && strArr[0] == key)
                {
                    evt();
                }
            };
            return track.Animation.Duration;
        }

        /// <summary>
        /// Applies setRoleState to the player, then to each living summon of the player found in
        /// rTeam_0. Summons are gathered into a separate list first, and each is rechecked for
        /// being alive and a summon before its state changes.
        /// </summary>
        private void setPlayerTeamState(bool open)
        {
            setRoleState(_player, open);
            List<Game_Role> summonList = new List<Game_Role>();
            foreach (var mem in GameRolesManager.rTeam_0)
            {
                if (mem != null && mem.rIsAlive)
                {
                    if (_player.mySummon(mem))
                    {
                        summonList.Add(mem);
                    }
                }
            }

            for (int i = summonList.Count - 1; i >= 0; i--)
            {
                var mem = summonList[i];
                if (mem != null && mem.rIsAlive)
                {
                    if (_player.mySummon(mem))
                    {
                        setRoleState(mem, open);
                    }
                }
            }
        }

        /// <summary>
        /// Closing stops the role's current action, passes false to its AI and calls changeAni with
        /// an empty clip name. Opening only passes true to the AI when one exists.
        /// </summary>
        private void setRoleState(Game_Role role, bool open)
        {
            if (open)
            {
                if (role.rAi != null)
                {
                    role.rAi.to(true);
                }
            }
            else
            {
                role.actionStop();
                if (role.rAi != null)
                {
                    role.rAi.to(false);
                }
                role.changeAni("", true);
            }
        }
    }
}
