/*
 * Runs a charge. After an optional wind-up, which can show a hint arrow toward the target, the
 * role dashes along its facing each frame. It stops when the next position is not standable or
 * when the total distance would exceed the skill's actionMove value. Each frame it sweeps a box
 * ahead of the role, hitting enemies inside it, and it can also wake sleeping allies it passes.
 * use picks the AI's current target and checks range, then hands off to the role's action system,
 * which runs coAction; stopAction removes the hint arrow and fires the end event.
 */
using System.Collections;
using CommonCode;
using Sirenix.OdinInspector;
using Spine;
using UnityEngine;
using UnityEngine.Serialization;

namespace JalmeDex
{
public class Game_RoleSkill_Charge : Game_RoleSkill
{
    //---
    [Header("------")]
    [SerializeField]
    protected string _readyClipName;

    //---
    [SerializeField]
    protected float _readyTime;
    
    //---
    [SerializeField]
    protected bool _useHintArrow;
    
    //---
    [SerializeField]
    protected string _clipName;

    [SerializeField] protected bool _reTargetOnEnd;

    [SerializeField] protected bool _isWildChiefAwakeAlly; // 野人首领是否唤醒友军

    [Header("-audio-")]
    [SerializeField] private Game_RoleAudio _sndHit;
    [SerializeField] private Game_RoleAudio _sndShout;

    #region private
    /// <summary>
    /// A wind-up happens if either a ready clip is named or the ready time is above 0.01 seconds.
    /// </summary>
    protected bool rNeedReady { get { return _readyClipName.Length > 0 || _readyTime > 0.01f; } }

    private Game_Fx _hintArrow;

    protected void Update()
    {
        updateCd();
    }
    #endregion

    #region run
    public override bool isActionSkill()
        {
            return true;
        }

        [SerializeField] private float _chargeSpd = 30;
        [SerializeField] private float _chargeRadius = 0.1f;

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

        private bool _aiMode;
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
                return false;
            }
            // The target comes only from the role's AI. Roles without an AI, or without a current
            // target, cannot start the skill.
            Game_Role rTarget = _role.rAi != null ? _role.rAi.rwTarget : null;
            if (rTarget == null)
            {
                return false;
            }

            // Only the exact first argument "AIMode" selects AI mode. Any other value, or no
            // argument, means manual use.
            if (msgData.getVal(0, "") == "AIMode") // 外部传btAi/FSMAi触发此技能
                _aiMode = true; // 自动释放技能内判断距离
            else // PC点击触发技能
                _aiMode = false; // 技能外判断距离 技能内拔刀
            
