/*
 * Compares the squared distance between two roles, chosen by _eType, against a squared radius
 * using _checkOp. The radius is either a custom value or a skill property, optionally widened by
 * both collision sizes.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex {
	/**
	* @brief 击中距离条件
	*/
	public class ReciveMsgCondition_HitDistance : ReciveMsgCondition {

		public enum eDistanceType {
			casterAndTarget,				// 技能释放者和目标
			casterAndSelf,					// 技能释放者和自身
			targetAndSelf,					// 目标和自身
		}

		[SerializeField]
		bool _isUseRadius;					// 使用技能范围
		[SerializeField]
		bool _isUseAtkDis;					// 使用技能攻击距离
		[SerializeField]
		float _radius;						// 自定义的大小
		[SerializeField]
		bool _isAddColSize;
		[SerializeField]
		eDistanceType _eType;               // 判断类型
		[SerializeField]
		eCheckOp _checkOp;

		protected override bool OnCheck(Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData) {
			// Here skill radius takes priority over attack distance. The radius is always applied,
			// so the default _radius of 0 compares against zero.
			var vRadius = _radius;
			if (_isUseRadius)
				vRadius = Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius);
			else if (_isUseAtkDis)
				vRadius = Ex.getProp(_skill.rRunData, eRoleSkillPropType.atkDis);

			Game_Role vRoleA = null;
			Game_Role vRoleB = null;

			switch (_eType) {
				case eDistanceType.casterAndTarget:
					vRoleA = caster;
					vRoleB = target;
					break;
				case eDistanceType.casterAndSelf:
					vRoleA = caster;
					vRoleB = _role;
					break;
				case eDistanceType.targetAndSelf:
					vRoleA = target;
					vRoleB = _role;
					break;
			}

			if (vRoleA != null && vRoleB != null) {
				var vPos = vRoleB.transform.position - vRoleA.transform.position;
				var vDis = vPos.sqrMagnitude;
                var vDisCfg = vRadius;
                // Adds both roles' collision sizes before squaring. For example, 2 + 0.5 + 0.5
                // gives 3, which is compared against 9.
                if (_isAddColSize)
                    vDisCfg += vRoleA.rMisc._colSize + vRoleB.rMisc._colSize;

                return CheckCondition(_checkOp, vDis, vDisCfg * vDisCfg);
			}
			// Fails when either selected role is missing.
			return false;
		}
	}
}
