/*
 * Scales the inherited property change by how many other roles are inside the skill radius. The
 * count is refreshed at most once per _checkInv seconds and cached in _lastVal between checks.
 */
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkill_SkillPropChange_OverlapNearEnemy: Game_RoleSkill_SkillPropChange
    {
        [SerializeField]
        private int _defaultPower = 1;

        [SerializeField]
        private float _checkInv = 0.5f;

        private int _lastVal = 1;

        [SerializeField]
        private bool _checkEnemy;

        [SerializeField]
        private int _startCount;
        private float _lastCheckTime;
        public override int getOverlap(params object[] data)
        {
            // Inside the interval the cached value is returned without a new area check.
            if(Time.time < _lastCheckTime + _checkInv)
            {
                return _lastVal;
            }
            _lastCheckTime = Time.time;

            int count = 0;
            float radius = rRunData.getProp(eRoleSkillPropType.radius);

            checkArea(_role, radius, _role.rTrans.position, null,
            (checkRole, checkList) =>
            {
                // The owner itself is not counted.
                if (_role != checkRole)
                    ++count;
            });

            // For example, with _defaultPower 1 and _startCount 2, five roles give 1 + 5 - 2 = 4.
            // Two or fewer roles give 1.
            if (count <= _startCount)
            {
                _lastVal = _defaultPower;
            }
            else
            {
                _lastVal = _defaultPower + count - _startCount;
            }
            return _lastVal;

        }
    }
}
