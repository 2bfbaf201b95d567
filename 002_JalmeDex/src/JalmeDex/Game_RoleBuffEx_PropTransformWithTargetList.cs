/*
 * Turns property values of the roles in a target list into one property change on the caster. For
 * each configured change, enableAffect reads a source value from each non-null target and scales
 * it. Unless _keepFromVal is set, it modifies that target's own _from property by the scaled
 * amount. It also sums the amounts into one total, which is capped, multiplied by the buff's power
 * and applied to the caster's _to property. The total is stored per change so unableAffect can
 * later remove the same amount from the caster. onAffect picks between the two, and OnDestroy also
 * removes.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using CommonCode;
namespace JalmeDex
{
	public class Game_RoleBuffEx_PropTransformWithTargetList : Game_RoleBuff_Sp
	{
		/// <summary>
		/// Entries are read by index in both loops, so _changeValue must hold one slot per entry.
		/// </summary>
		[SerializeField]
		Game_RolePropChange[] _changes;

		Game_RoleBuff _baseBuff;
		Game_Role _role;
		Game_Role _caster;
		List<Game_Role> _targetList;
		/// <summary>
		/// Per change, the amount last applied to the caster after the power multiplier.
		/// unableAffect removes it and resets it to 0, so a second removal passes 0.
		/// </summary>
		float[] _changeValue;
		void OnDestroy()
		{
			// Removing here takes the caster's bonus off even when the buff is destroyed while
			// still active.
			unableAffect();
		}
		public override void onAffect(Game_RoleBuff baseBuff, bool bActive)
		{	
			if (bActive)
			{
				enableAffect();
			}
			else
			{
				unableAffect();
			}
		}

		void unableAffect()
		{
			for (int i = 0; i < _changes.Length; ++i)
			{
				// Without a caster the slot is still zeroed, so a later removal cannot apply a
				// stale amount.
				if(_caster != null)
				{
					Ex.mod(_caster.rRunData, _caster.rBaseData,
						_changes[i]._isMul ? eOp.mul : eOp.add,
						_changes[i]._to, _changeValue[i], false, _caster);
				}
				_changeValue[i] = 0;
			}
		}

		void enableAffect()
		{
			for (int i = 0; i < _changes.Length; ++i)
			{
				// dealValue sums across targets for this change only and restarts at 0 for the
				// next change.
				float dealValue = 0;
				for (int j = 0; j < _targetList.Count; ++j)
				{
					Game_Role fromRole = _targetList[j];
					Game_Role toRole = _caster;
					// A null target, or a null caster, skips that target, so it adds nothing to
					// dealValue.
					if (fromRole ==null || toRole == null)
					{
						continue;
					}
					Game_Role_Property[] fromData = fromRole.getFData();
					Game_Role_Property[] toRunData = toRole.rBaseData;
					Game_RolePropChange change = _changes[i];
					Game_Role_Property[] fromRunData = fromRole.getFData();
					Game_Role_Property[] fromBaseData = fromRole.rBaseData;
					Game_Role_Property[] toBaseData = toRole.getFData();
					float fromVal;
					// rateOfReduce multiplies the source value. It stays 1 for cur and changeVal;
					// the curRate and changeRate branches overwrite it, though the near-zero check
					// below can set it back to 1 for changeRate.
					float rateOfReduce = 1;
					switch (change._fromType)
					{
						// cur uses the target's current value as it is, e.g. 40 with _fromRate 0.5
						// gives 20.
						default /*eGame_RolePropChange_FromType.cur*/:
							fromVal = Ex.getProp(fromRunData, change._from, fromRole);
							break;
						case eGame_RolePropChange_FromType.curRate: // 如果是计算百分比 分子一律基于当前值。例：当前护盾值为最大生命值的警链，当前10点护盾锁值为,100点生命中的10%而不是锁最高的30点护盾的30%
							// Each branch divides the current value by a reference and also sets
							// rateOfReduce to the current value, so the product is
							// current²/reference. For example, rtHp 10 of hp 100 gives fromVal 0.1
							// and rateOfReduce 10, a product of 1 before _fromRate.
							switch (change._from)
							{
								// A property without its own case uses the same property from the
								// target's rBaseData as its reference, read with getPropNoZero.
								default:
									fromVal = Ex.getProp(fromRunData, change._from, fromRole) /
										Ex.getPropNoZero(fromBaseData, change._from);
									rateOfReduce = Ex.getProp(fromRunData, change._from, fromRole);
									break;
								case eRolePropType.rtHp:
									fromVal = Ex.getProp(fromRunData, eRolePropType.rtHp, fromRole) /
					            		Ex.getPropNoZero(fromRunData, eRolePropType.hp);
									rateOfReduce = Ex.getProp(fromRunData, eRolePropType.rtHp, fromRole);
									break;
								case eRolePropType.rtMana:
									fromVal = Ex.getProp(fromRunData, eRolePropType.rtMana, fromRole) /
										Ex.getPropNoZero(fromRunData, eRolePropType.mana);
									rateOfReduce = Ex.getProp(fromRunData, eRolePropType.rtMana, fromRole);
									break;
								case eRolePropType.rtShield:
									fromVal = Ex.getProp(fromRunData, eRolePropType.rtShield, fromRole) /
										Ex.getPropNoZero(fromRunData, eRolePropType.shield);
									rateOfReduce = Ex.getProp(fromRunData, eRolePropType.rtShield, fromRole);
									break;
								// rtAngry and rtManaShield read from fromData while the other
								// cases read fromRunData; both were filled by getFData().
								case eRolePropType.rtAngry:
									fromVal = Ex.getProp(fromData, eRolePropType.rtAngry, fromRole) /
										Ex.getPropNoZero(fromData, eRolePropType.angry);
									rateOfReduce = Ex.getProp(fromData, eRolePropType.rtAngry, fromRole);
									break;
								case eRolePropType.rtManaShield:
									fromVal = Ex.getProp(fromData, eRolePropType.rtManaShield, fromRole) /
										Ex.getPropNoZero(fromData, eRolePropType.manaShield);
									rateOfReduce = Ex.getProp(fromData, eRolePropType.rtManaShield, fromRole);
									break;
							}
							break;
						case eGame_RolePropChange_FromType.changeVal:
							// changeVal takes a plain difference and leaves rateOfReduce at 1. The
							// default case subtracts the base-data value from the current one and
							// logs both. The rt cases subtract the matching maximum, e.g. rtHp 30
							// with hp 100 gives -70.
							switch (change._from)
							{
								default:
									Debug.Log(Ex.getProp(fromRunData, change._from, fromRole) + "|" +
										Ex.getProp(fromBaseData, change._from, fromRole));
									fromVal = Ex.getProp(fromRunData, change._from, fromRole) -
										Ex.getProp(fromBaseData, change._from, fromRole);
									break;
								case eRolePropType.rtHp:
									fromVal = Ex.getProp(fromRunData, eRolePropType.rtHp, fromRole) -
										Ex.getProp(fromRunData, eRolePropType.hp, fromRole);
									break;
								case eRolePropType.rtMana:
									fromVal = Ex.getProp(fromRunData, eRolePropType.rtMana, fromRole) -
										Ex.getProp(fromRunData, eRolePropType.mana, fromRole);
									break;
								case eRolePropType.rtShield:
									fromVal = Ex.getProp(fromRunData, eRolePropType.rtShield, fromRole) -
										Ex.getProp(fromRunData, eRolePropType.shield, fromRole);
									break;
								case eRolePropType.rtAngry:
									fromVal = Ex.getProp(fromData, eRolePropType.rtAngry, fromRole) -
										Ex.getProp(fromData, eRolePropType.angry, fromRole);
									break;
								case eRolePropType.rtManaShield:
									fromVal = Ex.getProp(fromData, eRolePropType.rtManaShield, fromRole) -
										Ex.getProp(fromData, eRolePropType.manaShield, fromRole);
									break;
							}
							break;
						case eGame_RolePropChange_FromType.changeRate:
							// changeRate divides the difference by the reference and sets
							// rateOfReduce to the difference, so the product is
							// difference²/reference. For example, rtHp 30 of hp 100 gives fromVal
							// -0.7 and rateOfReduce -70, a product of 49.
							switch (change._from)
							{
								default:
									fromVal = (Ex.getProp(fromRunData, change._from, fromRole) -
										Ex.getProp(fromBaseData, change._from, fromRole)) /
										Ex.getPropNoZero(fromBaseData, change._from);
									rateOfReduce = Ex.getProp(fromRunData, change._from, fromRole) - Ex.getProp(fromBaseData, change._from, fromRole);
									break;
								case eRolePropType.rtHp:
									fromVal = (Ex.getProp(fromRunData, eRolePropType.rtHp, fromRole) -
										Ex.getProp(fromRunData, eRolePropType.hp, fromRole)) /
										Ex.getPropNoZero(fromRunData, eRolePropType.hp);
									rateOfReduce = Ex.getProp(fromRunData, eRolePropType.rtHp, fromRole) - Ex.getProp(fromRunData, eRolePropType.hp, fromRole);
									break;
								case eRolePropType.rtMana:
									fromVal = (Ex.getProp(fromRunData, eRolePropType.rtMana, fromRole) -
										Ex.getProp(fromRunData, eRolePropType.mana, fromRole)) /
										Ex.getPropNoZero(fromRunData, eRolePropType.mana);
									rateOfReduce = Ex.getProp(fromRunData, eRolePropType.rtMana, fromRole) - Ex.getProp(fromRunData, eRolePropType.mana, fromRole);
									break;
								case eRolePropType.rtShield:
									fromVal = (Ex.getProp(fromRunData, eRolePropType.rtShield, fromRole) -
										Ex.getProp(fromRunData, eRolePropType.shield, fromRole)) /
										Ex.getPropNoZero(fromRunData, eRolePropType.shield);
									rateOfReduce = Ex.getProp(fromRunData, eRolePropType.rtShield, fromRole) - Ex.getProp(fromRunData, eRolePropType.shield, fromRole);
									break;
								case eRolePropType.rtAngry:
									fromVal = (Ex.getProp(fromData, eRolePropType.rtAngry, fromRole) -
										Ex.getProp(fromData, eRolePropType.angry, fromRole)) /
										Ex.getPropNoZero(fromData, eRolePropType.angry);
									rateOfReduce = Ex.getProp(fromData, eRolePropType.rtAngry, fromRole) - Ex.getProp(fromData, eRolePropType.angry, fromRole);
									break;
								case eRolePropType.rtManaShield:
									fromVal = (Ex.getProp(fromData, eRolePropType.rtManaShield, fromRole) -
										Ex.getProp(fromData, eRolePropType.manaShield, fromRole)) /
										Ex.getPropNoZero(fromData, eRolePropType.manaShield);
									rateOfReduce = Ex.getProp(fromData, eRolePropType.rtManaShield, fromRole) - Ex.getProp(fromData, eRolePropType.manaShield, fromRole);
									break;
							}
							break;
					}
					// When the _from value in the base data is below 0.0001, rateOfReduce returns
					// to 1 and fromVal is clamped to [-1, 1]. This test reads _from itself from
					// fromBaseData, even in the rt cases.
					if (change._fromType == eGame_RolePropChange_FromType.changeRate && Ex.getProp(fromBaseData, change._from, fromRole) < 0.0001f)
					{
						rateOfReduce = 1;
						if (fromVal > 1)
						{
							fromVal = 1;
						}
						else if (fromVal < -1)
						{
							fromVal = -1;
						}
					}
					// currentValue is the amount taken from this target, and dealValue grows by it
					// times _toRate.
					float currentValue = rateOfReduce * fromVal * change._fromRate;
					float prevDealValue = dealValue;
					dealValue += currentValue * change._toRate;
					// Once the sum passes _maxRate, currentValue is scaled to the share that still
					// fits. For example, prev 0.3, new sum 0.7 and cap 0.5 scale it by 0.2/0.4 =
					// 0.5 and set dealValue to 0.5. A later target that would raise the sum
					// further then gets a factor of 0.
					if (change._maxRate > 0 &&  dealValue > change._maxRate)
					{
						currentValue *= (change._maxRate - prevDealValue) / (dealValue - prevDealValue);
						dealValue = change._maxRate;
					}
					// The target's own _from property changes by currentValue, without the power
					// multiplier; _keepFromVal leaves the target untouched.
					if (!change._keepFromVal)
					{
						Ex.mod(fromRole.rRunData, fromRole.rBaseData,
							change._isMul ? eOp.mul : eOp.add, change._from, currentValue, false, fromRole);
					}
				}
				// The power factor 1 + rExPower + _power_x scales only the caster side. For
				// example, 0.5 with 0.2 and 0.1 gives 0.65, which is what unableAffect later
				// removes.
				_changeValue[i] = dealValue;
				_changeValue[i] *= 1 + _baseBuff.rExPower + _baseBuff.rBuffMod._power_x;
				// The true flag here pairs with the false flag that unableAffect passes for the
				// same property and stored value.
				Ex.mod(_caster.rRunData, _caster.rBaseData,
					_changes[i]._isMul ? eOp.mul : eOp.add,
					_changes[i]._to, _changeValue[i], true, _caster);
			}
		}
	}
}
