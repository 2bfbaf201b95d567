/*
 * Handles a role's death, revival, fake-death recovery, skill casting and fake-player checks. A
 * kill first tears down the status UI, buffs, freeze, roster entry, grid occupancy and layer, then
 * picks a death presentation: types_kill spawns effects and an animation, then either throws the
 * body with a tween or launches its rigidbody and calls bodySink, which later lowers the body and
 * then hides or destroys it. The last boss instead may wait for a guide talk, kills all monsters
 * and flies the corpse before dropping treasure. revive and fakeDeadRecovery undo the death state
 * and refill runtime stats from their maximum values. action, actionStop and coAction share
 * _actionSkill and _coAction, so at most one tracked skill coroutine runs, and they restore the
 * invincibility flags when a skill ends or is stopped.
 */
using DG.Tweening;
using Shimmer;
using Sirenix.OdinInspector;
using Spine;
using System;
using System.Collections;

using System.Collections.Generic;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public partial class Game_Role : Game_Cell
    {
        /// <summary>
        /// Hides the role when b is true and shows it again when b is false: sets Spine alpha to 0
        /// or 1 and sets the collider, _isCheckRole and the arrow stack object to the opposite of
        /// b. When checkFakePlayer() is true it returns with nothing changed.
        /// </summary>
        public void disappear(bool b = true)
        {
            if(checkFakePlayer())
            {
                return;
            }
            // revive and the end of an all-invincible skill set rwStealth back to rInitStealth,
            // which can override this value.
            rwStealth = b;
            _ani.SetSpineAlpha(b ? 0 : 1);
            if (rMisc != null)
            {
                // The collider and the arrow stack are optional, so each is tested through Unity's
                // object truthiness before it is used.
                if (rMisc._col)
                    rMisc._col.enabled = !b;
                rMisc._isCheckRole = !b;
                if (rMisc._arrowStack)
                    rMisc._arrowStack.gameObject.to(!b);
            }
        }


        /// <summary>
        /// Arena version of the kill teardown. It matches the onKill closure in kill, except that
        /// it always calls addGc, with no revive check, and always ends with a fly freeze. It never
        /// calls types_kill, bodySink or the boss path.
        /// </summary>
        public void arena_kill(Game_RoleSkill skill, Vector3 forceVec, eKillType killType)
        {
            // The status UI is destroyed and its reference set to null first, so nothing later in
            // the teardown can reach the destroyed object.
            if (_uiStatus != null)
            {
                _uiStatus.gameObject.safeDestory();
                _uiStatus = null;
            }
            Game_ExFunc.closeMsgBox();
            clearBuffs();
            //清空血条
            Ex.setProp(this.getFData(false), eRolePropType.rtHp, (float)-1);
            clearFreeze();
            // The role leaves the active roster and is then passed to addGc. revive calls
            // GameRolesManager.reg to add it back.
            GameRolesManager.remove(this);
            GameRolesManager.addGc(this);


            if (rAi != null)
            {
                rAi.to();
            }
            _trans.DOKill();
            actionStop();
            // Grid occupancy is cleared only while this role is still the occupant, so a role that
            // has already taken the grid is not evicted.
            if (rwStandGrid!=null && rwStandGrid.rwObj == this)
                rwStandGrid.rwObj = null;
            Ex.fmod_play(this, "die");
            // The team layer is replaced here. revive restores it from its team argument.
            gameObject.layer = (int)eLayer.voidness;
            // Builds the launch vector: the vector is flattened, normalized, only z is scaled by
            // 40, and y is set to 3. Example: (3, 5, 4) becomes (3, 0, 4), then (0.6, 0, 0.8),
            // then (0.6, 0, 32), then (0.6, 3, 32).
            forceVec.y = 0;
            forceVec.Normalize();
            forceVec.z *= 40;
            forceVec.y = 3;
            // The body is thrown using the fly freeze type with the vector built above.
            freeze(skill, eRoleFreezeType.fly, true, forceVec, 0.4f, -1f, false);
        }


        //死亡结算
        public void kill(Game_Role beKilled)
        {
            //击杀数自增
            if (
                Game_Level.rwInst && Game_Level.rwInst.rPlayer != null
                && Game_ExFunc.getSelfLayer(Game_Level.rwInst.rPlayer) == Game_ExFunc.getSelfLayer(this)
                && Game_ExFunc.getSelfLayer(Game_Level.rwInst.rPlayer) != Game_ExFunc.getSelfLayer(beKilled))
            {
                // Kills count only when a level and its player exist, this killer shares the
                // player's layer, and the victim is on a different layer. Kills are reported in
                // batches: the counter goes from 0 to 11 over eleven kills, and on the twelfth
                // kill 11 > 10 holds, so 12 is reported and the counter resets to 0. Each report
                // therefore covers twelve kills.
                if (_taskEventKillCount > 10)
                {
                    Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.killMon, 0, -1, _taskEventKillCount + 1);
                    _taskEventKillCount = 0;
                }
                else
                {
                    ++_taskEventKillCount;
                }
            }


            // Raised on every call, whether or not the kill was counted.
            onKillCallBack?.Invoke();
        }


        /// <summary>
        /// revive clears this flag together with rwIsKilled.
        /// </summary>
        public bool rwInKilling { get; set; }


        //统一杀死接口
        public void kill(Vector3 forceVec = default(Vector3), eKillType killType = eKillType.normal)
        {
            // The status UI is removed at once, even when the rest of the teardown waits for the
            // boss-death guide talk below.
            if (_uiStatus != null)
            {
                _uiStatus.gameObject.safeDestory();
                _uiStatus = null;
            }
            // The teardown is held in a closure so it can run right away or later from the
            // guide-talk callback.
            Action onKill = () =>
            {

                clearBuffs();
                //清空血条
                Ex.setProp(this.getFData(false), eRolePropType.rtHp, (float)-1);
                clearFreeze();
                GameRolesManager.remove(this);
                // Only the level's current player, and only when isCanRevive is true, stays out of
                // addGc. Every other role is added, including when no level or player exists.
                if ((!Game_Level.rwInst || !Game_Level.rwInst.rPlayer || this != Game_Level.rwInst.rPlayer || !isCanRevive))
                {
                    GameRolesManager.addGc(this);
                }

                if (rAi != null)
                {
                    rAi.to();
                }
                _trans.DOKill();
                actionStop();
                if (rwStandGrid != null && rwStandGrid.rwObj == this)
                    rwStandGrid.rwObj = null;

                Ex.fmod_play(this, "die");
                gameObject.layer = (int)eLayer.voidness;
                // A timeOut kill gets only the shared teardown above: no death animation, effects,
                // sink or boss handling.
                if (killType == eKillType.timeOut)
                {

                }
                else
                {
                    // Any role whose drop type is not boss takes the regular death presentation.
                    if (rwDropTpye != eRoleDropType.boss)
                    {
                        types_kill(forceVec, killType);
                    }
                    else
                    {
                        // A boss that is not the last one has its boss state updated and then dies
                        // like a regular role. The return skips the final-boss sequence below.
                        if (!Game_Level.rwInst.isLastBoss())
                        {
                            Game_Level.rwInst.changeBossState(this, true);
                            types_kill(forceVec, killType);
                            return;
                        }



                        // Final-boss sequence: plays the death animation if the role has it, plays
                        // the boss-death audio, runs the kill time curve, kills the remaining
                        // monsters and flies the corpse.
                        Game_Level.rwInst.changeBossState(this, true);
                        // Falls back to "si" when _dead is empty, and plays the animation only if
                        // hasAni finds it.
                        string aniName = _ani._dead.Length != 0 ? _ani._dead[0] : "si";
                        if (hasAni(aniName))
                            changeAni(aniName, false);
                        Ex.fmod_play("", Vals_Audio.Inst["onBossDie"]);

                        Glb.glbInst(Vals.Inst._ui_refs._uiOnBossKilled.loaded);
                        // Time is driven by _killBossTimeCurve over Vals.Inst._killTime, starting
                        // from 0.
                        Game_ExFunc.timeCtrl(0, Vals.Inst._killTime, Vals.Inst._curves._killBossTimeCurve);

                        // 杀死所有怪
                        GameRolesManager.killAllMon();
                        // The last boss is always passed to addGc, after every other monster has
                        // been killed.
                        GameRolesManager.addGc(this);



                        // Same flattening as in arena_kill, but scaled from configuration: z is
                        // multiplied by _deadFlyVec.z, y is replaced by _deadFlyVec.y, and
                        // _deadFlyVec.x goes to coFreezeFly. Example with _deadFlyVec = (0.5, 4,
                        // 20): (0, 0, -2) becomes (0, 0, -1), then (0, 0, -20), then (0, 4, -20).
                        forceVec.y = 0;
                        forceVec.Normalize();
                        forceVec.z *= Vals.Inst._deadFlyVec.z;
                        forceVec.y = Vals.Inst._deadFlyVec.y;
                        // The callback runs after the flight and uses the corpse's final position
                        // for the treasure drop, so the drop happens where the body lands.
                        StartCoroutine(coFreezeFly(null, forceVec, Vals.Inst._deadFlyVec.x, 0, false, () =>
                        {
                            Glb<Game_CamMgr>.Inst.hitShake(1.0f, 0.6f, 18);

                            Game_Level.rwInst.dropBossTreasue(_trans.position);
                            Ex.fmod_play("", Vals_Audio.Inst["onLevelVictory"]);
                        }));

                        // Runs right away, while the corpse is still in flight.
                        changeToDeadHsb();

                    }
                }

            };


            // The boss-death guide talk applies only to a last-boss kill that is not a timeout. If
            // the guide id is positive and the talk has not been completed, time is slowed almost
            // to a stop and the whole teardown is deferred to the talk's callback. That callback
            // also raises onRoleKilled with a null killer.
            if (killType != eKillType.timeOut && rwDropTpye == eRoleDropType.boss && Game_Level.rwInst.isLastBoss())
            {
                int guideId = Game_Level.rwInst.rData._guideTalkID_bossDead;
                if (guideId > 0 && !Game_SaveLoad.isGuideTalkComplete(guideId))
                {
                    Game_ExFunc.timeScaleSet(0.0001f);
                    Ui_Guide_Talk.showGuide(guideId, () =>
                    {
                        onKill();
                        Game_Event.onRoleKilled(null, this, 0, eDamageType.anyType);
                    });

                    // Returning here stops onKill from also running right away, which would run
                    // the teardown twice.
                    return;
                }
            }
            // Every other case tears down at once.
            onKill();
        }

        /// <summary>
        /// Regular death presentation. The kill type becomes an index into the kill effect, death
        /// animation and kill config tables. The effects are spawned per type, and then the role
        /// either ends with the sumoSA tween or gets its rigidbody launched, with grid occupancy
        /// cleared on both paths.
        /// </summary>
        void types_kill(Vector3 forceVec, eKillType killType)
        {
            // With the None version, chop, slash and pierce are downgraded to normal, so they use
            // normal's table index, animation and effect branch.
            if (Vals.Inst._versionType._curVersion == versionType.None)
            {
                if (eKillType.chop == killType || eKillType.slash == killType || eKillType.pierce == killType)
                {
                    killType = eKillType.normal;
                }
            }

            // onDead is raised before any effect or animation, for every kill type that reaches
            // this method.
            onDead?.Invoke();

            // The enum's integer value is used as the index into _roleKillFx, _dead and
            // _roleKillCfg, so the enum order must match those tables.
            int index = (int)killType;
            index = Mathf.Clamp(index, 0, Vals.Inst._roleKillFx.Length);
            GameObject proxyDieEffect = null;
            RefGameObject dieEffect = null;
            // A proxy effect takes priority. Without one, the table effect for the index is used,
            // and a loaded _specialDeadFx replaces it.
            if (dieEffectProxy != null)
            {
                proxyDieEffect = dieEffectProxy();
            }
            if (proxyDieEffect == null)
            {
                var valDieEffect = Vals.Inst._roleKillFx.getVal(index);
                if (_misc._specialDeadFx.loaded != null)
                    valDieEffect = _misc._specialDeadFx;
                dieEffect = valDieEffect;
            }
            // The default death animation is the first entry of _dead, or "si" if _dead is empty.
            // sumoSA asks for slot 5 instead. This value is then passed to getVal alongside the
            // kill index.
            string ani = _ani._dead.Length != 0 ? _ani._dead[0] : "si";
            if (killType == eKillType.sumoSA)
            {
                ani = _ani._dead.getVal(5, ani);
            }
            var trackEntry = changeAni(_ani._dead.getVal(index, ani), false);
            if (trackEntry != null)
            {
                trackEntry.Event += (entry, e) =>
                {
                };
            }

            // The config chosen by the same index supplies the sumoSA throw values and the
            // rotation power for the rigidbody launch.
            var killCfg = Vals.Inst._roleKillCfg[index];
            switch (killType)
            {
                // Effect at the hit position, skipped when the frame is busy at Middle level. The
                // body starts sinking after 1 second.
                case eKillType.normal:
                    //fx
                    if (!FrameHelper.IsFrameBusy(EBusyLevel.Middle))
                    {
                        if (proxyDieEffect == null)
                        {
                            SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(dieEffect, rHitPos);
                        }
                        else
                        {
                            GameObject.Instantiate(proxyDieEffect, rHitPos, Quaternion.identity);
                        }
                    }
                    //fz
                    {
                        bodySink(1);
                    }
                    break;
                // Same as normal, but the effect spawns at the role's transform position rather
                // than the hit position.
                case eKillType.blunt:
                    //fx
                    if (!FrameHelper.IsFrameBusy(EBusyLevel.Middle))
                    {
                        if (proxyDieEffect == null)
                        {
                            SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(dieEffect, rTrans.position);
                        }
                        else
                        {
                            GameObject.Instantiate(proxyDieEffect, rTrans.position, Quaternion.identity);
                        }
                    }
                    //fz
                    {
                        bodySink(1);
                    }
                    break;
                case eKillType.pierce:
                    //fx

                    if (!FrameHelper.IsFrameBusy(EBusyLevel.Middle))
                    {
                        if (proxyDieEffect == null)
                        {
                            SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(dieEffect, rHitPos);
                        }
                        else
                        {
                            GameObject.Instantiate(proxyDieEffect, rHitPos, Quaternion.identity);
                        }
                    }
                    //fz
                    {
                        bodySink(1);
                    }
                    break;
                // Also spawns _misc._deadFx from the pool. Both effects are inside the frame-busy
                // check.
                case eKillType.chop:
                    //fx

                    if (!FrameHelper.IsFrameBusy(EBusyLevel.Middle))
                    {
                        if (proxyDieEffect == null)
                        {
                            SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(dieEffect, rHitPos);
                        }
                        else
                        {
                            GameObject.Instantiate(proxyDieEffect, rHitPos, Quaternion.identity);
                        }
                        SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(_misc._deadFx, rHitPos);
                    }
                    //fz
                    {
                        bodySink(1);
                    }
                    break;
                // A loaded _deadFx is instantiated directly here rather than taken from the pool.
                case eKillType.slash:
                    //fx
                    if (!FrameHelper.IsFrameBusy(EBusyLevel.Middle))
                    {
                        if (proxyDieEffect == null)
                        {
                            SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(dieEffect, rHitPos);
                        }
                        else
                        {
                            GameObject.Instantiate(proxyDieEffect, rHitPos, Quaternion.identity);
                        }
                        if (_misc._deadFx.loaded != null)
                        {
                            GameObject.Instantiate(_misc._deadFx.loaded, rHitPos, Quaternion.identity);
                        }
                    }
                    //fz
                    {
                        bodySink(1);
                    }
                    break;
                // Fire, ice and dark spawn their effects with no frame-busy check.
                case eKillType.fire:
                    {
                        //fx
                        if (proxyDieEffect == null)
                        {
                            SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(dieEffect, rHitPos);
                        }
                        else
                        {
                            GameObject.Instantiate(proxyDieEffect, rHitPos, Quaternion.identity);
                        }
                    }
                    //fz
                    {
                        bodySink(1);
                    }
                    break;
                case eKillType.ice:
                    {
                        //fx
                        if (proxyDieEffect == null)
                        {
                            SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(dieEffect, rHitPos);
                        }
                        else
                        {
                            GameObject.Instantiate(proxyDieEffect, rHitPos, Quaternion.identity);
                        }
                    }
                    //fz
                    {
                        bodySink(1);
                    }
                    break;
                // Thunder uses the stricter High busy level. Its effect is added to the fx stack
                // and parented to the role so it moves with the body. The sink waits 2 seconds.
                case eKillType.thunder:
                    {
                        //fx
                        if (!FrameHelper.IsFrameBusy(EBusyLevel.High))
                        {
                            GameObject go;
                            if (proxyDieEffect == null)
                            {
                                go = SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(dieEffect, rHitPos);
                            }
                            else
                            {
                                go = GameObject.Instantiate(proxyDieEffect, rHitPos, Quaternion.identity);
                            }
                            addFxToStack(go);
                            go.transform.parent = rTrans;
                        }
                    }
                    //fz
                    {
                        bodySink(2);
                    }
                    break;
                // Poison always spawns its effect at the transform position and parents it to the
                // role. The sink waits 2 seconds.
                case eKillType.poison:
                    {
                        //fx
                        GameObject go;
                        if (proxyDieEffect == null)
                        {
                            go = SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(dieEffect, rTrans.position);

                        }
                        else
                        {
                            go = GameObject.Instantiate(proxyDieEffect, rTrans.position, Quaternion.identity);

                        }
                        go.transform.parent = rTrans;
                    }
                    //fz
                    {
                        bodySink(2);
                    }
                    break;
                case eKillType.dark:
                    {
                        //fx
                        if (proxyDieEffect == null)
                        {
                            SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(dieEffect, rHitPos);
                        }
                        else
                        {
                            GameObject.Instantiate(proxyDieEffect, rHitPos, Quaternion.identity);
                        }
                    }
                    //fz
                    {
                        bodySink(2);
                    }
                    break;
                // The body is thrown away from the player start position by a tween rather than
                // physics, and the method returns early.
                case eKillType.sumoSA:
                    {
                        // Example: role at (4, 0, 3) and start at (0, 0, 0) gives direction (0.8,
                        // 0, 0.6). With _posPower 10 this becomes (8, 0, 6), and y is set to
                        // _posPowerY plus a random value in [-1, 1].
                        forceVec = rTrans.position - Game_Level.rwInst.getPlayerStartPos();
                        forceVec = forceVec.normalized * killCfg._posPower;
                        forceVec.y = killCfg._posPowerY + UnityEngine.Random.Range(-1f, 1f);

                        // The table effect is read again here, so _specialDeadFx does not apply to
                        // sumoSA.
                        dieEffect = Vals.Inst._roleKillFx.getVal(index);
                        //fx
                        GameObject go;
                        if (proxyDieEffect == null)
                        {
                            go = SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(dieEffect, rHitPos);
                            // If the pool returns nothing, the effect is created through instFx.
                            if (go == null)
                                go = Game_ExFunc.instFx(dieEffect, rHitPos, 1);
                        }
                        else
                        {
                            go = GameObject.Instantiate(proxyDieEffect, rHitPos, Quaternion.identity);
                        }
                        if (go != null)
                            go.transform.parent = transform;
                        // The tween runs val from 0 to 1 over 1 second. Each update moves the body
                        // by forceVec * val * dt, so the motion starts at zero and speeds up.
                        // forceVec.y drops by _rotPower * dt each update, so for this kill
                        // _rotPower acts as gravity.
                        DOTween.To(() => 0f, (float val) =>
                        {
                            var newPos = transform.position + forceVec * val * Glb.rGameDTime;
                            forceVec += Vector3.down * killCfg._rotPower * Glb.rGameDTime;
                            transform.position = newPos;
                        }, 1f, 1f).SetEase(Ease.Linear).
                            OnComplete(() =>
                            {
                                // Same keep-or-destroy test as the end of bodySink: revivable
                                // roles keep their object, and all other roles are destroyed.
                                if (_misc._isRevive || ((Game_Level.rwInst && this == Game_Level.rwInst.rPlayer) && !Check.isInArena() && isCanRevive))
                                {
                                    gameObject.to(false);
                                }
                                else
                                {
                                    gameObject.safeDestory();
                                }
                            });
                        if (rwStandGrid != null && rwStandGrid.rwObj == this)
                        {
                            rwStandGrid.rwObj = null;
                            rwStandGrid = null;
                        }
                    }
                    // Returning skips the proper dead effects and the rigidbody launch below.
                    return;
            }

            //handle properDeadFxs
            if (_misc._properDeadFxs != null)
            {
                // Each configured effect spawns at the position of its bone point.
                foreach (var elem in _misc._properDeadFxs)
                {
                    SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(elem._fxPfb, getBonePos(elem._bonePt));
                }
            }

            // Roles marked _isRevive are not launched. All others become non-kinematic with
            // gravity and start with forceVec as their velocity.
            if (_misc._rig != null && !_misc._isRevive)
            {
                _misc._rig.isKinematic = false;
                _misc._rig.useGravity = true;
                _misc._rig.velocity = forceVec;

                // Above a rotation power of 0.01 the body tumbles and a BoxCollider takes its
                // death size. Otherwise rotation is frozen so the body slides without spinning.
                if (killCfg._rotPower > 0.01f)
                {
                    var col = _misc._col as BoxCollider;
                    if (col != null)
                    {
                        col.size = _misc._deadSize;
                    }
                    // _dir is moved into camera space, and the sign of x picks the spin direction.
                    // Example: if _dir faces the camera's right, a roll of 180 with _rotPower 0.5
                    // gives +90 of impulse torque around local z.
                    Vector4 fv4 = Glb<Game_CamMgr>.Inst.rTrans.worldToLocalMatrix * _dir;
                    float rotPower = UnityEngine.Random.Range(0f, 360f) * killCfg._rotPower;
                    if (fv4.x > 0)
                    {
                        _misc._rig.AddRelativeTorque(0, 0, rotPower, ForceMode.Impulse);
                    }
                    else
                    {
                        _misc._rig.AddRelativeTorque(0, 0, -rotPower, ForceMode.Impulse);
                    }
                }
                else
                {
                    _misc._rig.freezeRotation = true;
                }
            }
            // Both the grid's occupant and this role's grid reference are cleared, so later kill
            // or revive code does not find a stale occupancy.
            if (rwStandGrid != null && rwStandGrid.rwObj == this)
            {
                rwStandGrid.rwObj = null;
                rwStandGrid = null;
            }


        }

        /// <summary>
        /// Sinks the corpse after a delay. A bodySinkProxy replaces the whole behavior. Otherwise
        /// the pending call is stored in coBodySink so revive can stop it before it hides or
        /// destroys a revived role.
        /// </summary>
        void bodySink(float delay)
        {
            if (bodySinkProxy != null)
            {
                bodySinkProxy(this);
                return;
            }

            coBodySink = CommonCode.Ex.delayCall(this, delay, () =>
            {
                // The role may have been destroyed during the delay. Unity's equality treats a
                // destroyed object as null, and _onDestroy covers destruction that has already
                // started.
                if (this == null)
                {
                    return;
                }
                if (_onDestroy)
                {
                    return;
                }


                if (_misc._rig != null)
                {
                    // Revivable roles keep their rigidbody and regain gravity. Every other role
                    // has its rigidbody removed, so the tween below moves the body freely.
                    if (_misc._isRevive || (Game_Level.rwInst && this == Game_Level.rwInst.rPlayer && !Check.isInArena()))
                    {
                        _misc._rig.useGravity = true;
                    }
                    else
                    {
                        Destroy(_misc._rig);
                    }
                }
                // Moves the body 3 units below its position at the moment the sink starts, over 1
                // second, with InQuint easing, so it lingers and then drops quickly.
                _trans.DOMoveY(_trans.position.y - 3, 1).
                    SetEase(Ease.InQuint).
                    OnComplete(() =>
                    {
                        if (gameObject == null)
                        {
                            return;
                        }
                        if (_onDestroy)
                        {
                            return;
                        }
                        // Roles flagged _isRevive, and the level player that can revive outside
                        // the arena, keep their object and take the first branch. All others go to
                        // safeDestory.
                        if (_misc._isRevive || (Game_Level.rwInst && this == Game_Level.rwInst.rPlayer && !Check.isInArena() && isCanRevive))
                        {
                            gameObject.to(false);
                        }
                        else
                        {
                            gameObject.safeDestory();
                        }
                    });
            });
        }

        #region revive
        /// <summary>
        /// Brings a killed role back on the given team. It restores visibility, flags, physics,
        /// layer and registration, stops any pending sink, refills stats, resets the animation and
        /// restarts the AI after 1 second. Example: with max hp 200 and hpRatio 0.5, rtHp becomes
        /// 100. Mana and shield are refilled to their maximums, and anger is set to 0.
        /// </summary>
        public void revive(eLayer team, float hpRatio = 1)
        {
            gameObject.to(true);
            setVisibleForStatus(true);
            resetColor();
            clearFreeze();

            rwIsKilled = false;
            rwInKilling = false;
            rwIgnoreDamage = rInitIgnoreDamage;
            // The rigidbody is made kinematic without gravity so the revived body no longer falls
            // or tumbles.
            rMisc._rig.useGravity = false;
            _misc._rig.isKinematic = true;
            rAniComp._render.enabled = true;

            // Stops the tweens, including the sink move, and the pending sink call. Without this,
            // a sink started by kill could still hide or destroy the revived role.
            _trans.DOKill();
            if (coBodySink != null)
            {
                StopCoroutine(coBodySink);
            }
            coBodySink = null;

            rwStealth = rInitStealth;
            rwFakeKill = false;
            gameObject.layer = Ex.toInt(team);

            // Adds the role back to the roster that kill removed it from.
            GameRolesManager.reg(this);
            Ex.setProp(this.getFData(false), eRolePropType.rtHp, Ex.getProp(this.getFData(false), eRolePropType.hp, this) * hpRatio);
            Ex.setProp(this.getFData(false), eRolePropType.rtMana, Ex.getProp(this.getFData(false), eRolePropType.mana, this));
            Ex.setProp(this.getFData(false), eRolePropType.rtShield, Ex.getProp(this.getFData(false), eRolePropType.shield, this));
            Ex.setProp(this.getFData(false), eRolePropType.rtAngry, 0);
            // Clearing all tracks removes the held death pose before the new animation is set.
            _ani._comp.state.ClearTracks();
            changeAni("", true, true);
            // The AI resumes only after 1 second.
            CommonCode.Ex.delayCall(this, 1, () =>
            {
                if (rAi != null)
                {
                    rAi.to(true);
                }
            });
        }
        #endregion



        #region fake-dead

        /// <summary>
        /// Coroutine that recovers a fake-killed role. It does nothing unless rwFakeKill is set. It
        /// plays the first death animation, waits delayTime, refills hp, mana, shield and anger to
        /// their maximums, refreshes the UI, clears the kill flags and resets the animation.
        /// </summary>
        public IEnumerator fakeDeadRecovery(float delayTime = 0, bool startAi = true)
        {
            if (!rwFakeKill)
                yield break;

            changeAni(rAniComp._dead[0], false);

            // WaitForSeconds uses scaled time, so the slowed time set during a kill also stretches
            // this wait.
            yield return new WaitForSeconds(delayTime);

            //balance the param
            clearFreeze();
            clearArrowStacks();
            Ex.setProp(getFData(false), eRolePropType.rtHp, Ex.getProp(getFData(false), eRolePropType.hp, this));
            Ex.setProp(getFData(false), eRolePropType.rtMana, Ex.getProp(getFData(false), eRolePropType.mana, this));
            Ex.setProp(getFData(false), eRolePropType.rtShield, Ex.getProp(getFData(false), eRolePropType.shield, this));
            // Unlike revive, which sets anger to 0, this restores anger to its maximum.
            Ex.setProp(getFData(false), eRolePropType.rtAngry, Ex.getProp(getFData(false), eRolePropType.angry, this));
            refreshUiStatus();

            rwFakeKill = false;
            rwIsKilled = false;
            _trans.DOKill();
            _ani._comp.state.ClearTracks();
            changeAni("", true, true);
            // Unlike revive, the AI restarts at once, and only when startAi is true.
            if (rAi != null & startAi)
            {
                rAi.to(true);
            }
        }
        #endregion

        #region action

        /// <summary>
        /// Returns false when the role is dead or frozen. A running skill blocks a new action,
        /// except when cancelBaseAction is set, the role has runtime skills and the running skill
        /// is the base skill.
        /// </summary>
        public bool canAction(bool cancelBaseAction = false)
        {
            if (!rIsAlive)
                return false;
            if (_curFreezeStatus != eRoleFreezeType.none)
                return false;
            if (cancelBaseAction && _rtSkills != null && _rtSkills.Count > 0 && _actionSkill == rBaseSkill)
            {
                // return true if is BaseSkillAction
            } else
            {
                if (_actionSkill)
                    return false;
            }
            return true;
        }

        public Game_RoleSkill rActionSkill
        {
            get { return _actionSkill; }
            set { _actionSkill = value; }
        }
        /// <summary>
        /// Starts a skill and returns true only if its coroutine was started. Checks run in this
        /// order: the disable properties, then, unless forced, the same-skill, running-skill and
        /// freeze checks.
        /// </summary>
        public bool action(Game_RoleSkill skill, Game_Role target = null, bool isForceAction = false)
        {
            // Raised for any skill other than the base skill, before any check, so it fires even
            // when the cast is then rejected.
            if (rBaseSkill != skill && skill != null)
            {
                onSkillCallBack?.Invoke();
            }
            if (skill == rBaseSkill)
            {
                // The property is read as a flag: any value above 0.5 blocks the base action.
                if (Ex.getProp(this.getFData(false), eRolePropType.disableBaseAction, this) > 0.5f)
                {
                    return false;
                }
            }
            else if (!skill.isDeadTriggerSkill())
            {
                // Silence blocks non-base skills and shows a hint. Skills for which
                // isDeadTriggerSkill is true skip this check.
                if (Ex.getProp(this.getFData(false), eRolePropType.disableActionSkill, this) > 0.5f)
                {
                    Game_ExFunc.popHintMsg("hint_silence", rHitPos, default, default, this);
                    return false;
                }
            }
            // isForceAction skips only the checks in this block. The disable properties above
            // still apply.
            if (!isForceAction)
            {
                if (_actionSkill == skill)
                {
                    return false;
                }
                // A running base skill may be replaced only when it offers no copy action for this
                // target. Any other running skill blocks the new one.
                if (_actionSkill != null)
                {
                    //permit base action to be followed up with clicking action.
                    if (_actionSkill != rBaseSkill || _actionSkill.getCopyAction(target) != null)
                    {
                        return false;
                    }
                }
                if (_curFreezeStatus != eRoleFreezeType.none)
                {
                    return false;
                }
            }

            // The current skill must be stopped before _actionSkill is reassigned, because
            // actionStop clears _actionSkill and would otherwise cancel the new skill.
            actionStop();
            _actionSkill = skill;
            _actionSkill.callBuffsOnCast();
            rEvtManager.onCastSkill(skill);
            // When the component is inactive, callBuffsOnCast and onCastSkill have already run and
            // _actionSkill stays set, but no coroutine is started.
            if (!isActiveAndEnabled)
            {
                return false;
            }
            // The coroutine is stored in _coAction so actionStop can stop it.
            StartCoroutine(_coAction = coAction(skill, target));
            return true;
        }
        /// <summary>
        /// Stops the current skill. When a skill is given, it stops only if that skill is the
        /// current one. A skill for which isDeadTriggerSkill is true cannot be stopped, and even
        /// its coroutine keeps running. Stopping an all-invincible skill restores the initial
        /// damage and stealth flags.
        /// </summary>
        public void actionStop(Game_RoleSkill skill = null)
        {
            if (skill != null)
            {
                if (_actionSkill != skill)
                    return;
            }
            if (_actionSkill && _actionSkill.isDeadTriggerSkill())
                return;
            if (_actionSkill != null)
            {
                _actionSkill.stopAction(true);
                if (_actionSkill.rAllTheInvincible)
                {
                    rwIgnoreDamage = rInitIgnoreDamage;
                    rwStealth = rInitStealth;
                }
                _actionSkill = null;
            }
            if (_coAction != null)
            {
                StopCoroutine(_coAction);
                _coAction = null;
            }
        }
        IEnumerator coAction(Game_RoleSkill skill, Game_Role target)
        {

            // An all-invincible skill makes the role untouchable for its duration. The initial
            // values are restored when the coroutine runs to its end or the action is stopped.
            if (skill.rAllTheInvincible)
            {
                rwIgnoreDamage = true;
                rwStealth = true;
            }
            // Records the start on the real-time clock, which time-scale changes do not affect.
            _startTime = Time.realtimeSinceStartup;

            // A positive spellSing value means the skill first runs its spell phase, with the
            // spell start time recorded, and then its action.
            if (Ex.getProp(skill.rRunData, eRoleSkillPropType.spellSing, this) > 0)
            {
                Game_Event.spellStartTime = Time.time;
                yield return skill.coSpell();
                yield return coSkillAction(skill, target);
            }
            else
            {
                yield return coSkillAction(skill, target);
            }

            // Clears the running state before notifying, so handlers of the finish message and
            // event find the role idle and can start a new action.
            _coAction = null;
            _actionSkill = null;

            notify("msg_on_finishSkill", this, target, skill);

            skill.getRtElemCharges();

            rEvtManager.onFinishSkill(skill);

            // The animation is reset to idle unless checkFakePlayer() is true.
            if (!checkFakePlayer())
            {
                changeAni("", true, true);
            }

            if (skill.rAllTheInvincible)
            {
                rwIgnoreDamage = rInitIgnoreDamage;
                rwStealth = rInitStealth;
            }
        }

        /// <summary>
        /// A skill with no form type runs the copy action for the target if there is one, and
        /// otherwise its own coAction. Every other form type runs coAction_SummonTotemTrapPortal.
        /// </summary>
        IEnumerator coSkillAction(Game_RoleSkill skill, Game_Role target)
        {
            if (skill.getFormType() == eRoleSkill_FormType.none)
            {
                var copyAction = skill.getCopyAction(target);
                if (copyAction != null)
                {
                    yield return copyAction;
                }
                else
                {
                    yield return skill.coAction(target);// self
                }
            }
            else
            {
                yield return skill.coAction_SummonTotemTrapPortal();
            }
        }
        #endregion

        #region fake role

        /// <summary>
        /// True only for a player-type role that is not the level's current player. It returns
        /// false when there is no level or player.
        /// </summary>
        public bool isFakePlayer()
        {
            if (_misc._roleType == eRoleType.player)
            {
                if (Game_Level.rwInst && Game_Level.rwInst.rPlayer != null)
                {
                    if (this != Game_Level.rwInst.rPlayer)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// True for a summon whose summoner is a fake player as defined above.
        /// </summary>
        public bool isFakeSummon()
        {
            if (_misc._roleType == eRoleType.summon)
            {
                if (rwSummoner != null && rwSummoner.isFakePlayer())
                    return true;
            }
            return false;
        }
        #endregion

    }
}
