using UnityEngine;
using CommonCode;
namespace JalmeDex
{
	public class Game_RoleBuffEx_PropTransformWithVal : Game_RoleBuff_Sp
	{
		[SerializeField]
		Game_RolePropChange[] _changes;

		Game_RoleBuff _baseBuff;
		Game_Role _role;
		Game_Role _caster;
		/// <summary>
		/// Comes from exData[0] and defaults to 0. Each apply starts from this field; the reverse
		/// uses the values recorded by that apply.
		/// </summary>
		float _changeValue;
		float[] _appliedValues;
		bool _applied;

		public override void init(Game_RoleBuff baseBuff, params object[] exData)
		{
            _baseBuff = baseBuff;
			_role = _baseBuff.rRole;
			_caster = _baseBuff.rCaster;
			_changeValue = exData.getVal<float>(0, 0);
        }

		void OnDestroy()
		{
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

		/// <summary>
		/// Removes from each target the value that enableAffect applied to it, so the remove
		/// matches the apply.
		/// </summary>
		void unableAffect()
		{
			if (!_applied)
			{
				return;
			}
			_applied = false;
			for (int i = 0; i < _changes.Length; ++i)
			{
				Game_Role toRole = _changes[i]._toRole == eChooseTarget.pick_caster ? _caster : _role;
				if(toRole == null)
				{
					continue;
				}
				Ex.mod(toRole.rRunData, toRole.rBaseData, 
					_changes[i]._isMul ? eOp.mul : eOp.add,
					_changes[i]._to, _appliedValues[i], false, toRole);
			}
		}

		void enableAffect()
		{
			float val = _changeValue;
			_appliedValues = new float[_changes.Length];
			_applied = true;
			for (int i = 0; i < _changes.Length; ++i)
			{
				Game_Role toRole = _changes[i]._toRole == eChooseTarget.pick_caster ? _caster : _role;
				if(toRole == null)
				{
					continue;
				}
				// This multiplies a running value in place, so each later change in the array
				// starts from the value the earlier changes already scaled and capped.
				val *= _changes[i]._fromRate * _changes[i]._toRate;
				if (_changes[i]._maxRate>0)
				{
					val = Ex.min(val, _changes[i]._maxRate);
				}
				_appliedValues[i] = val;
				Ex.mod(toRole.rRunData, toRole.rBaseData, 
					_changes[i]._isMul ? eOp.mul : eOp.add,
					_changes[i]._to, val, true, toRole);
			}
		}
	}
}
