/*
 * A skill that reproduces a parent skill's cast from this role against its AI target. Each frame,
 * Update ticks the cooldown and adds any totemDamage_x bonus of the role's summoner to the
 * parent's damage_x. use needs an AI target and asks the role to act. getCopyAction picks between
 * two modes. coAction plays the base attack clip, fires the parent's "totem" event on each
 * animation event, and can loop the tail of the clip by the parent's repeat count. coAction_Hold
 * hands a dummy to the parent's coCopyAction and waits as long as the dummy's _hold flag stays
 * set; stopAction and OnDestroy clear that flag.
 */
using System.Collections;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleSkill_CopyCast : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField] protected float _repeatEndTime;                   // 循环播放的末尾时间比
        [SerializeField] protected float _repeatFromTime;                  // 循环播放时从当前动作比播放
        [SerializeField] protected string _aniHold;                        // 持续动作
        
        /// <summary>
        /// Reused on every hold cast. Its _hold flag is the loop condition in coAction_Hold.
        /// </summary>
        Game_RoleSkill_Dummy _dummy = new Game_RoleSkill_Dummy();

        protected void Update()
        {
            updateCd();
            
            if (_parentSkill == null)
                return;
            
            // Adds the summoner's totemDamage_x to the parent's damage_x every frame, on run data
            // rebuilt from base data that frame, so the bonus is held once and never adds up.
            float val = _role.rwSummoner ? Game_GlbRtData.rGlbRoleConditionData(_role.rwSummoner, "totemDamage_x") : 0;
            // With no summoner, or a bonus of zero or less, the parent's damage_x is left
            // untouched.
            if (val > 0)
            {
                // Reading rRunData starts this frame's rebuild; resetRunData copies the base data
                // in when nothing else did this frame.
                if (_parentSkill.rRunData != null)
                    _parentSkill.resetRunData();
                float damage_x = _parentSkill.rRunData.getProp(eRoleSkillPropType.damage_x);
                _parentSkill.rRunData.setProp(eRoleSkillPropType.damage_x, damage_x + val);
            }
        }

        public override bool isActionSkill()
        {
            return true;
        }
        
        /// <summary>
        /// Usable only when the role has an AI with a current target and the cooldown is ready.
        /// </summary>
        public override bool canUse()
        {
            if (_role.rAi == null || _role.rAi.rwTarget == null)
                return false;
            
            if (!isCdOK())
                return false;
            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (!isKeyDown)
                return false;
            
            Game_Role target = _role.rAi != null ? _role.rAi.rwTarget : null;
            if (target == null)
                return false;
            
            if (!_role.action(this, target))
                return false;
            return true;
        }

        /// <summary>
        /// The parent's hold and active icon types use the dummy-driven hold mode; every other type
        /// plays the attack clip.
        /// </summary>
        public override IEnumerator getCopyAction(Game_Role target)
        {
            // 持续时间类技能启用特殊播放模式
            if (_parentSkill.rSkillIconType == eSkillIconType.hold || _parentSkill.rSkillIconType == eSkillIconType.active)
            {
                return coAction_Hold(target);
            }
            
            return coAction(target);
        }

        public override IEnumerator coAction(Game_Role target)
        {
            if (_parentSkill == null)
                yield break;
            
            // Copies the parent's current cd into this skill's zCd property at cast time.
            float cd = _parentSkill.rRunData.getProp(eRoleSkillPropType.cd);
            rBaseData.setProp(eRoleSkillPropType.zCd, cd);
            
            // 目标
            if (target != null)
            {
                // Zeroing y makes the role face the target on the ground plane only.
                Vector3 dir = target.rTrans.position - _role.rTrans.position;
                dir.y = 0;
                _role.rwDir = dir.normalized;
            }

            var track = _role.changeAni(_role.getBaseAni(eAniTypeBase.attack), false);
            // Every animation event on the track fires the parent's "totem" event, whatever the
            // event's name.
            track.Event += (trackEntry, e) =>
            {
                if (_parentSkill == null)
                    return;
                _parentSkill.fireEvts("totem", _role, target, _parentSkill);
            };
            float trackTime = track.Animation.Duration;
            
            float timeScale = 1f;
            // Looping happens only when _repeatFromTime is above a small epsilon and the parent's
            // repeat count is positive. Example: a 2 s clip with _repeatEndTime 0.8,
            // _repeatFromTime 0.5 and repeat 2 waits 1.6 s, replays from 1.0 s and waits 0.6 s,
            // then replays again and waits 1.0 s to the end, 3.2 s in total.
            if (_repeatFromTime > 0.0001f)
            {
                if (_parentSkill == null)
                    yield break;
                
                int repeatTimes = _parentSkill.rRunData.getPropInt(eRoleSkillPropType.repeat);
                if (repeatTimes > 0)
                {
                    // 进入循环的部分
                    yield return new WaitForSeconds(trackTime * _repeatEndTime);

                    var replayPos = _repeatFromTime * track.Animation.Duration;              // 从动作中间开始重复的位置

                    var replayMidTime = (_repeatEndTime - _repeatFromTime) * trackTime;     // 刚开始重播时的等待时间
                    var replayTime = (1f - _repeatFromTime) * trackTime;                    // 重播至最后的等待时间

                    for (int i = 0; i < repeatTimes; i++)
                    {
                        // Each replay gets a fresh track, so the event handler is attached again;
                        // a null track ends the loop early.
                        track = _role.changeAni(_role.getBaseAni(eAniTypeBase.attack), false, false);
                        if (track == null)
                            break;
                        
                        track.TrackTime = replayPos;
                        track.Event += (trackEntry, e) =>
                        {
                            if (_parentSkill == null)
                                return;
                            _parentSkill.fireEvts("totem", _role, target, _parentSkill);
                        };
                        track.TimeScale = timeScale;
                        
                        if (i < repeatTimes -1)   // 非最后一次重播
                            yield return new WaitForSeconds(replayMidTime);
                        else
                            yield return new WaitForSeconds(replayTime);
                    }
                }
                else
                    yield return new WaitForSeconds(trackTime);
            }
            else
            {
                yield return new WaitForSeconds(trackTime);
            }
        }

        /// <summary>
        /// Turns the role toward the target, loads the dummy with the role's attack position and
        /// facing, and loops _aniHold. It then runs the parent's coCopyAction through Glb.startCo
        /// and polls every frame until _hold is cleared. At the end it resets the animation with an
        /// empty name.
        /// </summary>
        IEnumerator coAction_Hold(Game_Role target)
        {
            // 目标
            if (target != null)
            {
                Vector3 dir = target.rTrans.position - _role.rTrans.position;
                dir.y = 0;
                _role.rwDir = dir.normalized;
            }

            _dummy._role = _role;
            _dummy._pos = _role.rAtkPos;
            _dummy._dir = _role.rwDir;
            _role.changeAni(_aniHold, true);
            _dummy._hold = true;
            
            if (_parentSkill == null)
                yield break;
            
            Glb.startCo(_parentSkill.coCopyAction(_dummy, target));
            while (_dummy._hold)
                yield return null;
            _dummy._hold = false;
            _role.changeAni("", true);
        }

        void OnDestroy()
        {
            _dummy._hold = false;
        }

        /// <summary>
        /// isCancel is ignored; any stop ends the hold wait and resets the animation.
        /// </summary>
        public override void stopAction(bool isCancel = false)
        {
            _dummy._hold = false;
            _role.changeAni("", true);
        }
    }
}
