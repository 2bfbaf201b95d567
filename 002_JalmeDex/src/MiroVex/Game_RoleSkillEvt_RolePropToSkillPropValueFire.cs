/*
 * Reads one property of the owning role, turns it into a number, and fires the skill's _keyFire
 * events with that number as extra data. GetPropValue turns hpRestore into an absolute amount by
 * multiplying it by hp; other types pass through unchanged. Start must run first to set _role from
 * the skill on the same object.
 */
using CommonCode;
using JalmeDex;
using UnityEngine;

namespace MiroVex {
    public class Game_RoleSkillEvt_RolePropToSkillPropValueFire
        : JalmeDex.Game_RoleSkillEvt {
        public override void fire(string key, JalmeDex.Game_Role role,
            JalmeDex.Game_Role target, JalmeDex.Game_RoleSkill skill,
            params object[] exData) {
            // The property comes from _role, set in Start, not from the role argument.
            float val = this._role.getFData(false).getProp(this._propType,
                this._role);
            val = this.GetPropValue(this._propType, val);
            // For example, hpRestore 0.05 with hp 1000 gives 50, and a _toValueRate of 2 makes
            // 100. With _usePower and power 1, a further 100 is added, for 200.
            val *= this._toValueRate;
            if (this._usePower) {
                float power = JalmeDex.Ex.getProp(skill.rRunData,
                    JalmeDex.eRoleSkillPropType.power, true);
                val += val * power;
            }

            // With _greaterThan0 set, a zero or negative value fires nothing; when it is cleared,
            // every value fires.
            if (this._greaterThan0 && val > 0 || !this._greaterThan0) {
                skill.fireEvts(this._keyFire, this._role, null, skill, val);
            }
        }

        void Start() {
            this._skill = GetComponent<JalmeDex.Game_RoleSkill>();
            this._role = this._skill.rRole;
        }

        protected float GetPropValue(JalmeDex.eRolePropType propType,
            float val) {
            switch (propType) {
            case JalmeDex.eRolePropType.hpRestore:
                val *= this._role.getFData(false).getProp(
                    JalmeDex.eRolePropType.hp, this._role);
                break;
            default:
                return val;
            }

            return val;
        }

        [SerializeField] private JalmeDex.eRolePropType _propType;
        [SerializeField] private float _toValueRate = 1f;
        [SerializeField] private string _keyFire;
        [SerializeField] private bool _greaterThan0 = true;
        [SerializeField] private bool _usePower;
        protected JalmeDex.Game_Role _role;
        protected JalmeDex.Game_RoleSkill _skill;
    }
}
