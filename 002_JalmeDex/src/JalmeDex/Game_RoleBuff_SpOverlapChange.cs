/*
 * Checks the owning buff's stack count every frame while in a level. Once the threshold is reached
 * it adds each buff in _changeBuffs to the role with the same caster and skill. It then removes
 * the owning buff unless _dontRemoveBaseBuff is set, and disables itself unless _continueThis is
 * set.
 */
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
	public class Game_RoleBuff_SpOverlapChange : Game_RoleBuff_Sp
	{
		//==
		[SerializeField]
		int _triggerOverlapLv = default;
		[SerializeField]
		RefGameObject[] _changeBuffs = default;
		[SerializeField]
		bool _dontRemoveBaseBuff = default;
		[SerializeField]
		bool _continueThis = default;
		//--
		Game_RoleBuff _baseBuff;

		public override void init(Game_RoleBuff baseBuff, params object[] exData)
		{
			_baseBuff = baseBuff;
		}

		public override void onAffect(Game_RoleBuff baseBuff, bool bActive)
		{
		}

		void Update()
		{
			if (!Game_Level.rIsInLevel)
			{
				return;
			}

			//---
			if (_baseBuff == null)
			{
				return;
			}

			Game_Role _role = _baseBuff.rRole;
			if (_role == null)
			{
				return;
			}
			//---


			//复合触发变化etc 复合次数满触发
			//---
			int _compoundLv = _triggerOverlapLv;
			if (_baseBuff.rCaster != null && _baseBuff.rCaster == Game_Level.rwInst.rPlayer)
			{
				// For the player's buffs only, a rounded global condition value lowers the
				// threshold: 5 with 2.4 gives 3. A result of 0 means waiting for a full stack.
				_compoundLv -= Game_GlbRtData.rGlbRoleConditionData(_baseBuff.rCaster, "buffOverlapChangeAcc", name, 0f).round();
				_compoundLv = _compoundLv.max(0);
			}

			if(_compoundLv == 0)
			{
				if (!_baseBuff.rIsOverlapMax)
				{
					return;
				}
			}
			else
			{
				if (_baseBuff.rOverlapLv < _compoundLv)
				{
					return;
				}
			}

			foreach (var _o in _changeBuffs)
			{
				RefGameObject _buffRef = _o;
				_role.addBuff(_buffRef.loaded, _baseBuff.rCaster, _baseBuff.rCastSkill);
			}

			if (!_dontRemoveBaseBuff)
			{
				_role.delBuff(_baseBuff.name);
			}

			if (!_continueThis)
			{
				// Disabling stops Update, so the change fires once.
				this.enabled = false;
			}
		}
	}
}
