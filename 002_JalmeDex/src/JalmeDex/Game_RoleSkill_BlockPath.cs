/*
 * Passive skill that starts when it receives "msg_on_bossEnter". It then follows the role and
 * places a rising block on the tile grid each time the role has moved _blockInv horizontally. Each
 * grid used is marked occupied through rwObj. OnDestroy stops the trail, destroys the blocks and
 * clears those grid marks. canUse returns false, so the skill never goes through normal casting.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex {
	public class Game_RoleSkill_BlockPath : Game_RoleSkill {
		[Header("------")]
		[SerializeField]
		private float _blockInv;
		[SerializeField]
		private RefGameObject[] _blockFxPfbList;

		private IEnumerator _coBlockPath;
		private List<GameObject> _blockList = new List<GameObject>(10);
		private List<Game_TileMap_Grid> _gridList = new List<Game_TileMap_Grid>(10);

		public override bool canUse() => false;
		public override bool isActionSkill() => false;
		public override bool use(bool isKeyDown = true, params object[] msgData) {
			// _coBlockPath is never reset, so the trail can start only once per component.
			if (_coBlockPath == null) {
				StartCoroutine(_coBlockPath = BlockPath());
				return true;
			}
			return false;
		}

		private IEnumerator BlockPath() {
			var toPos = _role.transform.position;
			var lastPos = _role.transform.position;
			while (true) {
				toPos = _role.transform.position;
				toPos.y = 0;
				lastPos.y = 0;
				// Distance is measured in the horizontal plane, with both heights zeroed.
				if ((toPos - lastPos).magnitude >= _blockInv) {
					// lastPos is updated before the grid checks, so a rejected grid just waits for
					// the next _blockInv of travel.
					lastPos = _role.transform.position;
					var standGrid = Game_TileMap.getStandGrid(lastPos.fitOnTerrain());
					if (standGrid == null) continue;
					if (standGrid.rwTile == null) continue;
					// Grids holding anything other than a role are skipped. A grid holding a role
					// is overwritten with the occupied marker.
					if (standGrid.rwObj != null && !(standGrid.rwObj is Game_Role)) continue;
					standGrid.rwObj = Const._objTemp;
					_gridList.Add(standGrid);

					var pfbInfo = getRepFx(_blockFxPfbList.randGet());
					if (pfbInfo.loaded != null) {
						var pos = standGrid.rCenterPos.fitOnTerrain();
						createBlock(pos, pfbInfo.loaded);
					}
				}
				yield return null;
			}
		}

		private void OnDestroy() {
			if (_coBlockPath != null) StopCoroutine(_coBlockPath);
			if (_blockList != null && _blockList.Count > 0) {
				foreach (var blockInst in _blockList) {
					blockInst.safeDestory();
				}
				_blockList.Clear();
			}
			if (_gridList != null && _gridList.Count > 0) {
				foreach (var grid in _gridList) {
					grid.rwObj = null;
				}
				_gridList.Clear();
			}
		}

		public override object onMsg(params object[] rawData) {
			if (!rawData.getVal(0, "").Equals("msg_on_bossEnter")) return null;
			use();
			return null;
		}

		/// <summary>
		/// Each block is spawned 3 units below its spot and tweened up into place over 0.3 s.
		/// </summary>
		private void createBlock(Vector3 pos, GameObject pfb) {
			var posOrig = pos;
			posOrig.y -= 3;
			var blockInst = GameObject.Instantiate(pfb, posOrig, Quaternion.identity);
			_blockList.Add(blockInst);
			blockInst.transform.DOMoveY(pos.y, 0.3f);
		}
	}
}
