/*
 * A passive skill component that registers with the global Glb_SkillPropManager under its role's
 * instance ID, so the manager can ask it to adjust skill property values. init collects the
 * condition components on the same GameObject and records which property types the mod array
 * touches. getChangedVal applies the first matching mod once per getOverlap stack when all
 * conditions pass, then multiplies by the skill's power plus one. Subclasses override
 * checkOrigCondition and getOverlap to add a condition or change the scale. init must run before
 * getChangedVal, and OnDestroy unregisters under the same ID.
 */
using CommonCode;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkill_SkillPropChange : Game_RoleSkill_Passive
    {
        [Header("——动态修改全局技能属性——")]
        [SerializeField]
        protected Game_RoleSkill_PropMod[] _skillDataMod;

        /// <summary>
        /// Filled from GetComponents in init, so only condition components on this same GameObject
        /// take part.
        /// </summary>
        private IGame_ConditionCheck_Role[] _conditionCheckRoleList;

        /// <summary>
        /// Filled in init so getChangedVal can reject untouched types before walking _skillDataMod.
        /// If two mods share a type, only the first in array order is applied.
        /// </summary>
        [HideInInspector]
        public List<eRoleSkillPropType> _propIds = new List<eRoleSkillPropType>();
        private int _roleID;
        public override void init(Game_Role role)
        {
            base.init(role);
            _conditionCheckRoleList = GetComponents<IGame_ConditionCheck_Role>();
            CommonCode.Ex.log(string.Format("{0} 角色检测数量={1}", rGameName, _conditionCheckRoleList == null ? 0 : _conditionCheckRoleList.Length));

            // Kept so OnDestroy removes this component under the same key passed to addChange.
            _roleID = role.GetInstanceID();

            // Cleared first so a repeated init does not add the same types again.
            _propIds.Clear();
            foreach (var mod in _skillDataMod)
            {
                _propIds.Add(mod._prop._type);
            }
            SingletonUnity<Glb_SkillPropManager>.Instance.addChange(_roleID, this);
        }

        /// <summary>
        /// If the type is not listed, Val is still multiplied by the power factor. If the
        /// conditions fail, Val comes back unchanged with no multiplier. Otherwise the delta from
        /// Ex.calModVal is added getOverlap times. For example, with Val 10, a delta of 2, overlap
        /// 3 and power 0, the result is 16. With power 1 it is 32.
        /// </summary>
        public float getChangedVal(eRoleSkillPropType type, float Val, params object[] data)
        {
            CommonCode.Ex.log(string.Format("{0}尝试修改技能属性{1},原始值={2}", rGameName, type, Val));
            if (_propIds.Contains(type))
            {
                if (!checkConditionsOk(data))
                {
                    return Val;
                }

                CommonCode.Ex.log(string.Format("修改技能属性生效{0},原始值={1}", type, Val));
                for (int i = 0; i < _skillDataMod.Length; ++i)
                {
                    if (_skillDataMod[i]._prop._type == type)
                    {
                        float changeVal = Ex.calModVal(Val, _skillDataMod[i]._op, _skillDataMod[i]._prop._val);
                        // An overlap of 0 adds nothing.
                        Val += changeVal * getOverlap(data);
                        break;
                    }
                }
            }
            CommonCode.Ex.log(string.Format("修改技能属性{0}值={1}", type, Val));

            // The skill's power property plus one: power 0 leaves the value as it is, and power 2
            // triples it.
            int power = rRunData.getPropInt(eRoleSkillPropType.power) + 1;
            return Val * power;
        }

        private void OnDestroy()
        {
            CommonCode.Ex.log("删除动态修改技能属性" + rGameName);
            // Unregisters before base teardown, under the key stored in init.
            SingletonUnity<Glb_SkillPropManager>.Instance.removeChange(_roleID, this);
            base.OnDestroy();
        }

        /// <summary>
        /// Checks run in order and stop at the first failure: the subclass hook, then each
        /// inherited _conList entry, then each role condition component. The other role is item 2
        /// of data. With fewer than three items, null is passed as the other role.
        /// </summary>
        public bool checkConditionsOk(params object[] data)
        {
            if (!checkOrigCondition(data))
            {
                return false;
            }

            if (_conList != null)
            {
                int max = _conList.Length;
                for (int i = 0; i < max; ++i)
                {
                    if (!_conList[i].isOk(data))
                    {
                        return false;
                    }
                }
            }
            if (_conditionCheckRoleList != null && _conditionCheckRoleList.Length != 0)
            {
                CommonCode.Ex.log("角色检测");
                Game_Role otherRole = null;
                if (data.Length >= 3)
                {
                    otherRole = CommonCode.Ex.getVal<Game_Role>(data, 2, null);
                }

                for (int i = 0; i < _conditionCheckRoleList.Length; ++i)
                {
                    if (!_conditionCheckRoleList[i].ICheckRoleCondition(_role, otherRole))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Default hook: no extra condition. Subclasses override it to gate the mod.
        /// </summary>
        public virtual bool checkOrigCondition(params object[] data)
        {
            return true;
        }

        /// <summary>
        /// Default stack count: the mod delta is applied once.
        /// </summary>
        public virtual int getOverlap(params object[] data)
        {
            return 1;
        }
    }
}
