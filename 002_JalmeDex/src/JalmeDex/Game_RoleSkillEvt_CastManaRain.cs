/*
 * Drops one cast object on the terrain: at the target's position when the skill can reach it,
 * otherwise 3 units ahead of the caster. The same callback handles both hit and end and plays the
 * hit sound.
 */
using UnityEngine;
using CommonCode;

namespace JalmeDex {
    public class Game_RoleSkillEvt_CastManaRain : Game_RoleSkillEvt {

        [SerializeField]
        RefGameObject _castPfb;

        [Header("-audio-")]
        [SerializeField]
        Game_RoleAudio _sndHit;
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData) {
            Vector3 castPos = Vector3.zero;
            if (target != null && skill.isPosInRange(target)) {
                castPos = target.rTrans.position.fitOnTerrain();
            } else {
                castPos = (role.rTrans.position + role.rwDir.normalized * 3).fitOnTerrain();
            }
            System.Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> meteorFunc =
                        (fly, hitPos, hitOne, stackPfb, exDamageX) => {
                            // No sound once the caster is gone or this component is destroyed, or
                            // when the call carries no hit role.
                            if (role == null || this == null || hitOne == null)
                                return;
                            _sndHit.fmod_play(role);
                        };

            var cast = GameObject.Instantiate(skill.getRepFx(_castPfb).loaded, castPos, Quaternion.identity).GetComponent<Game_CastObj>();
            cast._evtHit += meteorFunc;
            cast.init(role, target, skill);
            // The end event reuses the hit callback, so the sound plays at the end only when a hit
            // role is passed.
            cast._evtEnd += meteorFunc;
        }
    }
}
