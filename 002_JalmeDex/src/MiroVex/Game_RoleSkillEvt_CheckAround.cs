/*
 * When fired, collects roles within a radius of the skill owner, on its own team's layer or the
 * opposing layer. It keeps those that pass at least one IReciveMsgCondition found on this object
 * or its children. If at least _checkCount remain, it fires the skill's _fireKey events with that
 * list. With _usePower set, the count is first written into the skill's power property so later
 * events can scale by it. Start must run before fire to resolve the skill, the role and the
 * conditions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MiroVex {
    public class Game_RoleSkillEvt_CheckAround : JalmeDex.Game_RoleSkillEvt {
        public override void fire(string key, JalmeDex.Game_Role role,
            JalmeDex.Game_Role target, JalmeDex.Game_RoleSkill skill,
            params object[] exData) {
            // A _checkRadius of zero or less means the skill's own radius property is used
            // instead.
            float radius = this._checkRadius <= 0
                ? JalmeDex.Ex.getProp(
                    this._skill.rRunData, JalmeDex.eRoleSkillPropType.radius,
                    true)
                : this._checkRadius;
            var targets = this._skill.getTargetListByArea(
                this._checkSelfTeam
                    ? JalmeDex.Game_ExFunc.getSelfLayerE(this._role)
                    : JalmeDex.Game_ExFunc.getOppositeLayerE(this._role)
                , radius, this._role.rTrans.position);
            List<JalmeDex.Game_Role> reals_targets =
                new List<JalmeDex.Game_Role>();
            // With no conditions found, no target passes, so events fire only when _checkCount is
            // 0 or less.
            foreach (var i_target in targets) {
                // A target is added once when it passes any of the conditions.
                foreach (var i_msgCondition in this._reciveMsgCondition) {
                    bool pass = i_msgCondition.Check(
                        this._role, i_target, this._skill);
                    if (pass) {
                        reals_targets.Add(i_target);
                        break;
                    }
                }
            }

            // For example, a _checkCount of 2 with three passing targets fires the events and sets
            // power to 3.
            if (reals_targets.Count >= this._checkCount) {
                if (this._usePower) {
                    JalmeDex.Ex.setProp(
                        this._skill.rRunData,
                        JalmeDex.eRoleSkillPropType.power,
                        reals_targets.Count, false);
                }

                // The target argument is null; the list of passing roles travels as extra data.
                this._skill.fireEvts(this._fireKey, this._role, null,
                    this._skill, reals_targets);
            }
        }

        void Start() {
            // The skill is looked up on this object or its parents, then on this object alone.
            this._skill = GetComponentInParent<JalmeDex.Game_RoleSkill>();
            if (this._skill == null) {
                this._skill = GetComponent<JalmeDex.Game_RoleSkill>();
            }

            this._role = this._skill.rRole;
            this.InitReciveMsgCondition();
        }

        protected void InitReciveMsgCondition() {
            // Clearing first keeps repeated calls from adding the same conditions twice.
            this._reciveMsgCondition.Clear();
            JalmeDex.IReciveMsgCondition[] conditions
                = this.GetComponentsInChildren<JalmeDex.IReciveMsgCondition>();
            if (conditions != null) {
                this._reciveMsgCondition.AddRange(conditions);
            }
        }

        [SerializeField] private bool _skipSelf = true;
        [SerializeField] private float _checkCount = 1;
        [SerializeField] private string _fireKey;
        [SerializeField] private bool _checkSelfTeam;
        [SerializeField] private float _checkRadius;
        [SerializeField] private bool _usePower;
        private JalmeDex.Game_RoleSkill _skill;
        private JalmeDex.Game_Role _role;
        private List<JalmeDex.IReciveMsgCondition> _reciveMsgCondition
            = new List<JalmeDex.IReciveMsgCondition>();
    }
}
