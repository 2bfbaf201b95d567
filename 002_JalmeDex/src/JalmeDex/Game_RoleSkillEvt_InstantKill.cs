/*
 * Kills a living target outright when a skill event fires: unless damage is globally paused or the
 * target refuses direct kills, it spawns a randomly picked hit effect (the skill may swap it)
 * facing the caster's direction, pops an instant-kill hint, forces the target's runtime HP to -1
 * and hands the target to the shared death processing.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex {
    public class Game_RoleSkillEvt_InstantKill : Game_RoleSkillEvt {

        [SerializeField]
        private RefGameObject[] _hitFx;

        public override void fire( string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData ) {
            if ( Game_GlbRtData._gStopCalDamage ) return;
            if ( target == null || !target.rIsAlive ) return;
            if ( target.cannotKillDirectly() ) return;
            if ( _hitFx.Length > 0 ) {
                RefGameObject fxRef = _hitFx.randGet();
                fxRef = skill.getRepFx( fxRef );
                GameObject fxObj = GameObject.Instantiate( fxRef.loaded, target.rHitPos, Quaternion.identity );
                Game_Fx fx = fxObj.GetComponent<Game_Fx>();
                fx.setDir( role.rwDir );
            }
            Vector3 hitPos = target.rHitPos;
            // The literal color is the fallback used when the configured damage-color entry is
            // absent.
            Color hintColor = Vals.Inst._damageColor.getVal( 7, (Color)new Color32( 219, 28, 48, 255 ) );
            Vector3 hintDir = role.rwDir;
            Game_ExFunc.popHintMsg( "hint_instantKill", hitPos, hintColor, hintDir, target );
            target.getFData().setProp( eRolePropType.rtHp, -1 );
            Game_Event.processDead( role, target, skill );
        }
    }
}
