/*
 * Raises blocks in a grid pattern near the caster or the target and knocks back roles near each
 * block when it lands. Each _risePosList entry is placed relative to the facing from caster to
 * target. After a random delay a block rises from the _blockFrom offset, and its grid cell stays
 * taken until the block object is gone.
 */
using System;
using CommonCode;
using DG.Tweening;
using JalmeDex;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace JalmeDex
{
	/// <summary>
/// 升起不规范形状.
/// </summary>
	public class Game_RoleSkillEvt_RiseBlock : Game_RoleSkillEvt {
		[SerializeField] RefGameObject[] _blockPfb;
		[SerializeField] float 		_blockRiseTime = 0.1f;
		[SerializeField] eChooseTarget	_posBase = eChooseTarget.pick_target;
		[SerializeField] Vector2[]		_risePosList;
		[SerializeField] RefGameObject 	_fxPfb;
		[SerializeField] Vector3		_blockFrom;
		[SerializeField] Vector4		_hitPower;
		
		
		public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData) {
			// safe check.
			if(role == null || target == null) 
				return;
			
			var dir 	= (target != null) ? (target.rTrans.position - role.rTrans.position) : role.rwDir;
			dir.y		= 0;
			dir.Normalize();
			
			var others  	= Game_ExFunc.getOppositeLayer(role);
			var dirR		= CommonCode.Ex.toDir4(dir);
			var dirRCross	= Vector3.Cross(Vector3.up, dirR);
			var posBase		= (_posBase == eChooseTarget.pick_caster) ? role.rTrans.position : target.rTrans.position;
			
			for (int i = 0; i < _risePosList.Length; i++) {
				var pos 		= _risePosList[i];
				var blockPos	= posBase;
				// pos.y moves along dirR and pos.x along up × dirR; for dirR along +z that is +x,
				// so (1, 2) lies 2 ahead and 1 to the right.
				blockPos 		+= dirR * pos.y;
				blockPos 		+= dirRCross * pos.x;
				
				var grid = Game_TileMap.getStandGrid(blockPos);
				// 地图不合法.
				if(grid == null || grid.rwTile == null) {
					continue;
				}
			
				// 可以放.
				if(grid.rwObj == null || grid.rwObj is Game_Role) {
					// A cell that is empty or holds a role can take a block, placed at the cell
					// centre on the terrain.
					blockPos = Game_ExFunc.fitOnTerrain(grid.rCenterPos);
				
					CommonCode.Ex.delayCallLite(Random.Range(0.01f, 0.2f), () => {
						GameObject.Instantiate(_fxPfb.loaded, blockPos, Quaternion.identity);
						var beginPos 	= blockPos + _blockFrom;
						var blockTrans 	= GameObject.Instantiate(CommonCode.Ex.randGet(_blockPfb, null).loaded, beginPos, Quaternion.identity).transform;
						blockTrans.DOMove(blockPos, _blockRiseTime).SetEase(Ease.Linear)
							.OnComplete(() => {
								skill.checkArea(role, 2f, blockPos, null, (hitOne, hitList) => {
									var pushDir		= hitOne.rTrans.position - blockPos;
									pushDir.y		= 0f;
									pushDir.Normalize();
									// _hitPower packs the knockback: z is the horizontal push, y
									// the vertical part, and x and w go to freeze.
									pushDir			*= _hitPower.z;
									pushDir.y		= _hitPower.y;
									
									hitOne.freeze(skill, eRoleFreezeType.fly, true, pushDir, _hitPower.x, _hitPower.w);
								});
							});
						
						// 方块存在期间占住格子，方块销毁后释放.
						grid.rwObj = Const._objTemp;
						// Polled under a key built from the cell's global position; it returns
						// false while the block exists and frees the cell once the block is
						// destroyed.
						CommonCode.Ex.coFunc(grid.getGlbPos().ToString(), () => {
							if(blockTrans != null) {
								return false;
							}
							grid.rwObj = null;
							return true;
						});
					});
				}
			
			}
		}	// public override void fire(string key, Game_Role targeter, Game_Role target)
		
	}	// public class Game_RoleSkillEvt_RiseBlock : Game_RoleSkillEvt
}	// namespace JalmeDex
