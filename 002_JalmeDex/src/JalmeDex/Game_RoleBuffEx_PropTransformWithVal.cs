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
		/// Comes from exData[0] and defaults to 0. The same field is used for the apply and for the
		/// reverse.
		/// </summary>
		float _changeValue;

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
		/// Removes _changeValue from each target. The value is the one left over after enableAffect
		/// scaled it, so the remove matches the apply.
		/// </summary>
		void unableAffect()
		{
			for (int i = 0; i < _changes.Length; ++i)
			{
				Game_Role toRole = _changes[i]._toRole == eChooseTarget.pick_caster ? _caster : _role;
				if(toRole == null)
				{
					continue;
				}
				Ex.mod(toRole.rRunData, toRole.rBaseData, 
					_changes[i]._isMul ? eOp.mul : eOp.add,
					_changes[i]._to, _changeValue, false, toRole);
			}
		}

		void enableAffect()
		{
			for (int i = 0; i < _changes.Length; ++i)
			{
				Game_Role toRole = _changes[i]._toRole == eChooseTarget.pick_caster ? _caster : _role;
				if(toRole == null)
				{
					continue;
				}
				// This multiplies the shared field in place, so each later change in the array
				// starts from the value the earlier changes already scaled and capped.
				_changeValue *= _changes[i]._fromRate * _changes[i]._toRate;
				if (_changes[i]._maxRate>0)
				{
					_changeValue = Ex.min(_changeValue, _changes[i]._maxRate);
				}
				Ex.mod(toRole.rRunData, toRole.rBaseData, 
					_changes[i]._isMul ? eOp.mul : eOp.add,
					_changes[i]._to, _changeValue, true, toRole);
			}
		}
	}
}
