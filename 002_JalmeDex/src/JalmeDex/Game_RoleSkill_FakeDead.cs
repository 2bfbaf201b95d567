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
            // The roll comes first, so a rate of 1 always passes and 0 never does, whatever the
            // use limits.
            if (UnityEngine.Random.Range(0f, 1f) > _fakeDeadRate)
                return false;

            // A positive _useCount caps the uses; zero or below allows one fake death while the
            // role is not already fake-killed.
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

        private void fex(Spine.TrackEntry e)
        {
            if(_role.rMisc._dieSoulAni)
                _role.rMisc._dieSoulAni.state.SetAnimation(0, "ji_xh", true);
        }
    }
}