            if (!isPosInRange(rTarget, true, _aiMode))
            {
                // The out-of-range hint appears only when isLocked on its key, with a 3 second
                // window, returns false. The use is refused either way.
                if (!"hint_outOfRange".isLocked(3f, false))
                {
                    Game_ExFunc.popHintMsg("hint_outOfRange", _role.rHitPos, Color.clear, new Vector3(), _role);
                }
                return false;
            }
            if (!_role.action(this, rTarget))
            {
                return false;
            }
            return true;
        }
        
        private void setSkillSpd()
        {
            resetSkillDuration();
            addAniDurInSkillDur(_role, _readyClipName);
            addAniDurInSkillDur(_role, _clipName);
            calculateSkillSpd();
        }
        
        public override IEnumerator coAction(Game_Role target)
        {
            if (rNeedReady)
            {
                // ready_x scales the wind-up. For example, _readyTime 1 with ready_x 0.5 gives 1.5
                // seconds.
                float spdRateModify = rRunData.getProp(eRoleSkillPropType.ready_x, true);
                float readyTime = _readyTime + _readyTime * spdRateModify;
                if (readyTime > 0f)
                {
                    fireEvts("ready", _role, target, this);
                    if (_useHintArrow)
                    {
                        GameObject go = GameObject.Instantiate(Vals.Inst._hintArrow.loaded, _role.rTrans.position, Quaternion.identity);
                        _hintArrow = go.GetComponent<Game_Fx>();
                        Game_ExFunc.showHintArrow(_hintArrow, _role.rTrans.position, target, readyTime);
                    }
                }
                if (_readyTime > 0.01f)
                {
                    // The ready clip is requested again every frame while the scaled time counts
                    // down by game delta time.
                    while (readyTime > .0f)
                    {
                        _role.changeAni(_readyClipName, true, true);
                        readyTime -= Glb.rGameDTime;

                        yield return null;
                    }
                }
                else
                {
                    // With no ready time but a named ready clip, the wait is one playthrough of
                    // that clip.
                    TrackEntry trackEntry = _role.changeAni(_readyClipName, false, false);
                    yield return new WaitForSeconds(trackEntry.Animation.Duration);
                }
            }
            // The target or the role may be gone after the wind-up. The action is cancelled only
            // if the role still exists.
            if (target == null || _role == null)
            {
                if (_role != null)
                {
                    stopAction(true);
                }
                yield break;
            }

            // Cooldown and mana are charged only once the wind-up has finished.
            cdReset();
            costMana();
            
            Vector3 relate = target.rTrans.position - _role.rTrans.position;
            // Direction is taken on the horizontal plane. When the target sits at the same x and
            // z, the previous facing is kept.
            relate.y = 0f;
            if (relate != Vector3.zero)
            {
                _role.rwDir = relate.normalized;
            }
            if (_hintArrow != null)
            {
                // The hint arrow stays for a third of a second after the wind-up before it is
                // removed.
                yield return new WaitForSeconds(0.3333f);
                _hintArrow.end();
                _hintArrow = null;
            }
            TrackEntry trackEntry2 = _role.changeAni(_clipName, true, true);
            Ex.fmod_play(_sndShout, _role);
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            // Forwards every Spine event of the charge clip as a skill event of the same name.
            trackEntry2.Event += delegate(TrackEntry trackEntry, Spine.Event e)
            {
                fireEvts(e.Data.Name, _role, target, this);
                _role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
            };

            eLayer layer = Game_ExFunc.getOppositeLayerE(_role);
            // The sweep width adds the role's collider size to the charge radius.
            float checkSize = _chargeRadius + _role.rMisc._colSize;

            float totalMoveLen = 0f;
            float chargeLen = rRunData.getProp(eRoleSkillPropType.actionMove, true);
            while (true)
            {
                float spdVal = 
                    _chargeSpd * _role.getMoveSpd();
                // Step length is speed times frame time. For example, _chargeSpd 30, move speed 1
                // and 0.016 s give 0.48 per frame. A negative speed gives no movement.
                float move = CommonCode.Ex.max(spdVal, 0f) * Glb.rGameDTime;
                Vector3 dir = _role.rwDir;
                Vector3 lenVec = dir * move;
                Vector3 end = _role.rTrans.position + lenVec;
                if (!Game_ExFunc.checkStandPosValid(Game_ExFunc.fitOnTerrain(end)))
                {
                    break;
                }
                totalMoveLen += move;
                // The step that would pass chargeLen is not applied. With chargeLen 5 and steps of
                // 0.48, ten steps reach 4.8 and the eleventh ends the charge there.
                if (totalMoveLen > chargeLen)
                {
                    break;
                }
                end = Game_ExFunc.fitOnTerrain(end);
                _role.rTrans.position = end;

                // The sweep starts _chargeRadius ahead of the role and spans this frame's step.
                // Nothing records who was hit, so a role still inside the box on the next frame is
                // hit again.
                Game_Role[] listTargets = getTargetListByForward(Game_ExFunc.getOppositeLayerE(_role),
                        _role.rTrans.position + dir * _chargeRadius, checkSize, dir, move, true);
                if (listTargets.Length != 0)
                {
                    foreach (var rTargetRole in listTargets)
                    {
                        // Dead roles, roles frozen in flight and roles already under a force
                        // affector are not hit.
                        if (rTargetRole == null || !rTargetRole.rIsAlive
                            || rTargetRole.rFreezeStatus == eRoleFreezeType.fly
                            || rTargetRole.rForceAffector != null
                            )
                        {
                            continue;
                        }
                        Ex.fmod_play(_sndHit, _role);
                        Game_RoleSkill.onHit(_role, rTargetRole, this, 0, _role.rwDir);
                    }
                }

                if (_isWildChiefAwakeAlly)
                {
                    Game_Role[] listTarget = getTargetListByForward(Game_ExFunc.getSelfLayerE(_role),
                        _role.rTrans.position + dir * _chargeRadius, checkSize, dir, move, true);
                    if (listTarget.Length != 0)
                    {
                        foreach (var awakeOne in listTarget)
                        {
                            // An ally is skipped if it is dead, already playing wakeup, the
                            // charging role itself, or lacks a wakeup clip.
                            if (awakeOne == null || !awakeOne.rIsAlive 
                                || awakeOne.rCurAniName == "wakeup" 
                                || awakeOne == _role
                                || !awakeOne.hasAni("wakeup"))
                            {
                                continue;
                            }
                            Ex.fmod_play(_sndHit, _role);
                            // The sleep passive is removed at once. Stealth and damage immunity
                            // are cleared, and the AI restarted, only when the wakeup clip ends.
                            awakeOne.setPassiveSkill("skill_mon_sleep", null);

                            //唤醒动作播放完毕回到寻敌状态
                            awakeOne.changeAni("wakeup", false).End += delegate(TrackEntry evt)
                            {
                                awakeOne.rwStealth = false;
                                awakeOne.rwIgnoreDamage = false;
                                if (awakeOne.rAi)
                                {
                                    awakeOne.rAi.to(true);
                                }
                            };
                        }
                    }
                }
                
                yield return null;
            }

            // Clears the charge animation before the optional retarget and the end event.
            _role.changeAni("");
            
            if (_reTargetOnEnd)
            {
                if (_role.rAi != null)
                {
                    _role.rAi.reTarget(null);
                }
            }
            
            stopAction(false);
        }

        public override void stopAction(bool isCancel)
        {
            if (_hintArrow != null)
            {
                _hintArrow.end();
                _hintArrow = null;
            }
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }
        #endregion
    }
}
