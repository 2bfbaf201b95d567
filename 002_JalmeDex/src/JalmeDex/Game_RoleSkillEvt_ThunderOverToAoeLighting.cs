/*
 * Fires a lightning cast object from the caster, or from a point in the extra data when there is
 * no caster, but only when the target carries one of the listed condition buffs. The cast object's
 * hit and end events share one handler. That handler plays a sound and applies hit damage when a
 * role was struck. It then spawns the hit prefab at the impact point, either as another cast
 * object or as an effect facing the cast direction.
 */
using CommonCode;
using System;
using UnityEngine;

namespace JalmeDex {
	public class Game_RoleSkillEvt_ThunderOverToAoeLighting : Game_RoleSkillEvt {
		[SerializeField]
		protected RefGameObject _pfbCastObj = null;
		[SerializeField]
		protected RefGameObject _pfbHitObj = null;
		[SerializeField]
		private RefGameObject[] _conditionBuffs = null;
		[SerializeField]
		private bool _checkOverlapMax = false;
		[SerializeField, Header("-audio-")]
		private Game_RoleAudio _sndCast = null;
		[SerializeField]
		private Game_RoleAudio _sndHit = null;
		[SerializeField]
		private Game_RoleAudio _sndShout = null;
		[SerializeField]
		private Game_RoleAudio _sndObjEnd = null;
		public override void fire( string key, Game_Role caster, Game_Role target, Game_RoleSkill skill,
			params object[] exData ) {
			// An empty condition list lets the skill fire with no check. Otherwise any one listed
			// buff on the target is enough, and with _checkOverlapMax set that buff must also be
			// at its stack limit.
			if ( _conditionBuffs.Length > 0 ) {
				bool matched = false;
				int length = _conditionBuffs.Length;
				for ( int indx = 0; indx < length; indx++ ) {
					Game_RoleBuff buff = target.hasBuff( _conditionBuffs[indx].rResName );
					if ( buff != null && ( !_checkOverlapMax || buff.rIsOverlapMax ) ) {
						matched = true;
						break;
					}
				}
				if ( !matched ) {
					return;
				}
			}
			// Without a caster, exData[0] is the start point and exData[1] the aim point, so the
			// direction becomes aim minus start. castRole falls back to the skill's owner for
			// damage and notifications.
			Vector3 srcPos = caster != null ? caster.rAtkPos : CommonCode.Ex.getVal( exData, 0, Vector3.zero );
			Game_Role castRole = caster ?? skill.rRole;
			Vector3 disVec = Vector3.zero;
			disVec = castRole.rwDir;
			if ( caster == null ) {
				disVec = CommonCode.Ex.getVal( exData, 1, Vector3.zero ) - srcPos;
			}
			int divides = skill.rRunData.getPropInt( eRoleSkillPropType.divide, true );
			// A null hitOne plays the end sound and skips damage; the hit prefab is spawned in
			// both cases.
			Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> onHitWoldFunc = ( fly, hitPos, hitOne, stackPfb, exDamageX ) => {
				if ( hitOne != null ) {
					Ex.fmod_play( _sndHit, caster );
					Game_RoleSkill.onHit( castRole, hitOne, skill, exDamageX, fly.rTrans.right, null, null );
				} else {
					Ex.fmod_play( _sndObjEnd, caster );
				}
				// A hit prefab not tagged cast_obj is spawned as a plain effect through the
				// skill's effect replacement, facing the cast direction. An absent prefab spawns
				// nothing.
				if ( _pfbHitObj.loaded == null || _pfbHitObj.loaded.tag != eTag.cast_obj.ToString() ) {
					if ( _pfbHitObj.loaded != null ) {
						Game_Fx instFx = GameObject.Instantiate( skill.getRepFx( _pfbHitObj ).loaded, hitPos, Quaternion.identity )
							.GetComponent<Game_Fx>();
						instFx.setDir( disVec.normalized );
						instFx.setScale( caster, hitOne );
					}
					return;
				}
				GameObject.Instantiate( _pfbHitObj.loaded, hitPos, Quaternion.identity ).GetComponent<Game_CastObj>().init( castRole, hitOne, skill );
			};
			Vector3 dir = disVec.normalized;
			if ( caster != null ) {
				caster.notify( "msg_enchant_cast", caster, target, skill, dir );
			}
			Ex.fmod_play( _sndCast, caster );
			Ex.fmod_play( _sndShout, caster );
			Game_CastObj castObj = GameObject.Instantiate( skill.getRepFx( _pfbCastObj ).loaded, srcPos, Quaternion.identity )
				.GetComponent<Game_CastObj>();
			castObj._evtHit += onHitWoldFunc;
			castObj.init( castRole, target, skill, dir );
			castObj._evtEnd += onHitWoldFunc;
			castRole.notify( "msg_on_castObj", castRole, target, skill, castObj );
		}
	}
}
