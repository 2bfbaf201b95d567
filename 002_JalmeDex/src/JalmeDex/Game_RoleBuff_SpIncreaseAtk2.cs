/*
 * init binds the owning buff and role, registers this component with addCell, sizes the per-change
 * arrays and creates an empty targetList. It must run before onAffect or OnDestroy. onAffect then
 * alternates between two steps. enableAffect recomputes every bonus from zero over targetList.
 * unableAffect takes the holder's bonus off and replays _fromTaken onto the targets. Both read
 * _changes by the same index as the arrays sized in init, so _changes must keep its length after
 * init.
 */
using System.Collections.Generic;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
	/// <summary>
	/// Variant that only draws from live targets still carrying the buff named _buffName, and also
	/// records what it takes from each target's source prop so it can give it back.
	/// </summary>
	public class Game_RoleBuff_SpIncreaseAtk2 : Game_RoleBuff_Sp
	{
		//==
		[SerializeField]
		Game_RolePropChange[] _changes = default;
		[SerializeField]
		string _buffName = default;
		//--
		Game_RoleBuff _baseBuff;
		Game_Role _role;
		/// <summary>
		/// Indexed like _changes; unableAffect reverses _changeValueOnTo on _to.
		/// </summary>
		float[] _changeValueOnTo;
		float[] _changeValueOnFrom;
		/// <summary>
		/// Each source cut made by enableAffect: the target, its _from prop and the amount taken;
		/// unableAffect gives each back to its target.
		/// </summary>
		List<(Game_Role target, eRolePropType from, float val)> _fromTaken = new List<(Game_Role, eRolePropType, float)>();
		bool _getMsg;
		List<Game_Role> targetList;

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

			_changeValueOnTo = new float[_changes.Length];
			_changeValueOnFrom = new float[_changes.Length];
			for (int i = 0; i < _changes.Length; i++)
			{
				_changeValueOnTo[i] = 0;
				_changeValueOnFrom[i] = 0;
			}

			targetList = new List<Game_Role>();
		}

		void OnDestroy()
		{
			_role.removeCell(this);
		}

		void unableAffect()
		{
			for (int i = 0; i < _changes.Length; i++)
			{
				Game_RolePropChange _c = _changes[i];
				if (_role != null)
				{
					Ex.mod(_role.rRunData, _role.rBaseData, _c._isMul ? eOp.mul : eOp.add, _c._to, _changeValueOnTo[i], false, _role);
				}
			}
			// The source props were cut on the targets, so each cut goes back to its target.
			foreach (var taken in _fromTaken)
			{
				// Null targets are skipped, and their share is not given back.
				if (taken.target != null)
				{
					var _f = taken.target.getFData();
					// Adds the recorded amount to the current value instead of restoring a saved
					// one, so later changes to the prop are kept. Example: 20 is cut from 100, the
					// target then drops to 50, and it comes back to 70.
					Ex.setProp(_f, taken.from, Ex.getProp(_f, taken.from, taken.target) + taken.val);
				}
			}
			// Cleared so that a later deactivation cannot return the same cuts twice.
			_fromTaken.Clear();
		}

		void enableAffect()
		{
			for (int i = 0; i < _changes.Length; i++)
			{
				_changeValueOnTo[i] = 0;
				_changeValueOnFrom[i] = 0;
			}
			// With no targets the totals stay at zero, and nothing is cut or added.
			if (targetList.Count < 1)
			{
				return;
			}

			for (int i = 0; i < targetList.Count; i++)
			{
				Game_Role _target = targetList[i];

				if (_target == null)
				{
					continue;
				}
				if (!_target.rIsAlive)
				{
					continue;
				}
				// A null result from hasBuff counts as the target no longer carrying the buff, so
				// that target contributes nothing.
				if (_target.hasBuff(_buffName) == null)
				{
					continue;
				}

				var _f = _target.getFData();
				var _b = _target.rBaseData;

				for (int j = 0; j < _changes.Length; j++)
				{
					Game_RolePropChange _c = _changes[j];

					float _v1;
					// default takes the raw final value. curRate divides it by the base value, and
					// for rtHp, rtMana and rtShield by hp, mana or shield from the final data.
					// changeVal subtracts that reference, and changeRate divides that difference
					// by it.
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

					// Example: a raw read of 100 with _fromRate 0.2 and _toRate 1 gives 20, and at
					// buff level 1 the next step doubles it to 40.
					float _v2 = _v1 * _c._fromRate * _c._toRate;

					//---
					if (_baseBuff.rBuffLv > 0)
					{
						_v2 += _v2 * _baseBuff.rBuffLv;//如int，此不修正。如>0，有加成
					}

					//-----
					if (_c._maxRate > 0f)
					{//额外效果最大值//maxRate from ex
						// A positive _maxRate caps the bonus through min, while zero or below
						// leaves it uncapped.
						_v2 = _v2.min(_c._maxRate);
					}

					//--
					if (!_c._keepFromVal)
					{
						// Records the current value minus the value about to be written. With 100
						// on the target and 80 written, 20 is logged, and unableAffect adds that
						// 20 back.
						_fromTaken.Add((_target, _c._from, Ex.getProp(_f, _c._from, _target) - (_v1 - _v2)));
						Ex.setProp(_f, _c._from, _v1 - _v2);
					}

					if (_role != null)
					{
						Ex.mod(_role.rRunData, _role.rBaseData, _c._isMul ? eOp.mul : eOp.add, _c._to, _v2, true, _role);
					}

					// Accumulated across targets so that unableAffect can reverse it in a single
					// call per entry.
					_changeValueOnTo[j] = _changeValueOnTo[j] + _v2;
				}
			}
		}
	}
}
