/*
 * Runs a parry: it plays _clipName once, raises the role's damageReduce by _damageReduceAdd for
 * the clip's length, and re-fires the clip's animation events as skill events. stopAction then
 * removes the bonus. _damageReduceApplied makes sure the bonus is added at most once and removed
 * only when it was added, so repeated starts or stops cannot stack or over-subtract it.
 */
using System.Collections;
using UnityEngine;
using static CommonCode.Ex;

namespace JalmeDex
{
    /// <summary>
    /// 格挡技能
    /// </summary>
    public class Game_RoleSkill_Parry : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField]
        private string _clipName;
        /// <summary>
        /// 减伤补充
        /// </summary>
        [SerializeField]
        private float _damageReduceAdd = 0.5f;
        /// <summary>
        /// True between adding the damage-reduce bonus in coAction and removing it in stopAction.
        /// </summary>
        private bool _damageReduceApplied;

        protected void Update()
        {
            updateCd();
        }

        public override bool canUse()
        {
            // The parry is refused while the role has an action skill other than its base skill;
            // it is allowed when either is null or both are the same skill.
            if (_role.rActionSkill != null 
                && _role.rBaseSkill != null && _role.rActionSkill != _role.rBaseSkill)
            {
                // 必须释放攻击技或者动作技开始或者冲锋技之中的一个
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

        public override bool isActionSkill()
        {
            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                // Form-type skills act at once with no target and ignore key state.
                return _role.action(this, null);
            }

            if (!isKeyDown)
                return false;
            Game_Role target = _role.rAi != null ? _role.rAi.rwTarget : null;
            return _role.action(this, target);
        }

        public override IEnumerator coAction(Game_Role target)
        {
            // Cooldown and mana are paid at the start, before the clip plays.
            cdReset(true);
            costMana();

            if (!_damageReduceApplied)
            {
                Ex.mod(_role.rRunData, _role.rBaseData, eOp.add, eRolePropType.damageReduce, _damageReduceAdd, true, _role);
                _damageReduceApplied = true;
            }

            if (target != null)
            {
                _role.faceTo(target);
            }
            // The wait below uses the Spine track's animation duration, and the assert reports the
            // clip name if the change failed.
            var track = _role.changeAni(_clipName, false, true);
            CommonCode.Ex.assert(track, "change clip failed :" + _clipName);
            float clip_dur = track.Animation.Duration;

            // 触发技能开始事件
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            // 播放资源内部事件
            track.Event += (trackEntry, e) =>
            {
                fireEvts(e.Data.Name, _role, target, this);
                _role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
            };
            yield return new WaitForSeconds(clip_dur);
            stopAction(false);
        }

        public override void stopAction(bool isCancel)
        {
            // Removes the _damageReduceAdd that was applied when the parry started (isActive false
            // subtracts the value).
            if (_damageReduceApplied)
            {
                Ex.mod(_role.rRunData, _role.rBaseData, eOp.add, eRolePropType.damageReduce, _damageReduceAdd, false, _role);
                _damageReduceApplied = false;
            }

            // "end" carries the cancel flag, and the role notification does not.
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }
    }
}
