using System.Collections.Generic;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    /// <summary>
    /// Zone fixed where it was placed that hits every enemy within the skill radius a given number
    /// of times, one round per interval, and then ends.
    /// </summary>
    public class Game_CastObj_IntervalHitAreaByPos : Game_CastObj
    {
        //re: the time between two hit rounds
        [SerializeField]
        protected float _hitInv = 0.3f;
        //re: wait one interval before the first round
        [SerializeField]
        protected bool _firstHitDelay = false;
        //re: hit rounds when init gives none
        [SerializeField]
        protected int _defHitTimes = 1;

        private int _hitTimesLeft;
        private float _checkTimeStamp;
        private bool _isEnd = true;
        private Vector3 _hitPos;
        private List<Game_Role> _result;

        public void init(Game_Role caster, Game_Role target, Game_RoleSkill skill, int prefHitTimes)
        {
            _hitTimesLeft = prefHitTimes > 0 ? prefHitTimes : _defHitTimes;
            _checkTimeStamp = _firstHitDelay ? _hitInv : 0f;
            _isEnd = false;
            init(caster, target, skill);
            _hitPos = _trans.position.fitOnTerrain(float.MinValue);
        }

        void Update()
        {
            if (_isEnd)
                return;
            if (_caster == null || _skill == null)
            {
                finish();
                return;
            }
            if (_checkTimeStamp > 0)
            {
                _checkTimeStamp -= Glb.rGameDTime;
                return;
            }
            _checkTimeStamp = _hitInv.max(0.05f);
            hitCheck();
            _hitTimesLeft--;
            if (_hitTimesLeft <= 0)
            {
                onEnd(this, _hitPos);
                finish();
            }
        }

        private void hitCheck()
        {
            float radius = _skill.rRunData.getProp(eRoleSkillPropType.radius);
            _skill.getTargetListByAreaNonAlloc(ref _result, _caster.getOppositeLayerE(), radius, _hitPos);
            if (_result.Count == 0)
                return;
            // The damage scale follows the number of targets in range, as in the other areas.
            float scaleFactor = _skill.getOverlapDamage(_result.Count);
            foreach (var role in _result.ToArray())
            {
                if (role == null || !role.rIsAlive)
                    continue;
                onHit(this, role.rHitPos, role, null, scaleFactor);
            }
            _result.Clear();
        }

        private void finish()
        {
            _isEnd = true;
            Game_Fx fx = GetComponent<Game_Fx>();
            if (fx != null)
            {
                fx.end();
            }
            else
            {
                gameObject.safeDestory();
            }
        }
    }
}
