/*
 * Compares the horizontal distance between caster and target against _length widened by both
 * collision sizes. For example, length 2 with sizes 0.5 each gives 3, so squared distance is
 * compared against 9.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex {
	/**
	* @brief 击飞距离条件 是否满足配置的击飞距离
	*/
	public class ReciveMsgCondition_FlightDistance : ReciveMsgCondition {
		[SerializeField]
		eCheckOp _checkOp;
		[SerializeField]
		float _length;

		protected override bool OnCheck(Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData) {
			if (target == null || caster == null)
				return false;

			var vDirRay = target.rTrans.position - caster.rTrans.position;
			// Height is dropped so only ground-plane distance counts.
			vDirRay.y = 0f;
			var vDis = vDirRay.sqrMagnitude;
            var vDisCfg = _length + target.rMisc._colSize + caster.rMisc._colSize;

            return CheckCondition(_checkOp, vDis, vDisCfg * vDisCfg);
		}
	}
}
