/*
 * Visual for the blade aura. It holds a fixed set of blade transforms and gives each a random
 * local position and rotation jitter once in Awake. setBladeNum hides all blades, then shows a
 * random subset of the requested size and sets each shown blade's spin speed.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex {
	public class Game_RoleSkill_BladeAreaFx : MonoBehaviour {
		[SerializeField]
		private UnityEngine.Transform[] _bladeTransList;
		[SerializeField]
		private float _spdScale = 1;
		[SerializeField]
		private float _origAngleSpd = 360;
		[SerializeField]
		private Vector3 _randOffset;
		[SerializeField]
		private Vector3 _randAngles;

		private Transform _trans;

		private void Awake() {
			_trans = transform;
			//---
			foreach (var fxTrans in _bladeTransList) {
				var pos = fxTrans.localPosition;
				pos.x += Random.Range(-_randOffset.x, _randOffset.x);
				pos.y += Random.Range(-_randOffset.y, _randOffset.y);
				pos.z += Random.Range(-_randOffset.z, _randOffset.z);
				fxTrans.localPosition = pos;

				var angles = fxTrans.localEulerAngles;
				angles.x += Random.Range(-_randAngles.x, _randAngles.x);
				angles.y += Random.Range(-_randAngles.y, _randAngles.y);
				angles.z += Random.Range(-_randAngles.z, _randAngles.z);
				fxTrans.localEulerAngles = angles;
			}
		}

		public Transform rTrans => _trans;
		public void setBladeNum(int val, float spdScale = 1) {
			_spdScale = spdScale;
			// A val of zero or less leaves the list null, so all blades end up hidden.
			List<int> idxList = val > 0 ? new List<int>(val) : null;
			for (int ii = 0; ii < _bladeTransList.Length; ii++) {
				_bladeTransList[ii].gameObject.to(false);
				idxList?.Add(ii);
			}
			//---
			if (idxList != null) {
				// Picks blades at random without repeats. If val exceeds the number of blades, the
				// loop stops when the list empties: val 5 with 3 blades shows all 3.
				for (; idxList.Count > 0 && val > 0; val--) {
					var index = Random.Range(0, idxList.Count);
					var bladeIdx = idxList[index];
					idxList.RemoveAt(index);
					_bladeTransList[bladeIdx].gameObject.to(true);
					// Spin speed is _origAngleSpd times the scale, for example 360 × 1.5 = 540.
					_bladeTransList[bladeIdx].GetComponentInChildren<Ex_RotAroundLocal>().setSpd(_origAngleSpd * _spdScale);
				}
			}
		}
	}
}
