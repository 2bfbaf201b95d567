/*
 * Buff component that reads a source prop from each role in _targetList, scales it into a bonus
 * and adds that bonus to the buff holder's own prop. Unless an entry keeps its source value, it
 * also writes a reduced value back into the target's prop. init must run first: it binds the
 * owning buff and role, registers the component with addCell, and sizes _changeValue to match
 * _changes. onAffect then switches between enableAffect and unableAffect, and the per-entry totals
 * kept in _changeValue are what unableAffect later takes back off the holder.
 */
using System.Collections.Generic;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
	public class Game_RoleBuff_SpIncreaseAtk : Game_RoleBuff_Sp
	{
		//==
		[SerializeField]
		Game_RolePropChange[] _changes = default;

		//==
		Game_RoleBuff _baseBuff;
		Game_Role _role;
		/// <summary>
		/// Running total of the bonus applied for each entry of _changes, using the same indices.
		/// </summary>
		float[] _changeValue;
		List<Game_Role> _targetList = new List<Game_Role>(5);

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

		public override void init(Game_RoleBuff baseBuff, params object[] exData)
		{
			_baseBuff = baseBuff;
			_role = _baseBuff.rRole;
			_baseBuff.rRole.addCell(this);

			_changeValue = new float[_changes.Length];
			for(int i = 0; i < _changeValue.Length; i++)
			{
				_changeValue[i] = 0;
			}
		}

		void OnDestroy()
		{
			// Undoes the addCell from init, so it relies on init having set _role.
			_role.removeCell(this);
		}

		void unableAffect()
		{
			for (int i = 0; i < _changes.Length; i++)
			{
				Game_RolePropChange _c = _changes[i];
				if (_role != null)
				{
					// Passes the total stored for this entry with the flag false, the counterpart
					// of the true call made per target in enableAffect.
					Ex.mod(_role.rRunData, _role.rBaseData, _c._isMul ? eOp.mul : eOp.add, _c._to, _changeValue[i], false, _role);
				}
			}
		}

		void enableAffect()
		{
			// Totals restart from zero on each activation, so an activation holds only what this
			// pass computes.
			for (int i = 0; i < _changeValue.Length; i++)
			{
				_changeValue[i] = 0;
			}

			for (int i = 0; i < _targetList.Count; i++)
			{
				Game_Role _target = _targetList[i];

				var _f = _target.getFData();
				var _b = _target.rBaseData;

				for (int j = 0; j < _changes.Length; j++)
				{
					Game_RolePropChange _c = _changes[j];

					float _v1;
					// default takes the raw final value. curRate divides it by the base value, and
					// for rtHp, rtMana and rtShield by hp, mana or shield from the final data.
					// changeVal subtracts that same reference, and changeRate divides that
					// difference by it.
					switch (_c._fromType)
					{
						default:
							_v1 = Ex.getProp(_f, _c._from, _target);
							break;
						case eGame_RolePropChange_FromType.curRate:
							switch (_c._from)
							{
								default:
									_v1 = Ex.getProp(_f, _c._from, _target) / Ex.getPropNoZero(_b, _c._from);
									break;
								case eRolePropType.rtHp:
									_v1 = Ex.getProp(_f, eRolePropType.rtHp, _target) / Ex.getPropNoZero(_f, eRolePropType.hp);
									break;
								case eRolePropType.rtMana:
									_v1 = Ex.getProp(_f, eRolePropType.rtMana, _target) / Ex.getPropNoZero(_f, eRolePropType.mana);
									break;
								case eRolePropType.rtShield:
									_v1 = Ex.getProp(_f, eRolePropType.rtShield, _target) / Ex.getPropNoZero(_f, eRolePropType.shield);
									break;
							}
							break;
						case eGame_RolePropChange_FromType.changeVal:
							switch (_c._from)
							{
								default:
									_v1 = Ex.getProp(_f, _c._from, _target) - Ex.getProp(_b, _c._from, _target);
									break;
								case eRolePropType.rtHp:
									_v1 = Ex.getProp(_f, eRolePropType.rtHp, _target) - Ex.getProp(_f, eRolePropType.hp, _target);
									break;
								case eRolePropType.rtMana:
									_v1 = Ex.getProp(_f, eRolePropType.rtMana, _target) - Ex.getProp(_f, eRolePropType.mana, _target);
									break;
								case eRolePropType.rtShield:
									_v1 = Ex.getProp(_f, eRolePropType.rtShield, _target) - Ex.getProp(_f, eRolePropType.shield, _target);
									break;
							}
							break;
						case eGame_RolePropChange_FromType.changeRate://(reality-base)/base
							switch (_c._from)
							{
								default:
									_v1 = (Ex.getProp(_f, _c._from, _target) - Ex.getProp(_b, _c._from, _target)) / Ex.getPropNoZero(_b, _c._from);
									break;
								case eRolePropType.rtHp:
									_v1 = (Ex.getProp(_f, eRolePropType.rtHp, _target) - Ex.getProp(_f, eRolePropType.hp, _target)) / Ex.getPropNoZero(_f, eRolePropType.hp);
									break;
								case eRolePropType.rtMana:
									_v1 = (Ex.getProp(_f, eRolePropType.rtMana, _target) - Ex.getProp(_f, eRolePropType.mana, _target)) / Ex.getPropNoZero(_f, eRolePropType.mana);
									break;
								case eRolePropType.rtShield:
									_v1 = (Ex.getProp(_f, eRolePropType.rtShield, _target) - Ex.getProp(_f, eRolePropType.shield, _target)) / Ex.getPropNoZero(_f, eRolePropType.shield);
									break;
							}
							break;
					}

					// Example: a default read of 100 with _fromRate 0.2 and _toRate 1 gives _v2 =
					// 20.
					float _v2 = _v1 * _c._fromRate * _c._toRate;

					//---
					if (_baseBuff.rBuffLv > 0)
					{
						// Multiplies the bonus by (1 + level): at level 2 the 20 becomes 60.
						_v2 += _v2 * _baseBuff.rBuffLv;//如int，此不修正。如>0，有加成
					}

					//-----
					if (_c._maxRate > 0f)
					{//额外效果最大值//maxRate from ex
						_v2 = _v2.min(_c._maxRate);
					}

					//--
					if (!_c._keepFromVal)
					{
						// The source prop is overwritten with _v1 - _v2, so a read of 100 with a
						// bonus of 20 leaves the target at 80.
						Ex.setProp(_f, _c._from, _v1 - _v2);
					}

					if (_role != null)
					{
						Ex.mod(_role.rRunData, _role.rBaseData, _c._isMul ? eOp.mul : eOp.add, _c._to, _v2, true, _role);
					}

					// Summed across all targets so unableAffect can remove the combined bonus with
					// one call per entry.
					_changeValue[j] = _changeValue[j] + _v2;

				}
			}
		}
	}
}
