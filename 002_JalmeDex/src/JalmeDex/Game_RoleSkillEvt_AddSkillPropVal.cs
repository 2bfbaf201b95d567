/*
 * Changes the owning skill's run data by a scaled set of property mods when an event fires, then
 * can fire further events on the event's skill.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// Add role's skill prop val.
    /// technically increase rt val and add count
    /// </summary>
    public class Game_RoleSkillEvt_AddSkillPropVal : Game_RoleSkillEvt
    {
        [SerializeField]
        bool _usePower;

        [SerializeField]
        Game_RoleSkill_PropMod[] _data;

        [SerializeField] string _keyFire;

        Game_RoleSkill _skill;
        Game_Role _role;

        void Start()
        {
            _skill = GetComponentInParent<Game_RoleSkill>();
            if (_skill == null)
            {
                _skill = GetComponent<Game_RoleSkill>();
            }

            _role = _skill.rRole;
        }

        int _lastUpdateFrame = -1;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill,
            params object[] exData)
        {
            // Only the first call in a frame does anything, so several triggers in the same frame
            // apply the mods once.
            if (_lastUpdateFrame == Time.frameCount)
            {
                return;
            }

            _lastUpdateFrame = Time.frameCount;
            int power = 1;
            if (_usePower)
            {
                // The scale is power minus one: power 3 applies each mod at twice its value, and
                // power 1 applies nothing. Without _usePower the scale is 1.
                power = _skill.rRunData.getPropInt(eRoleSkillPropType.power) - 1;
            }

            foreach (var info in _data)
            {
                _skill.rRunData.mod(_skill.rBaseData, info._op, info._prop._type, power * info._prop._val, true);
            }

            if (_keyFire.isNotNull())
            {
                skill.fireEvts(_keyFire, role, target, skill);
            }
        }
    }
}
