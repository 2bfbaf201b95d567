/*
 * Runs a charge that lasts while the skill key is held; a key-release call to use clears
 * _keepAction, which ends the movement loop in coAction. Each frame the role moves along its
 * facing and mana is paid in frame-time slices. Roles in a box ahead are either hit once or
 * grabbed with a forceEx freeze and dragged by the same step. The set of affected roles is cleared
 * at each start, and stopAction releases the grabbed ones and fires the end event.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using Sirenix.OdinInspector;
using Spine;
using UnityEngine;
using UnityEngine.Serialization;

namespace JalmeDex
{
    public class Game_RoleSkill_ChargeHold : Game_RoleSkill
    {
        //---
        [Header("------")]
        [SerializeField]
        private string _clipStart;

        //---
        [SerializeField]
        protected string _clipName;

        //---
        [SerializeField]
        private float _chargeSpd = 30;

        [SerializeField]
        private float _chargeRadius = 0.1f;

        //---
        [SerializeField]
        private bool _onlyHit;

        [SerializeField]
        private RefGameObject _hitFxPfb;

        [Header("-audio-")]
        [SerializeField] private Game_RoleAudio _sndHit;
        
        //---
        private bool _keepAction;

        private Game_Fx _hintArrow;
        
        protected void Update()
        {
            updateCd();
        }

        public override bool isActionSkill()
        {
            return true;
        }

        public override bool canUse()
        {
            if (_role.getFData().getProp(eRolePropType.disableActionSkill, _role) > 0.5f)
            {
                return false;
            }
            if (!isCdOK())
            {
                return false;
            }
            if (!isManaOk())
            {
                return false;
            }
            return true;
        }

        [SerializeField] private Game_RoleAudio _sndShout;
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this))
                {
                    return false;
                }
                return true;
            }

            if (!isKeyDown)
            {
                // A key release stops a running charge, because the loop in coAction checks
                // _keepAction each frame.
                _keepAction = false;
                return false;
            }
            // A role without an AI passes a null target to checkUseCondition.
            Game_Role rTarget = _role.rAi != null ? _role.rAi.rwTarget : null;

            if (!checkUseCondition(rTarget, false, true, true))
            {
                return false;
            }
            if (!_role.action(this, rTarget))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Roles affected in the current action. Each role is hit or grabbed at most once per
        /// action, and releaseTarget and moveTarget act on this set.
        /// </summary>
        private HashSet<Game_Role> _targetSet = new HashSet<Game_Role>();
        
        public override IEnumerator coAction(Game_Role target)
        {
            // The cooldown starts as soon as the skill activates, unlike mana, which is paid while
            // the charge runs.
            cdReset();
            _keepAction = true;
            _targetSet.Clear();
            if (target != null)
            {
                _role.faceTo(target);
            }
            if (_hintArrow != null)
            {
                yield return new WaitForSeconds(0.3333f);
                _hintArrow.end();
                _hintArrow = null;
            }
            
            // With a start clip, "ready" is fired and the charge waits for that clip's played
            // duration before moving.
            if (!_clipStart.Equals(""))
            {
                float time = playAniWithEvts(_role, _clipStart);
                fireEvts("ready", _role, target, this);
                _role.notify("msg_on_skillEvt", _role, target, this, "ready");

                yield return new WaitForSeconds(time);
            }

            // The role may have died during the start clip. In that case the action ends here
            // without calling stopAction.
            if (_role == null || !_role.rIsAlive)
            {
                yield break;
            }
            Ex.fmod_play(_sndShout, _role);
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            _role.changeAni(_clipName, true, true).Event += delegate(TrackEntry trackEntry, Spine.Event e)
            {
                fireEvts(e.Data.Name, _role, target, this);
                _role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
            };

            eLayer checkLayer = Game_ExFunc.getOppositeLayerE(_role);
            float checkSize = _chargeRadius + _role.rMisc._colSize;

            while (_keepAction)
            {
                if (_role == null || !_role.rIsAlive)
                {
                    yield break;
                }
                // The step is max(_chargeSpd times move speed, 0) times frame time. For example,
                // 30 × 1 × 0.02 gives 0.6.
                float move = CommonCode.Ex.max(_chargeSpd * _role.getMoveSpd(), 0f) * Glb.rGameDTime;
                Vector3 dir = _role.rwDir;
                Vector3 lenVec = dir * move;
                Vector3 end = _role.rTrans.position + lenVec;
                if (!Game_ExFunc.checkStandPosValid(Game_ExFunc.fitOnTerrain(end)))
                {
                    break;
                }

                end = Game_ExFunc.fitOnTerrain(end);
                _role.rTrans.position = end;
                // Grabbed roles are shifted by the same vector, so they keep their offset to the
                // charging role.
                moveTarget(lenVec);

                // Mana is checked and paid with the frame time as the amount, after this frame's
                // move. The last frame therefore still moves before the shortage ends the loop.
                if (!isManaOk(Glb.rGameDTime))
                {
                    break;
                }
                costMana(Glb.rGameDTime);

                Game_Role[] listTargets = getTargetListByForward(checkLayer,
                        _role.rTrans.position + dir * _chargeRadius, checkSize, dir, move, true);
                if (listTargets.Length != 0)
                {
                    foreach (Game_Role rTargetRole in listTargets)
                    {
                        if (rTargetRole == null || !rTargetRole.rIsAlive || _targetSet.Contains(rTargetRole))
                        {
                            continue;
                        }
                        
                        if (_onlyHit) //只触发伤害 不是抓着目标移动
                        {
                            Game_RoleSkill.onHit(_role, rTargetRole, this, 0f, rTargetRole.rHitPos);
                            if (_hitFxPfb.loaded)
                            {
                                Game_ExFunc.instFxHit(_hitFxPfb.loaded, rTargetRole);
                            }
                        }
                        else
                        //添加Force
                        {
                            // Roles that are already force-frozen, or under another force
                            // affector, cannot be grabbed.
                            if (rTargetRole.rFreezeStatus == eRoleFreezeType.forceEx
                                || rTargetRole.rForceAffector != null)
                            {
                                continue;
                            }
                            rTargetRole.freeze(this, eRoleFreezeType.forceEx, true, this);
                            // If the freeze did not make this skill the role's force affector, the
                            // role is not grabbed and not added to the set, so it can be tried
                            // again next frame.
                            if (rTargetRole.rForceAffector != this)
                            {
                                continue;
                            }

                            rTargetRole.changeAni(rTargetRole.getBaseAni(eAniTypeBase.hitFly), true, true);
                        }

                        // Roles are added in both modes, so with _onlyHit a role takes one hit per
                        // action.
                        _targetSet.Add(rTargetRole);
                        
                        Ex.fmod_play(_sndHit, _role);
                    }
                }
                yield return null;
            }

            // The loop ends on a key release, a blocked step or a lack of mana. Each of these
            // paths sends teleportEnd, clears the animation and runs stopAction.
            _role.notify("msg_on_teleportEnd", _role, null, this);
            _role.changeAni("");
            stopAction(false);
        }

        /// <summary>
        /// Undoes the forceEx freeze and clears the animation of each living grabbed role. In
        /// _onlyHit mode nothing was frozen, so it returns at once.
        /// </summary>
        private void releaseTarget()
        {
            if (_onlyHit)
            {
                return;
            }
            foreach (var targetRole in _targetSet)
            {
                if (targetRole == null || !targetRole.rIsAlive)
                {
                    continue;
                }

                targetRole.freeze(this, eRoleFreezeType.forceEx, false, this);
                targetRole.changeAni("");
            }
        }

        /// <summary>
        /// Moves each living grabbed role by the charger's step. When the destination is not
        /// standable, findLineBlockedPos, taken from the charger's position to that destination,
        /// supplies the position used instead.
        /// </summary>
        private void moveTarget(Vector3 moveVec)
        {
            if (_onlyHit)
            {
                return;
            }
            foreach (var targetRole in _targetSet)
            {
                if (targetRole == null || !targetRole.rIsAlive)
                {
                    continue;
                }

                Vector3 end = targetRole.rTrans.position + moveVec;
                if (!Game_ExFunc.checkStandPosValid(end))
                {
                    end = Game_ExFunc.findLineBlockedPos(_role.rTrans.position, end);
                }
                targetRole.rTrans.position = end;
            }
        }

        public override void stopAction(bool isCancel)
        {
            if (_hintArrow != null)
            {
                _hintArrow.end();
                _hintArrow = null;
            }
            // Targets are released before the end event. The set itself is kept until the next
            // coAction clears it.
            releaseTarget();
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }
    }
}
