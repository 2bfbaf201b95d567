/*
 * Drops a falling object onto the target's ground position and then hits every role inside the
 * skill radius there. fire snaps the target's position to the terrain and starts coFall. coFall
 * shows an area hint after an optional delay, and after a second delay tweens the cast object down
 * from 20 units above. When the tween completes it spawns the landing effect, removes the hint and
 * the cast object, plays the hit sound and calls hitTarget. The landing point is taken when fire
 * runs, so the target moving later does not change where the object lands.
 */
using CommonCode;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace JalmeDex
{
    public class Game_RoleSKillEvt_ChooseTarget : Game_RoleSkillEvt
    {
        [SerializeField] float _delayHintTime;
        [SerializeField] RefGameObject _hintPfb;

        [SerializeField] float _delayCastTime;
        [SerializeField] RefGameObject _castPfb;
        [SerializeField] RefGameObject _castHit;

        [SerializeField] float _fallTime;
        [SerializeField] AnimationCurve _fallCurve;

        [Header("-audio-")]
        [SerializeField] Game_RoleAudio _sndHit;

        IEnumerator _coMove;

        public override void fire( string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData )
        {
            // Both roles are required, but the target only supplies the landing point; the hit is
            // resolved around that point, not on the target itself.
            if( role == null || target == null ) return;

            Vector3 targetPos = target.rTrans.position.fitOnTerrain( float.MinValue );
            StartCoroutine( coFall( targetPos, role, skill, exData ) );
        }

        //target 为选中目标位置
        IEnumerator coFall( Vector3 targetPos, Game_Role role, Game_RoleSkill skill, object[] exData )
        {
            // Delays of 0.001 seconds or less skip the wait, so the hint appears in the same
            // frame.
            if( _delayHintTime > 0.001f )
                yield return new WaitForSeconds( _delayHintTime );

            // The radius is read once and reused for the hint, the landing effect and the hit
            // check, so all three cover the same area.
            float radius = Ex.getProp( skill.rRunData, eRoleSkillPropType.radius, true );
            Game_Fx hint = Game_ExFunc.instFxAOE(_hintPfb.loaded, radius, targetPos);

            if( _delayCastTime > 0.001f )
                yield return new WaitForSeconds( _delayCastTime );

            Vector3 startPos = targetPos;
            startPos.y += 20;
            GameObject cast = GameObject.Instantiate( _castPfb.loaded, startPos, Quaternion.identity );
            cast.transform.DOMove( targetPos, _fallTime ).SetEase( _fallCurve ).OnComplete(() =>
            {
                if( _castHit.loaded != null )
                    Game_ExFunc.instFxAOE( _castHit.loaded, radius, targetPos );

                Ex_GameObject.safeDestory( hint.gameObject );
                Ex_GameObject.safeDestory( cast );

                Ex.fmod_play( _sndHit, role, Vector3.zero, null );

                // The caster may die during the delays or the fall; the effects still finish, but
                // no hit is applied.
                if( role != null && role.rIsAlive && skill != null )
                    hitTarget( role, targetPos, skill );
            } );
        }

        void hitTarget( Game_Role role, Vector3 hitGroundPos, Game_RoleSkill skill )
        {
            Action<Game_Role, Game_Role[]> hitFn = ( Game_Role hitOne, Game_Role[] hitList ) =>
            {
                // The hit direction points from the landing point out to each role; a role exactly
                // at the centre would give a zero vector, so the caster's facing is used instead.
                Vector3 toDir = hitOne.rTrans.position - hitGroundPos;
                if( toDir == Vector3.zero )
                    toDir = role.rwDir;

                Game_RoleSkill.onHit( role, hitOne, skill, 0, toDir );
            };


            skill.checkArea( role, Ex.getProp( skill.rRunData, eRoleSkillPropType.radius, true ), hitGroundPos, null, hitFn );
        }
    }
}
