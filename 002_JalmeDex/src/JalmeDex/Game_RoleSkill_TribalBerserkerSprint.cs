/*
 * Dashes the caster in a straight line toward either its AI target or the last position reported
 * by the linked passive's trap trigger, hitting enemies swept along the way. Start subscribes to
 * that passive; a trigger stores the position in _resPos and zeroes the cooldown, letting use
 * start a charge without a target. coAction plays start, loop and end clips around a per-frame
 * move loop, and stopAction clears _resPos.
 */
using CommonCode;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Spine.Unity;
using Spine;

namespace JalmeDex
{
    public class Game_RoleSkill_TribalBerserkerSprint : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField] private string _clipStart = null;
        [SerializeField] private string _clipName = null;
        [SerializeField] private string _clipEnd = null;
        [SerializeField] private float _chargeSpd = 30;
        [SerializeField] private float _chargeRadius = 0.1f;
        [SerializeField] private int _onceTriggerHitMaxCount = -1;
        [SerializeField] private RefGameObject _passiveSkillPfb;
        [SerializeField] private RefGameObject[] _removeBuffs;

        [Header("-audio-")]
        [SerializeField] private Game_RoleAudio _sndHit;
        [SerializeField] private Game_RoleAudio _sndShout;

        // AI模式下释放
        private bool _aiMode;

        // 关联技能
        Game_RoleSkill_TribalBerserkerPassive _passiveSkill;
        /// <summary>
        /// Vector3.zero doubles as "no pending trap position", so use tests it against default and
        /// stopAction resets it to default.
        /// </summary>
        Vector3 _resPos;
        protected virtual void Update()
        {
            updateCd();
        }
        public override bool isActionSkill()
        {
            return true;
        }

        public override bool canUse()
        {
            if (_role.getFData().getProp(eRolePropType.disableActionSkill, _role) > 0.5) return false;
            if (!isCdOK()) return false;
            if (!isManaOk()) return false;

            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this)) return false;
                return true;
            }

            // -------------------
            if (isKeyDown == false) return false;

            // A pending trap position takes priority: the action starts with no target, and
            // neither the target nor the range is checked.
            if(_resPos != default)
            {
                if (!_role.action(this)) return false;

                return true;
            }

            Game_Role target = _role.rAi != null ? _role.rAi.rwTarget : null; 

            if (target == null) return false;

            if (msgData.getVal<string>(0, "")== "AIMode")
            {
                _aiMode = true;
            }
            else
            {
                _aiMode = false;
            }

            if (!this.isPosInRange(target, true,_aiMode))
            {
                // The out-of-range hint is suppressed while Ex.isLocked reports its key as locked.
                if (!Ex.isLocked("hint_outOfRange", 3))
                {
                    Game_ExFunc.popHintMsg("hint_outOfRange", _role.rHitPos, default, default, _role);
                }
                return false;
            }

            if (!_role.action(this, target)) return false;
            return true;
        }

        void setSkillSpd()
        {
            resetSkillDuration();
            addAniDurInSkillDur(_role, _clipStart);
            addAniDurInSkillDur(_role, _clipName);
            addAniDurInSkillDur(_role, _clipEnd);
            calculateSkillSpd();
        }

        // 与陷阱相关联被动
        private void Start()
        {
            // The cast expects the passive found under _passiveSkillPfb's resource name to be a
            // Game_RoleSkill_TribalBerserkerPassive; the charge then listens for its trap
            // triggers.
            _passiveSkill = (Game_RoleSkill_TribalBerserkerPassive)_role.hasPassiveSkill(_passiveSkillPfb.rResName);
            _passiveSkill._onTrapTrigger += onTrapTrigger;
        }

        private void onTrapTrigger(Vector3 pos)
        {
            _resPos = pos;

            // 陷阱生效时，冲锋技能cd归零
            rBaseData.setProp(eRoleSkillPropType.zCd, 0);
        }

        public override IEnumerator coAction(Game_Role target)
        {
            // keep target pos
            Vector3 targetPos = _resPos;
            // A live target's current position overrides _resPos, so the trap position is only
            // used when coAction receives no target.
            if (target)
            {
                targetPos = target.rTrans.position;
            }
            if (Ex.isNotNull(_clipStart))
            {
                TrackEntry aniEntry = _role.changeAni(_clipStart);

                yield return new WaitForSeconds(aniEntry.Animation.Duration);
            }

            // Checked after the start clip's wait, since the caster may be gone by then.
            if (_role == null)
            {
                yield break;
            }

            // cd
            cdReset();
            // Cooldown and mana are spent only once the start clip has finished.
            costMana();

            // calculate move dir
            Vector3 dir;

            dir = targetPos - _role.rTrans.position;
            dir.y = 0;
            // If the caster already stands on the target point the facing is left unchanged,
            // avoiding normalizing a zero vector.
            if (dir != Vector3.zero)
            {
                _role.rwDir = dir.normalized;
            }

            // start ani 向目标冲刺
            TrackEntry entry = _role.changeAni(_clipName, true, true);
            Ex.fmod_play(_sndShout, _role);

            // invoke actionskill start event
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            // add spine event
            entry.Event += (trackEntry, e) =>
            {
                // Every Spine event on the loop clip is forwarded by name to the skill's event
                // handlers and as a skill event notification on the caster.
                fireEvts(e.Data.Name, _role, target, this);
                _role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
            };

            // cal physics layer
            int physicsLayer = _role.getOppositeLayer();

            // update move
            float checkSize = _chargeRadius + _role.rMisc._colSize;
            float totalMoveLen = 0f;

            // 获取充能距离
            float chargeLen = rRunData.getProp(eRoleSkillPropType.actionMove);

            Dictionary<Game_Role, int> _dicHitRoleCount = new();
            while (true)
            {
                // Speed is recomputed every frame from the caster's current move speed and clamped
                // at zero; a non-positive result ends the charge.
                float moveSpd = Ex.max(_chargeSpd * _role.getMoveSpd(), 0);
                if (moveSpd <= 0)
                {
                    break;
                }
                float moveLen = moveSpd * Glb.rGameDTime;
                var dir1 = _role.rwDir;
                Vector3 move = dir1 * moveLen;
                Vector3 nextPos = _role.rTrans.position + move;
                // The charge also stops before stepping onto a position that fails the stand
                // check.
                if (!nextPos.fitOnTerrain().checkStandPosValid())
                {
                    break;
                }
                totalMoveLen += moveLen;
                // The step that would exceed the charge length is not applied: with _chargeSpd 30,
                // move speed 1 and a frame time of 0.02, each step is 0.6, so a length of 6 allows
                // ten steps and the eleventh (6.6) breaks.
                if (totalMoveLen > chargeLen)
                {
                    break;
                }
                nextPos = nextPos.fitOnTerrain();
                _role.rTrans.position = nextPos;

                // The sweep starts _chargeRadius ahead of the caster, uses the charge radius plus
                // the caster's collider size, and covers this frame's step length.
                var targetList = this.getTargetListByForward(_role.getOppositeLayerE(), _role.rTrans.position + dir1 * _chargeRadius, checkSize, dir1, moveLen);

                if (targetList.Length != 0)
                {
                    foreach (var hitTarget in targetList)
                    {
                        // Dead targets, targets frozen in flight and targets already under a force
                        // affector are not hit.
                        if (hitTarget == null || !hitTarget.rIsAlive || hitTarget.rFreezeStatus == eRoleFreezeType.fly || hitTarget.rForceAffector != null) continue;
                        // A cap of zero or less means no limit; otherwise each target is hit at
                        // most _onceTriggerHitMaxCount times per charge, since the count
                        // dictionary is created anew in each coAction.
                        if (_onceTriggerHitMaxCount <= 0 || !_dicHitRoleCount.ContainsKey(hitTarget) || _dicHitRoleCount[hitTarget] < _onceTriggerHitMaxCount)
                        {
                            Ex.fmod_play(_sndHit, _role);
                            onHit(_role, hitTarget, this, 0, _role.rwDir, null, null);
                            if (_dicHitRoleCount.ContainsKey(hitTarget))
                            {
                                _dicHitRoleCount[hitTarget]++;
                            }
                            else
                            {
                                _dicHitRoleCount.Add(hitTarget, 1);
                            }

                            // Each hit also strips any of the buffs listed in _removeBuffs that
                            // the target carries.
                            foreach (var item in _removeBuffs)
                            {
                                if(hitTarget.hasBuff(item.rResName))
                                {
                                    hitTarget.delBuff(item.rResName);
                                }
                            }
                        }
                    }
                }

                yield return null;
            }

            if (Ex.isNotNull(_clipEnd))
            {
                TrackEntry aniEntry = _role.changeAni(_clipEnd);

                yield return new WaitForSeconds(aniEntry.Animation.Duration);
            }
            stopAction();
        }

        public override void stopAction(bool isCancel = false)
        {
            // Clearing _resPos means the next use needs a target again unless another trap fires;
            // mana and cooldown are not touched here because coAction already spent them.
            _resPos = default;
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }
    }
}
