/*
 * Banks a share of incoming damage on each apply and releases it as one hit when the stack is
 * full. init and reInit both call calDamage. Below a full stack it banks exData[1] times
 * _saveRate. At a full stack with something banked, it deals that amount through the protection
 * and shield steps and then resets.
 */
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
	public class Game_RoleBuff_SpPhyPuncture : Game_RoleBuff_Sp
	{
		[SerializeField]
		float _saveRate = 0.1f;
		float _damage;
		public float rDamage => _damage;

		public override void init(Game_RoleBuff baseBuff, params object[] exData)
		{
			calDamage(baseBuff, exData);
		}

		public override void reInit(Game_RoleBuff baseBuff, params object[] exData)
		{
			calDamage(baseBuff, exData);
		}

		void calDamage(Game_RoleBuff baseBuff, params object[] exData)
		{
			int _ol = baseBuff.rCurOverlapMax;
            // The call that triggers the burst does not bank its own incoming value.
            if (baseBuff.rOverlapLv >= _ol && _damage > 0f)
			{
				Game_Role _role = baseBuff.rRole;
                // Example: 40 banked with _power_x 0.5 and rExPower 0 deals 60 before protection.
                float _d = _damage * (1 + baseBuff.rBuffMod._power_x + baseBuff.rExPower
					);
				// The popup shows the value before protection, and the format prints -60 for a hit
				// of 60.
				Game_ExFunc.popHitMsg((-_d).ToString("+#0;-#0"), _role.rHitPos
					, Vals.Inst._damageColor.getVal(0), -_role.rwDir, _role);

                //======魔法伤害======
                if (_d > 0f)
                {
                    _d = Game_Event.calManaProtect(_d, _role.getFData(), _role);
                }

                //======怨怒保护======
                if (_d > 0f)
                {
                    _d = Game_Event.calAngryProtect(_d, _role.getFData(), _role);
                }

                    //---
                    _d = Game_Event.calHpShieldAffect(_d, _role.getFData(), _role);

				if (_d > 0f)
				{
					_role.resetShieldRestoreLock();
				}

				if (_d > 0f)
				{
					_d = Game_Event.calShieldAffect(_d, _role.getFData(), _role);
				}

				//=生命=
				float _hp = Ex.getProp(_role.getFData(), eRolePropType.rtHp, _role);
				Ex.setProp(_role.getFData(), eRolePropType.rtHp, _hp - _d);


				//--
				Game_Event._onHitCallBack?.Invoke(baseBuff.rCaster, _role, _d);

				//---
				_damage = 0f;
				// Resetting the stack to 0 starts the next accumulation cycle.
				baseBuff.SetOverlapLv(0);
				
				//--
				if (!_role.rIsAlive)
				{
					Game_Event.processDead(baseBuff.rCaster, _role, baseBuff.rCastSkill, eDamageType.phy);
				}
			}
			else
			{
				// Example: a reported 200 with the default rate of 0.1 banks 20.
				_damage += exData.getVal(1, 0f) * _saveRate;
			}
		}

		public override void onAffect(Game_RoleBuff baseBuff, bool bActive)
		{
		}
	}
}
