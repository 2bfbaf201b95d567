using System.Collections.Generic;
using CommonCode;

namespace JalmeDex
{
    /// <summary>
    /// Holds, per target, the custom skill values this role has handed out, and fires the given
    /// key on this role's skills each time they change.
    /// </summary>
    public class Game_Role_SkillMgr
    {
        readonly Game_Role _role;
        readonly Dictionary<Game_Role, RoleSkillCustomData> _mods = new Dictionary<Game_Role, RoleSkillCustomData>();

        public Game_Role_SkillMgr(Game_Role role)
        {
            _role = role;
        }

        /// <summary>
        /// Adds data to what target already holds, then fires fireKey (when set) on every run-time
        /// skill of this role with the caster, the target and the summed values.
        /// </summary>
        public void changeMod(Game_Role caster, Game_Role target, RoleSkillCustomData data, string fireKey)
        {
            if (target == null || data == null) return;
            RoleSkillCustomData mod;
            if (!_mods.TryGetValue(target, out mod))
            {
                mod = new RoleSkillCustomData();
                _mods.Add(target, mod);
            }
            mod._enemyAoe += data._enemyAoe;

            if (fireKey.isNull() || _role.rRtSkills == null) return;
            foreach (var skill in _role.rRtSkills.ToArray())
            {
                if (skill != null)
                    skill.fireEvts(fireKey, caster, target, skill, mod);
            }
        }
    }
}
