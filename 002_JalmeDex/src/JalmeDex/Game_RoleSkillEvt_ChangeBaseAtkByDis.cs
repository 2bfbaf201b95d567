/*
 * Gives a role a temporary base attack while the AI's target is out of range of the original base
 * attack, and removes it once the target comes back in range. _isChanged records the current
 * state, so each transition calls setTempBaseSkill once instead of on every fire.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_ChangeBaseAtkByDis : Game_RoleSkillEvt
    {
        [SerializeField]
        private RefGameObject _skillPfb;

        private bool _isChanged = false;
        private Game_RoleSkill _baseSkill;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (!_isChanged)
            {
                // Captured only while no swap is active, so range checks keep using the original
                // skill after the swap.
                _baseSkill = role.rBaseSkill;
            }
            if (_baseSkill == null)
            {
                return;
            }

            // The AI's target overrides the passed one. A missing target, or one that cannot be
            // chosen, leaves the state as it is.
            if(role.rAi != null)
            {
                target = role.rAi.rwTarget;
            }

            if (target == null || !target.rCanChoose)
            {
                return;
            }

            if (_baseSkill.isPosInRange(target))
            {
                if(_isChanged)
                {
                    _isChanged = false;
                    role.setTempBaseSkill(_skillPfb.loaded, false);

                }
            }
            else
            {
                if (!_isChanged)
                {
                    _isChanged = true;
                    role.setTempBaseSkill(_skillPfb.loaded, true, role.rBaseSkill);
                }
            }
        }
    }
}
