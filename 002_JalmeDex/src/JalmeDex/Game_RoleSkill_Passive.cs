/*
 * Runs a passive skill that only carries rune attributes and can never be used. When rune data is
 * set, each _opList entry registers a condition function with Game_GlbRtData that yields _addVal
 * scaled by power while the static conditions hold, and 0 otherwise. _conditionData keeps these
 * delegates in _opList order so removal can hand the same ones back. setRuneData, unInit and
 * OnDestroy remove the old registrations, with _oldPower above -1 marking that some exist.
 */
using System.Collections.Generic;
using UnityEngine;
using static CommonCode.Ex;

namespace JalmeDex
{
    /// <summary>
    /// 被动技能，该技能不属于主动技能，仅仅作为一种符文属性存在
    /// </summary>
    public class Game_RoleSkill_Passive : Game_RoleSkill
    {
        /// <summary>
        /// 被动技能可以修改的角色属性列表
        /// 需要配置到该列表的属性，可以增加角色符文属性，只有存在符文属性的情况下属性才可以生效
        /// </summary>
        [Header("------")]
        [SerializeField]
        private Game_GlbRtData_Op[] _opList;
        /// <summary>
        /// -1 means no functions are registered; otherwise it holds the power at the last
        /// registration.
        /// </summary>
        private int _oldPower = -1;
        /// <summary>
        /// Index i holds the function registered for _opList[i].
        /// </summary>
        private List<System.Func<float>> _conditionData;

        public override bool canUse()
        {
            return false;
        }

        public override bool isActionSkill()
        {
            return false;
        }

        /// <summary>
        /// Returns true without doing anything.
        /// </summary>
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            return true;
        }

        /// <summary>
        /// Unregisters this skill from the role's special-status list and removes any global
        /// condition functions still registered.
        /// </summary>
        protected void OnDestroy()
        {
            if (_role != null && _role.rChangeSpStatus.Contains(this))
            {
                _role.rChangeSpStatus.Remove(this);
            }

            if (_opList.Length < 1)
            {
                return;
            }

            if (_oldPower > -1)
            {
                enableGlbRoleData(false);
            }

            _oldPower = -1;
        }
        /// <summary>
        /// Does not call base.init; it only stores the role and initializes the condition
        /// components on this GameObject.
        /// </summary>
        public override void init(Game_Role role)
        {
            _role = role;
            _conList = GetComponents<IGame_Condition>();
            foreach (var item in _conList)
            {
                item.init(role, this);
            }
        }

        public override void unInit()
        {
            if (_opList.Length < 1)
            {
                return;
            }

            if (_oldPower > -1)
            {
                enableGlbRoleData(false);
            }

            _oldPower = -1;
        }

        /// <summary>
        /// Old functions are removed before the base applies the new rune data, and new ones are
        /// registered with the updated power, so values never stack across updates.
        /// </summary>
        public override void setRuneData(object[] runeData, int exPower = 0)
        {
            if (_opList.Length < 0)
            {
                base.setRuneData(runeData, exPower);
                return;
            }

            if (_oldPower > -1)

            {
                enableGlbRoleData(false);
            }

            base.setRuneData(runeData, exPower);
            enableGlbRoleData(true);
            _oldPower = (int)Ex.getProp(rRunData, eRoleSkillPropType.power, true);
        }

        private void enableGlbRoleData(bool b)
        {
            if (b)
            {
                if (_conditionData == null)
                {
                    _conditionData = new List<System.Func<float>>(4);
                }

                var power = Ex.getProp(rRunData, eRoleSkillPropType.power, true);
                foreach (var item in _opList)
                {
                    // The value is _addVal × (1 + power); for example, _addVal 0.1 with power 2
                    // gives 0.3. It is fixed at registration, so a power change needs another
                    // setRuneData.
                    var resVal = item._addVal + item._addVal * power;
                    // The closure checks the static conditions each time it is evaluated, so the
                    // bonus switches between resVal and 0 without re-registering.
                    System.Func<float> func = () => isStaticConditionOk() ? resVal : 0f;
                    _conditionData.Add(func);
                    Game_GlbRtData.addGlbRoleConditionData(_role, func, item._key, item._subKey);
                }
                return;
            }

            if (_conditionData == null)
            {
                return;
            }

            // Removal pairs each _opList entry with the delegate at the same index.
            for (int i = 0; i < _opList.Length; i++)
            {
                var item = _opList[i];
                Game_GlbRtData.removeGlbRoleConditionData(_role, _conditionData[i], item._key, item._subKey);
            }

            // Cleared so the next registration starts again at index 0.
            _conditionData.Clear();
        }
    }
}
