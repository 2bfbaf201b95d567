/*
 * Relays chosen event keys: each configured item maps a received key to groups of keys, and one
 * group, picked at random, is fired on this object's own skill.
 */
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_RandomFireEvt : Game_RoleSkillEvt
    {
        [UnityEngine.SerializeField] private stFireItem[] _fireItemArray;
        private Game_RoleSkill _skill;

        private void Awake()
        {
            _skill = GetComponent<Game_RoleSkill>();
            for (int i = 0, icnt = _fireItemArray.Length; i < icnt; i++)
            {
                // Each receive key is appended to _onKey, separated by spaces, when the component
                // wakes.
                _onKey = _onKey + " " + _fireItemArray[i].reciveKeyName;
            }
        }

        public override void fire(string key, Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            for (int i = 0, icnt = _fireItemArray.Length; i < icnt; i++)
            {
                var item = _fireItemArray[i];
                // Only the first matching item fires, even if later items share the key.
                if (key.Equals(item.reciveKeyName))
                {
                    _skill.fireEvts(item.fireKeyGroups.randGet(), caster, target, skill, exData);
                    break;
                }
            }
        }
    }
}
