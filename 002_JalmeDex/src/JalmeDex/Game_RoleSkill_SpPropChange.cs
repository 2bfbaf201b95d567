/*
 * A passive skill that can never be triggered by a key: canUse, isActionSkill and use all return
 * false. When init runs, it sorts the role-condition components on the same GameObject into a
 * caster-side list and a target-side list. checkCaster and checkTarget each AND the conditions in
 * their list, and pass when that list was never created.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkill_SpPropChange : Game_RoleSkill
    {
        #region vars
        [Header("---spPropChange---")]
        [SerializeField]
        private Game_RolePropChange[] _changes;

        private List<IGame_ConditionCheck_Role> _casterConditionList;
        private List<IGame_ConditionCheck_Role> _targetConditionList;
        private int _lastUpdateFrame = -1;
        #endregion

        public override bool canUse()
        {
            return false;
        }

        public override bool isActionSkill()
        {
            return false;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            return false;
        }
        /// <summary>
        /// base.init runs before the conditions are gathered. The lists are never cleared, so a
        /// second init appends the same components again. Because the checks are ANDed, that
        /// repeats them without changing any result.
        /// </summary>
        public override void init(Game_Role role)
        {
            base.init(role);
            getRoleConditions();
        }
        private void getRoleConditions()
        {
            var list = GetComponents<IGame_ConditionCheck_Role>();
            if (list == null)
                return;

            foreach (var one in list)
            {
                // Any choice other than caster_is_self, whatever its value, puts the component in
                // the target-side list.
                if (one.IChooseRole() == eRoleCheck.caster_is_self)
                {
                    if (_casterConditionList == null)
                        _casterConditionList = new List<IGame_ConditionCheck_Role>(3);
                    _casterConditionList.Add(one);
                }
                else
                {
                    if (_targetConditionList == null)
                        _targetConditionList = new List<IGame_ConditionCheck_Role>(3);
                    _targetConditionList.Add(one);
                }
            }
        }


        /// <summary>
        /// Stops at the first condition that fails. A null list means no component of that kind was
        /// found, so the check passes.
        /// </summary>
        private bool checkCaster(Game_Role caster, Game_Role another)
        {
            if (_casterConditionList == null)
                return true;
            foreach (var one in _casterConditionList)
            {
                if (!one.ICheckRoleCondition(caster, another))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Works the same way as checkCaster, but over the target-side conditions, with the target
        /// as the checked role.
        /// </summary>
        private bool checkTarget(Game_Role target, Game_Role another)
        {
            if (_targetConditionList == null)
                return true;
            foreach (var one in _targetConditionList)
            {
                if (!one.ICheckRoleCondition(target, another))
                    return false;
            }
            return true;
        }
    }
}
