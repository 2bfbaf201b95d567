/*
 * Plays an attack that alternates between two clip pools and can replay the tail of a swing
 * several times. canUse requires an AI target, cooldown and mana; use queues coAction with that
 * target, or without one for other forms. coAction spends cooldown and mana, faces the target,
 * plays one random clip whose length sets the skill speed, then runs the repeat loop driven by the
 * repeat property. _useMainClip persists across casts, so pool choice continues from the last
 * cast. coAction sends "end" itself on finishing; stopAction sends the same notices with the
 * cancel flag.
 */
using UnityEngine;
using System.Collections;
using Spine;
using CommonCode;
using static CommonCode.Ex;
using static JalmeDex.Game_ExFunc;

namespace JalmeDex
{
    public class Game_RoleSkill_DuelWeapon : Game_RoleSkill
    {
        [HeaderAttribute("------")]
        [SerializeField] protected string[] _mainClips;
        [SerializeField] protected string[] _otherClips;
        /// <summary>
        /// Fractions of a clip: each replay starts at _repeatFromTime, and the next replay begins
        /// once playback reaches _repeatEndTime.
        /// </summary>
        [SerializeField] protected float _repeatEndTime;
        [SerializeField] protected float _repeatFromTime;
        [SerializeField] protected bool _reTargetOnEnd;

        /// <summary>
        /// Flipped after every clip played, including replays, so the pool choice carries over
        /// between casts.
        /// </summary>
        private bool _useMainClip = true;

        #region --------life--------
        protected void Update()
        {
            updateCd();
        }
        #endregion

        #region --------action--------
        public override bool isActionSkill() { return true; }
        public override bool canUse()
        {
            if (getFormType() == eRoleSkill_FormType.none)
            {
                if (_role.rAi == null || _role.rAi.rwTarget == null)
                    return false;
                if (!isCdOK())
                    return false;
                if (!isManaOk())
                    return false;
                return true;
            }
            else
            {
                return true;
            }
        }
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() == eRoleSkill_FormType.none)
            {
                if (!isKeyDown) return false;

                var target = _role.rAi != null ? _role.rAi.rwTarget : null;
                if (target == null) return false;
                if (!_role.action(this, target, false))
                    return false;
                return true;
            }
            else // 加入执行队列
            {
                if (!_role.action(this, null, false))
                    return false;
                return true;
            }
        }
        void setSkillSpd(string aniName)
        {
            // Rebuilds the skill duration from this clip's length before computing speed, so each
            // cast's speed matches the chosen clip.
            resetSkillDuration();
            addAniDurInSkillDur(_role, aniName);
            calculateSkillSpd();
        }
        public override IEnumerator coAction(Game_Role target)
        {
            // 重置冷却时间
            cdReset();
            // 消耗法力
            costMana();
            // 使角色面向目标
            if (target != null)
            {
                var dir = target.rTrans.position - _role.rTrans.position;
                dir.y = 0;
                _role.rwDir = dir.normalized;
            }
            // 播放第一个动作
            var clipName = _useMainClip ? CommonCode.Ex.randGet(_mainClips) : CommonCode.Ex.randGet(_otherClips);
            setSkillSpd(clipName);
            _useMainClip = !_useMainClip;
            var time = playAniWithEvts(_role, clipName, target);
            var repeatTimes = Ex.getPropInt(rRunData, eRoleSkillPropType.repeat, true);
            if (repeatTimes > 0)
            {
                // Waits are measured from the first clip's returned time, while each replay's
                // start offset uses its own clip's length. Example: time 1, end 0.8, from 0.3,
                // repeat 2: wait 0.8, replay, wait 0.5, replay, wait 0.7, 2 s in total.
                yield return new WaitForSeconds(time * _repeatEndTime);
                var replayTime = (_repeatEndTime - _repeatFromTime) * time;
                var fromTime = (1 - _repeatFromTime) * time;
                for (int i = 0; i < repeatTimes; ++i)
                {
                    // Starting with the flag true: the first clip is main and sets it false, the
                    // first replay flips it back to main, the second replay uses the other pool.
                    _useMainClip = !_useMainClip;
                    var track = _role.changeAni(_useMainClip ? CommonCode.Ex.randGet(_mainClips) : CommonCode.Ex.randGet(_otherClips), false);
                    if (track == null)
                        break;
                    // Replays are started directly on the track, so they get the current animation
                    // scale here.
                    track.TimeScale = getAniScale();
                    track.TrackTime = track.Animation.Duration * _repeatFromTime;
                    track.Event += (TrackEntry trackEntry, Spine.Event e) =>
                    {
                        fireEvts(e.Data.Name, _role, target, this);
                        _role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
                    };
                    // Between replays only the replayed span is waited; after the last one the
                    // wait covers the clip from its start offset to its end.
                    if (i < repeatTimes - 1)
                        yield return new WaitForSeconds(replayTime);
                    else
                        yield return new WaitForSeconds(fromTime);
                }
            }
            else
            {
                // 等待第一个动作结束然后使角色面部朝向目标
                yield return new WaitForSeconds(time);
            }
            // 使角色面向目标
            if (target != null)
            {
                var dir = target.rTrans.position - _role.rTrans.position;
                dir.y = 0;
                dir.Normalize();
                _role.rwDir = dir;
            }
            // 结束后重置目标
            if (_reTargetOnEnd && _role.rAi != null)
                _role.rAi.reTarget(null);
            fireEvts("end", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "end");
        }
        public override void stopAction(bool isCancel)
        {
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }
        #endregion
    }
}
