/*
 * Polls on a timer instead of answering messages: isOk always returns false. Every _checkInv
 * seconds it scans for roles within _checkRange of its own role. If any of them has current HP
 * below the rate times its max HP, it uses the skill with the role as both caster and target.
 */
using CommonCode; using System.Collections; using System.Collections.Generic; using UnityEngine; using System;
namespace JalmeDex {
	/** 基于敌人低血量 - 在低血量内施放技能范围检测玩家 */
	public class Game_Condition_OnEnemyLowHp : IGame_Condition
	{
		[SerializeField] float _enemyHpLowRate = 0.5f; //敌人血量低的比率明确为0.5
		[SerializeField] float _checkRange = 10;
		[SerializeField] float _checkInv = 1; //每隔一定时间触发检测
		Game_Role _role;
		Game_RoleSkill _skill;
		float _lastHitTimeStamp;
		public override bool isRt() {return true;}
		public override void init(params object[] data) {
			_role = Ex.getVal<Game_Role>(data,0);
			_skill = this.GetComponent<Game_RoleSkill>();
			// The first check runs one interval after init, and later checks repeat at the same
			// interval.
			InvokeRepeating("checkAndUse",_checkInv,_checkInv);
		}
		public override bool isOk(params object[] data) {
			return false;
		}
		void checkAndUse() {
			bool bOk = false;
			_skill.checkArea(_role, _checkRange, _role.rTrans.position, null, (checkRole,checkList)=>{
				var enemyRtHP = Ex.getProp(checkRole.getFData(false), eRolePropType.rtHp, checkRole);
				var enemyHpMax = Ex.getProp(checkRole.getFData(false), eRolePropType.hp, checkRole);
				// For example, 40 current HP out of 100 gives 0.4, which is below 0.5 and sets the
				// flag. Every scanned role is still visited after a match.
				if(enemyRtHP/enemyHpMax< _enemyHpLowRate)
					bOk = true;
			},true);

			if(!bOk) return;

			_skill.use(true, new object[]{_role,_role,_skill});
		}
	}
}
