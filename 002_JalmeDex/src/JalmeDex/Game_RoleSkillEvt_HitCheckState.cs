/*
 * When fired, reads a named boolean state on either the caster or the target. Only if that state
 * equals _roleState does it apply the configured buff lists to the caster and to the target. fire
 * first stores the caster, skill, extra buff time and power in fields, and AddBuff passes those to
 * every addBuff call. AddBuff therefore depends on fire having set them.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_HitCheckState : Game_RoleSkillEvt
    {
        [SerializeField] private bool isCheckCaster = true;//检测施法者状态，反之则检测目标状态
        [SerializeField] private string _roleStateKey;
        [SerializeField] private bool _roleState;
        [SerializeField] private RefGameObject[] _addTargetBuffs;
        [SerializeField] private RefGameObject[] _addCasterBuffs;

        private Game_Role _caster;
        private Game_RoleSkill _skill;

        /// <summary>
        /// Extra buff time and power, read from the skill's run data on each fire and passed with
        /// every buff applied.
        /// </summary>
        protected float _exBuffTime;
        protected int _exPower;

        public override void fire(string key, Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (caster == null)
            {
                return;
            }

            _caster = caster;
            _skill = skill;
            _exBuffTime = Ex.getProp(skill.rRunData, eRoleSkillPropType.buff_time, true);
            _exPower = Ex.getPropInt(skill.rRunData, eRoleSkillPropType.power, true);

            var actor = isCheckCaster ? caster : target;
            if (actor.GetRoleState(_roleStateKey) != _roleState)
                return;

            AddBuff(caster, _addCasterBuffs);
            AddBuff(target, _addTargetBuffs);
        }

        private void AddBuff(Game_Role role, RefGameObject[] buffs)
        {
            if (buffs == null || buffs.Length == 0)
            {
                return;
            }

            // A missing or dead role gets no buffs at all.
            if (role == null || !role.rIsAlive)
            {
                return;
            }

            foreach (RefGameObject t in buffs)
            {
                //此处容错
                if (t.loaded == null)
                    continue;

                // Entries with an unloaded prefab were skipped one at a time above, so the rest of
                // the list is still applied.
                role.addBuff(t.loaded, _caster, _skill, _exPower, _exBuffTime);
            }
        }
    }
}
