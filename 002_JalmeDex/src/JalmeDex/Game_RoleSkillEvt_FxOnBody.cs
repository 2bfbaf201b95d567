/*
 * Plays the hit sound and spawns the skill's effect prefab one unit from the caster's centre,
 * toward the target, with identity rotation, but only when the skill has resolved the prefab.
 */
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_FxOnBody : Game_RoleSkillEvt
    {
        [SerializeField]
        private CommonCode.RefGameObject _fxPfb;
        [SerializeField]
        private Game_RoleAudio _sndHit;
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            skill.getRepFx(_fxPfb);
            if (_fxPfb.loaded != null)
            {
                Ex.fmod_play(_sndHit, role);
                Vector3 diff = target.transform.position - role.transform.position;
                Object.Instantiate(_fxPfb.loaded, role.rCenterPos + diff.normalized, Quaternion.identity);
            }
        }
    }
}
