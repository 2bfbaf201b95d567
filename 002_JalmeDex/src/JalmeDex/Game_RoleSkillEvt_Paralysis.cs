/*
 * Paralyzes units around the caster and drags them toward a point near the caster for _moveTime.
 * fire plays sounds, announces the cast and freezes every unit in the skill radius. For units
 * whose forced freeze now belongs to this skill, it also shows a hit effect, adds the optional
 * buff and starts coGoToBoss. That coroutine walks the unit along a tile path and releases the
 * freeze when the time is up.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex {
	public	class		Game_RoleSkillEvt_Paralysis : Game_RoleSkillEvt {

		[SerializeField]
		KeyRefGameObj[]	_hitFx				= null;
		[SerializeField]
		float			_moveTime			= 0f;
		[SerializeField]
		RefGameObject	_buffPfb			= null;

		[Header("-audio-")]
		[SerializeField]
		Game_RoleAudio	_sndHit				= null;
		[SerializeField]
		Game_RoleAudio	_sndShout			= null;

		public	override void		fire( string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[ ] exData )
		{
			if( role == null )
				return;
			_sndShout.fmod_play( role );
			role.notify( "msg_enchant_cast", role, target, skill, role.rwDir );

			// 音效
			_sndHit.fmod_play( role );

			// 伤害处理
			skill.checkArea( role, Ex.getProp( skill.rRunData, eRoleSkillPropType.radius, true ), role.rTrans.position, null, ( hitOne, hitList ) => {
				hitOne.freeze( skill, eRoleFreezeType.forceEx, true, skill );
				// A unit whose forced-freeze owner is not this skill gets no effect, buff or pull.
				if (hitOne.rForceAffector != skill)
					return;
				var hit	= _hitFx.Length <= 0 ? skill.getRepHitFx( ) : CommonCode.Ex.randGet(_hitFx, null)._val;
				Game_ExFunc.instFxHit(skill.getRepFx(hit), hitOne, role);

				// The target point is 3 units from the caster on the flat line toward the unit.
				// With the caster at the origin and the unit at (6, 0, 8), it is (1.8, 0, 2.4),
				// moved closer if the line is blocked.
				var dir		= hitOne.rTrans.position - role.rTrans.position; dir.y = 0f;
				var targetPos	= role.rTrans.position + dir.normalized * 3;
				targetPos	= Game_ExFunc.findLineBlockedPos(role.rTrans.position, targetPos, 1f);
				if (_buffPfb.loaded != null)
					hitOne.addBuff(_buffPfb.loaded, role, skill, 0, _moveTime);

				Glb.startCo(coGoToBoss(hitOne, skill, targetPos));
			}, true );
		}

		IEnumerator				coGoToBoss(Game_Role role, Game_RoleSkill skill, Vector3 targetPos) {
			var timeStamp		= _moveTime;
			var atkBeginGrid	= Game_TileMap.getStandGrid( role.rTrans.position );
			var atkEndGrid		= Game_TileMap.getStandGrid( targetPos );
			// Units with passObjBlock path around terrain blocks only; other units also avoid
			// occupied grids.
			var path			= Ex.getPropBool(role.getFData(false), eRolePropType.passObjBlock) ? Ai_Generic.findPath( atkBeginGrid, atkEndGrid, Game_TileMap_Grid.isBlocked )
				: Ai_Generic.findPath( atkBeginGrid, atkEndGrid, Game_TileMap_Grid.isBlocked_withObj );
			// With no path, a second search ignores occupied grids. If that also fails, the unit
			// plays its move animation in place for the full time and is then released.
			if(path == null || path.Count == 0)
			{
				path	= Ai_Generic.findPath( atkBeginGrid, atkEndGrid, Game_TileMap_Grid.isBlocked, 1024 );
				if(path == null || path.Count == 0)
				{
					role.changeAni( role.getBaseAni( eAniTypeBase.move ), true, true );
					while(timeStamp > 0f)
					{
						timeStamp	-= Glb.rGameDTime;
						yield return null;
					}
					if(role != null && role.rIsAlive)
					{
						role.freeze(skill, eRoleFreezeType.forceEx, false, skill);
						role.changeAni( "" );
					}
					yield break;
				}
			}
			role.changeAni( role.getBaseAni( eAniTypeBase.move ), true, true );
			Game_TileMap_Grid nextGrid	= path.First.Value as Game_TileMap_Grid;
			while( nextGrid != null && timeStamp > 0f && role != null && role.rIsAlive ) {
				// The last grid aims at the exact target point; earlier grids aim at their
				// centres.
				var disPos	= nextGrid == atkEndGrid ? targetPos - role.rTrans.position : nextGrid.rCenterPos - role.rTrans.position;
				disPos.y		= 0f;
				var dir		= disPos.normalized;
				role.rwDir	= dir;
				var moveDis	= role.getMoveSpd( false ) * Glb.rGameDTime;
				// Once a step would reach or pass the grid, that grid is popped and the loop
				// continues without using a frame or any time.
				if( disPos.sqrMagnitude > moveDis * moveDis ) {
					var movePos	= role.rTrans.position + dir * moveDis;
					var moveG	= Game_TileMap.getStandGrid( movePos );
					var moveRet	= moveG != null ? moveG.rwObj as Game_Role : null;
					// The walk stops early at an empty or temporary grid when it is the next grid
					// or the next grid is occupied. It also stops at a grid held by a role on
					// another layer, unless the unit has passObjBlock.
					if( moveG == null || moveG.rwObj == Const._objEmpty || moveG.rwObj == Const._objTemp ) {
						if( nextGrid == moveG || nextGrid.rwObj != null )
							break;
					} else if( !Ex.getPropBool(role.getFData(false), eRolePropType.passObjBlock) && moveRet != null && moveRet != role && moveRet.gameObject.layer != role.gameObject.layer ) {
						break;
					}
					movePos			= movePos.fitOnTerrain( );
					role.rTrans.position	= movePos;
				} else {
					path.RemoveFirst( );
					if(path.Count > 0)
						nextGrid	= path.First.Value as Game_TileMap_Grid;
					else
						nextGrid	= null;
					continue;
				}
				timeStamp	-= Glb.rGameDTime;
				yield return null;
			}
			// A unit that died during the walk is left frozen.
			if( role == null || !role.rIsAlive )
				yield break;
			// Any time the walk left over is waited out, so the freeze lasts _moveTime however
			// short the path.
			while(timeStamp > 0f)
			{
				timeStamp	-= Glb.rGameDTime;
				yield return null;
			}
			role.freeze(skill, eRoleFreezeType.forceEx, false, skill);
			role.changeAni( "" );
		}

	}
}
