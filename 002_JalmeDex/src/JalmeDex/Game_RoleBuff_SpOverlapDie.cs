/*
 * Kills the buff's role once the stack count reaches _overlapLvDie, checked every frame while in a
 * level. It sets rtHp to 0, calls kill and raises the kill event with the buff's caster.
 */
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
	public class Game_RoleBuff_SpOverlapDie : Game_RoleBuff_Sp
	{
		//==
		[SerializeField]
		int _overlapLvDie = default;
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

			//复合多少层死亡
			//---
			int _compoundLv = _overlapLvDie;
			// The player's buffs get the same rounded reduction. A threshold of 0 waits for a full
			// stack: for example, 4 reduced by 6 floors at 0.
			if (_baseBuff.rCaster != null && _baseBuff.rCaster == Game_Level.rwInst.rPlayer)
			{
				_compoundLv -= Game_GlbRtData.rGlbRoleConditionData(_baseBuff.rCaster, "buffOverlapChangeAcc", name, 0f).round();
				_compoundLv = _compoundLv.max(0);
			}

			if (_compoundLv == 0)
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

			Ex.setProp(_role.getFData(), eRolePropType.rtHp, 0f);
			_role.kill(Vector3.up, eKillType.normal);
			Game_Event.onRoleKilled(_baseBuff.rCaster, _role, 0f);
		}
	}
}
