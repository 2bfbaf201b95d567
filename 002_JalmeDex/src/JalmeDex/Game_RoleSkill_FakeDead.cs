/*
 * A death-triggered action skill that fakes the role's death instead of letting it die. canUse
 * rolls a chance and then limits reuse, either by a count or by the rwFakeKill flag. use clears
 * freeze and, optionally, buffs, marks the role fake-killed, then hides it or plays its dead clip,
 * and reports a kill unless told not to.
 */
using System;
using UnityEngine;
using JalmeDex;
using Spine.Unity;

namespace JalmeDex
{
    /// <summary>
    /// 假死技能
    /// </summary>
    public class Game_RoleSkill_FakeDead : Game_RoleSkill
    {
        private bool _bUsed;

        [SerializeField] private bool _dontNotify;
        [SerializeField] private bool _dontClearBuff;
        [SerializeField] private int _useCount;
        [SerializeField] private bool _disappear;

        [SerializeField] private string _fireKey;

        // 触发概率（0 - 1）
        [SerializeField] float _fakeDeadRate = 1f;

        private int _usedNum;

        public override bool canUse()
        {
            // The roll comes first, so every call to canUse draws a new random number, even when a
            // later check would refuse.
            if (UnityEngine.Random.Range(0f, 1f) > _fakeDeadRate)
                return false;

            // With a positive _useCount the limit is the count, whatever rwFakeKill says;
            // otherwise the skill works once until the flag is cleared.
            if (_useCount > 0)
                return _usedNum < _useCount;

            return !_role.rwFakeKill;
        }

        public override bool isDeadTriggerSkill()
        {
            return true;
        }

        public override bool isActionSkill()
        {
            return true;
        }

        public override void stopAction(bool isCancel)
        {
        }

        /// <summary>
        /// The death is faked: the role stays marked fake-killed and lies in its dead clip (the
        /// soul animation loops once the clip ends) until a recovery event revives it. The death
        /// message data is (kill direction, killer, ...).
        /// </summary>
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            _bUsed = true;
            _usedNum++;
            // The killer is read from index 1 of msgData and defaults to null when that slot is
            // absent.
            Game_Role killer = CommonCode.Ex.getVal<Game_Role>(msgData, 1, null);
            _role.clearFreeze();
            _role.rwFakeKill = true;
            if (!_dontClearBuff)
                _role.clearBuffs();
            if (_disappear)
            {
                _role.disappear(true);
            }
            else if (_role.rAniComp._dead != null && _role.rAniComp._dead.Length > 0)
            {
                var track = _role.changeAni(_role.rAniComp._dead[0], false, false);
                if (track != null)
                    track.Complete += fex;
            }
            if (!_dontNotify && Game_Level.rwInst != null)
                Game_Level.rwInst.onMsg("msg_on_kill", killer, _role);
            if (CommonCode.Ex.isNotNull(_fireKey))
                fireEvts(_fireKey, _role, killer, this);
            return true;
        }

        /// <summary>
        /// Does nothing if the role has no soul animation component.
        /// </summary>
        private void fex(Spine.TrackEntry e)
        {
            if(_role.rMisc._dieSoulAni)
                _role.rMisc._dieSoulAni.state.SetAnimation(0, "ji_xh", true);
        }
    }
}
