/*
 * Counts up after the start key arrives and, once _intensifyInv seconds of scaled game time pass,
 * sets an intensify flag, fires the _intensifyFire events and shows a loop effect pinned to a
 * bone. Update starts the countdown coroutine whenever counting is on and none is running. A hit
 * that consumes the flag ends the effect's follow loop, which lets Update start a fresh count.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;
using Rewired;

namespace JalmeDex
{
    /// <summary>
    /// 狩猎 识破弱点
    /// </summary>
    public class Game_RoleSkillEvt_SeeThroughFoible : Game_RoleSkillEvt
    {
        [SerializeField]
        private float _intensifyInv = 10;//??秒后
        [SerializeField]
        private int _dmageTimes = 2;// 增加受击伤害？倍
        [SerializeField]
        private Game_RoleSkill_PlayFx _loopFxPfb;
        [SerializeField]
        private RefGameObject _hitFxPfb;

        private bool _startCo;
        /// <summary>
        /// Set by coProcess and cleared by fire; clearing it ends the coroutine's follow loop and
        /// lets a new count begin.
        /// </summary>
        private bool _intensify;
        [SerializeField]
        private string _intensifyFire;

        private Game_RoleSkill _skill;
        private Game_Role _role;
        private Game_Fx _loopFx;

        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }

        private void OnDestroy()
        {
            if (_loopFx)
            {
                // Ends a loop effect still showing when the component is destroyed, since nothing
                // else would.
                _loopFx.selfEnd();
            }
        }

        /// <summary>
        /// The start key begins the count and the end key stops it; any other key is a hit, and
        /// a hit while intensified lands _dmageTimes times in all and uses the intensify up, so
        /// the count starts again.
        /// </summary>
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (key.Equals(_key_start))
            {
                _startCo = true;
                return;
            }
            if (key.Equals(_key_end))
            {
                // The countdown loop never reads _startCo, so an end key during the count does not
                // stop it and _intensify can still turn true later.
                _startCo = false;
                _intensify = false;
                return;
            }
            if (!_intensify || target == null || !target.rIsAlive)
            {
                return;
            }
            _intensify = false;
            if (_loopFx)
            {
                _loopFx.selfEnd();
                _loopFx = null;
            }
            // Starts at 1 because the current hit already counts once: _dmageTimes 2 adds one
            // extra onHit call, and 1 or less adds none.
            for (int i = 1; i < _dmageTimes; i++)
            {
                Game_RoleSkill.onHit(role, target, skill != null ? skill : _skill, 0, default(Vector3), _hitFxPfb);
            }
        }

        void Update()
        {
            if (_skill && _startCo && _coProcess == null)
            {
                StartCoroutine(_coProcess = coProcess());
            }
        }

        IEnumerator _coProcess;
        private IEnumerator coProcess()
        {
            float timeLife = 0;
            // Speeds the count: with checkInvReduce 0.25 and _intensifyInv 10, time grows 1.25
            // times as fast, so intensify arrives after 8 s.
            float checkInvReduce = Ex.getProp(_skill.rRunData, eRoleSkillPropType.checkInvReduce, true);
            while (timeLife < _intensifyInv)
            {
                timeLife += Glb.rGameDTime * (1 + checkInvReduce);
                yield return null;
            }
            _intensify = true;
            if (_intensifyFire.isNotNull())
            {
                _skill.fireEvts(_intensifyFire, _role, null, _skill);
            }

            if (_loopFxPfb._fxPfb.loaded != null)
            {
                _loopFx = Game_ExFunc.instFx(_loopFxPfb._fxPfb.loaded, _role.getBonePos(_loopFxPfb._bonePt)).GetComponent<Game_Fx>();
            }
            // Keeps the effect on the bone each frame until a hit or the end key clears the flag.
            while (_intensify)
            {
                if (_loopFx)
                {
                    _loopFx.rTrans.position = _role.getBonePos(_loopFxPfb._bonePt);
                }

                yield return null;
            }

            // Clearing the reference lets Update start the next count while _startCo is still on.
            _coProcess = null;
        }
    }
}
