/*
 * Base class for a condition that decides whether a received message passes. Subclasses implement
 * OnCheck. The interface's Check first runs Init once to find the owning skill and its role, then
 * delegates to OnCheck. CheckCondition is a shared numeric comparison helper for subclasses.
 */
using UnityEngine;

namespace JalmeDex
{
    public abstract class ReciveMsgCondition : MonoBehaviour, IReciveMsgCondition
    {
        public enum eConditionOrder
        {
            first,
            middle,
            last,
        }

        /// <summary>
        /// An inspector-set order category for the condition. ReciveMsgCondition_Counter defaults
        /// it to last.
        /// </summary>
        public eConditionOrder _conditionOrderType = eConditionOrder.first;

        protected Game_RoleSkill _skill;
        protected Game_Role _role;
        private bool _isInit;
        protected abstract bool OnCheck(Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData);

        /// <summary>
        /// The _isInit flag makes the lookup run once. _skill and _role are available to OnCheck
        /// only through Check.
        /// </summary>
        private void Init()
        {
            if (_isInit)
                return;

            _isInit = true;
            _skill = GetComponentInParent<Game_RoleSkill>();
            if (_skill == null)
            {
                _skill = GetComponent<Game_RoleSkill>();
            }

            _role = _skill.rRole;
        }

        bool IReciveMsgCondition.Check(Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            Init();
            return OnCheck(caster, target, skill, exData);
        }

        /// <summary>
        /// Fails only when the chosen comparison fails. For example, over with 5 and 5 returns
        /// false, over_equal returns true, and any unlisted operator passes.
        /// </summary>
        public bool CheckCondition(eCheckOp checkOp, float curValue, float checkValue)
        {
            switch (checkOp)
            {
                case eCheckOp.equal:
                    {
                        if (curValue != checkValue)
                            return false;
                    }
                    break;
                case eCheckOp.not_equal:
                    {
                        if (curValue == checkValue)
                            return false;
                    }
                    break;
                case eCheckOp.over:
                    {
                        if (curValue <= checkValue)
                            return false;
                    }
                    break;
                case eCheckOp.over_equal:
                    {
                        if (curValue < checkValue)
                            return false;
                    }
                    break;
                case eCheckOp.below:
                    {
                        if (curValue >= checkValue)
                            return false;
                    }
                    break;
                case eCheckOp.below_equal:
                    {
                        if (curValue > checkValue)
                            return false;
                    }
                    break;
                default:
                    break;
            }

            return true;
        }
    }
}
