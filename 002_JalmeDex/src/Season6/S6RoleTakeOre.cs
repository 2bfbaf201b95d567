/*
 * Holds a monster's ore stock; init fills the current count to maximum.
 */
using UnityEngine;

namespace Season6 {
	public class S6RoleTakeOre : MonoBehaviour {
		public int _maxTakeCount = 0;
		public int _curTakeCount = 0;
		
		public void init(int maxTakeCount) {
			_maxTakeCount = maxTakeCount;
			_curTakeCount = _maxTakeCount;
		}
	}
}
