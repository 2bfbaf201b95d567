/*
 * Passes on every _satisfiedNum-th check, then starts counting again. A _satisfiedNum of zero or
 * less passes every check. OnEndFire clears the count early.
 */
using UnityEngine;

namespace JalmeDex
{
    public class ReciveMsgCondition_Counter : ReciveMsgCondition, IReciveMsgCondition_EndFire
    {
        [SerializeField] protected int _satisfiedNum;
        protected int _curNum; //当前次数

        /// <summary>
        /// Reset runs when the component is added or reset in the editor, and defaults this
        /// condition's order to last.
        /// </summary>
        private void Reset()
        {
            _conditionOrderType = eConditionOrder.last;
        }

        public void OnEndFire()
        {
            _curNum = 0;
        }

        protected override bool OnCheck(Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (_satisfiedNum > 0)
            {
                _curNum++;
                // With _satisfiedNum 3, checks one and two fail, and check three passes and resets
                // the count.
                if (_satisfiedNum == _curNum)
                {
                    _curNum = 0;
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }
    }
}
