/*
 * Keeps this event registered as a cell on the caster from the _key_start key until _key_end, and
 * removes it on destroy. Keys that arrive before Start has cached the caster are ignored.
 */
using UnityEngine;
using CommonCode;
namespace JalmeDex
{
    public class Game_RoleSkillEvt_HealBullet : Game_RoleSkillEvt
    {
        [SerializeField] float _rate = 0.5f;

        [SerializeField] string _fire;

        Game_RoleSkill _skill;
        Game_Role _role;

        [Header("-audio-")]
        [SerializeField] Game_RoleAudio _sndShoot;
        [SerializeField] Game_RoleAudio _sndHit;

        private void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }

        private void OnDestroy()
        {
            if (_role != null)
            {
                _role.removeCell(this);
            }
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (_role == null)
            {
                return;
            }
            // Other keys do nothing; each start key calls addCell again.
            if (key == _key_start)
            {
                _role.addCell(this);
            }
            else if (key == _key_end)
            {
                _role.removeCell(this);
            }
        }
    }
}
