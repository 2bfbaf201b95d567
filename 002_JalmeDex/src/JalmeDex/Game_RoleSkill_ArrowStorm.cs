/*
 * Runs an action skill that plays an optional start clip, the main clip and an optional stop clip
 * in sequence. It fires the "run" events once the main clip has begun. With a target, it first
 * turns the role horizontally toward the target's hit position. It then resolves a cast position
 * from the first existing bone in _castBone, and after the stop clip it ends the action and can
 * have the AI pick a new target. The cooldown is reset in stopAction, so it counts from the end of
 * the action rather than from its start.
 */
using CommonCode;
using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

namespace JalmeDex
{
    //-------------------------------------------------------------------------------------
    //箭雨
    public class Game_RoleSkill_ArrowStorm : Game_RoleSkill
    {
        //-------------------------------
        [SerializeField] private string[] _castBone = null;
        [SerializeField] private string _clipStart = null;
        [SerializeField] private string _clipName = null;
        [SerializeField] private string _clipStop = null;
        [SerializeField] protected bool _reTargetOnEnd = false;

        [Header("-audio-")]
        [SerializeField] private Game_RoleAudio _sndHit = null;
        [SerializeField] private Game_RoleAudio _sndShout = null;

        //-------------------------------
        [Header("------")]
        private static System.Collections.IEnumerable _boneList = Const._boneList;

        //-------------------------------
        //判断此技能是否为主动技能
        public override bool isActionSkill()
        {
            return true;
        }

        protected void Update()
        {
            updateCd();
        }

        //此技能能否使用
        public override bool canUse()
        {
            // Any form type other than none skips the lock, cooldown and mana checks.
            if (getFormType() != eRoleSkill_FormType.none)
                return true;

            if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f)
                return false;


            if (!isCdOK())
                return false;

            //扣除药剂
            if (!isManaOk())
                return false;

            return true;
        }

        //使用此技能
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this, null, false))
                    return false;

                return true;
            }

            if (!isKeyDown)
            {
                return false;
            }


            var target = _role.rAi != null ? _role.rAi.rwTarget : null;

            // Unlike the other skills, a null target is passed on; coAction turns the role toward
            // target.rHitPos only when a target exists.
            return _role.action(this, target, false);
        }

        //执行
        public override IEnumerator coAction(Game_Role target)
        {
            if (_clipStart.isNotNull())
            {
                var ani = _role.changeAni(_clipStart, false, false);
                // The main clip starts only after the start clip's full length has passed.
                yield return new WaitForSeconds(ani.Animation.Duration);
            }

            _role.changeAni(_clipName, true, true);
            // Waits one frame after switching to the main clip before the run events fire.
            yield return null;
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this,"run");
            
            var startPos = _role.rCenterPos;
            if (target != null)
            {
                var dir = target.rHitPos - startPos;
                // Zeroing y keeps the facing horizontal even when the target's hit position is
                // higher or lower than the caster's center.
                dir.y = 0;
                dir.Normalize();
                _role.rwDir = dir;
            }

            yield return null;

            // The first name in _castBone that exists on the role wins. If none exists, startPos
            // stays at rCenterPos.
            for (var i = 0; i < _castBone.Length; i++)
            {
                if (_role.hasBone(_castBone[i]))
                {
                    startPos = _role.getBonePos(_castBone[i]);
                    break;
                }
            }

            if (_clipStop.isNotNull())
            {
                var ani = _role.changeAni(_clipStop, false, false);
                yield return new WaitForSeconds(ani.Animation.Duration);
            }
            stopAction(false);

            // With _reTargetOnEnd set, the AI chooses a fresh target once the skill ends; roles
            // without an AI are skipped.
            if (_reTargetOnEnd && _role.rAi != null)
            {
                _role.rAi.reTarget();
            }

        }

        //停止行为
        public override void stopAction(bool isCancel)
        {
            // Resetting the cooldown here starts it when the action ends, through whatever path
            // calls stopAction, including a cancel.
            cdReset(true);
            fireEvts("end", _role, null, this, isCancel);
            _role.notify(new object[] { "msg_on_skillEvt", _role, null, this, "end" });
        }

    }
}
