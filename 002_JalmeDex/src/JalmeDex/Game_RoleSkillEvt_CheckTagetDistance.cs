/*
 * Fires _fireKey when the distance between the caster's centre and a target meets a comparison
 * against _distance. With _checkBoss set, the first live boss on the opposing team replaces the
 * passed target; if there is no boss, the passed target stays. CheckCondition turns _checkOp into
 * the comparison, and an operator with no case passes every distance.
 */
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
	public class Game_RoleSkillEvt_CheckTagetDistance : Game_RoleSkillEvt
	{
        [SerializeField] float _distance = 10f;
        [SerializeField] bool _checkBoss = false;
        [SerializeField] eCheckOp _checkOp;
        [SerializeField] string _fireKey;

        protected Game_Role _role = null;
        protected Game_RoleSkill _skill = null;

        protected virtual void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (_checkBoss)
            {
                foreach (var oneTarget in _role.getOppositeTeam())
                {
                    // The caster, null entries and dead roles are skipped, and the first boss
                    // found is used.
                    if (oneTarget == _role || oneTarget == null || !oneTarget.rIsAlive)
                        continue;

                    if (oneTarget.rMisc._roleType != eRoleType.boss)
                        continue;

                    target = oneTarget;
                    break;
                }
            }
            
            if (target == null || !target.rIsAlive)
                return;

            // This is the full 3D distance between centre positions, height included.
            Vector3 disVec = target.rCenterPos - _role.rCenterPos;
            float mag = disVec.magnitude;
            if (CheckCondition(mag))
            {
                _skill.fireEvts(_fireKey, _role, target, _skill, exData);
            }
        }

        /// <summary>
        /// Example: with over and _distance 10, a distance of 10 fails and 10.5 passes, while
        /// over_equal also lets 10 pass.
        /// </summary>
        public bool CheckCondition(float curValue)
        {
            switch (_checkOp)
            {
                case eCheckOp.equal:
                    // This is an exact float comparison, so equal matches only a distance exactly
                    // equal to _distance.
                    if (curValue != _distance)
                        return false;
                    break;
                case eCheckOp.not_equal:
                    if (curValue == _distance)
                        return false;
                    break;
                case eCheckOp.over:
                    if (curValue <= _distance)
                        return false;
                    break;
                case eCheckOp.over_equal:
                    if (curValue < _distance)
                        return false;
                    break;
                case eCheckOp.below:
                    if (curValue >= _distance)
                        return false;
                    break;
                case eCheckOp.below_equal:
                    if (curValue > _distance)
                        return false;
                    break;
            }

            return true;
        }
    }
}
