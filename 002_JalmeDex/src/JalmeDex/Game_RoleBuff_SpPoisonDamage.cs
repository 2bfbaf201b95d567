/*
 * Poison stacks are kept as a list of per-stack amounts, exposed through rDamageList, and their
 * sum is what each tick deals. onRtMod subtracts that sum, scaled by buff power, from rtHp, shows
 * a popup and runs death handling. finalDot does the same with an extra rate and count multiplier.
 */
using UnityEngine;
using CommonCode;
using System.Collections.Generic;

namespace JalmeDex
{
	public class Game_RoleBuff_SpPoisonDamage : Game_RoleBuff_Sp
	{
		//== prefab
		[SerializeField]
		CommonCode.RefGameObject _quickBuffPfb = default;

		//--
		float _totalDamage;

		//== buff info
		private LinkedList<float> _damageList = new LinkedList<float>();
		public LinkedList<float> rDamageList => _damageList;
		

		public override void onAffect(Game_RoleBuff baseBuff, bool bActive)
		{
			
		}

		//堆叠获取
		//=
		public float getDamage()
		{
			// _totalDamage is rebuilt from zero on each call, and an empty list yields 0.
			_totalDamage = 0f;
			foreach(float _value in _damageList)
			{
				_totalDamage += _value;
			}

			return _totalDamage;
		}

		public override void onRtMod(Game_RoleBuff baseBuff)
		{
			Game_Role _role = baseBuff.rRole;

			// Example: stacks of 10 and 15 with _power_x 0.2 take 30 from rtHp per tick.
			float _d = getDamage() * (1 + baseBuff.rBuffMod._power_x + baseBuff.rExPower
			                                       );
			float _hp = Ex.getProp(_role.getFData(), eRolePropType.rtHp, _role);
			Ex.setProp(_role.getFData(), eRolePropType.rtHp, _hp - _d);

			//====
			Game_ExFunc.popHitMsg((-_d).ToString("+#0;-#0"), _role.rHitPos
				, Vals.Inst._damageColor.getVal(5), -_role.rwDir, _role);

			
			//----
			if (!_role.rIsAlive)
			{
				Game_Event.processDead(baseBuff.rCaster, _role, baseBuff.rCastSkill, eDamageType.poison);
			}
		}

		public void finalDot(Game_RoleBuff baseBuff, int num, float rate)
		{
			Game_Role _role = baseBuff.rRole;
			// With the same stacks, num 3 and rate 0.5 give 0.5 × 3 × 25 × 1.2 = 45.
			float _d = rate * num * getDamage() * (1 + baseBuff.rBuffMod._power_x + baseBuff.rExPower);
			float _hp = Ex.getProp(_role.getFData(), eRolePropType.rtHp, _role);
			Ex.setProp(_role.getFData(), eRolePropType.rtHp, _hp - _d);

			//====
			Game_ExFunc.popHitMsg((-_d).ToString("+#0;-#0"), _role.rHitPos
				, Vals.Inst._damageColor.getVal(5), -_role.rwDir, _role);

			//----
			if (!_role.rIsAlive)
			{
				Game_Event.processDead(baseBuff.rCaster, _role, baseBuff.rCastSkill, eDamageType.poison);
			}
		}
	}
}
