/*
 * Each frame after init, tests the role's arrow-stack count with _checkArrowStackCount and deletes
 * the buff by name when the check passes. Activation itself does nothing.
 */
using UnityEngine;
using CommonCode;
namespace JalmeDex
{
	public class Game_RoleBuff_SpArrowStackCheck : Game_RoleBuff_Sp
	{
		[SerializeField]
		protected Game_RoleSkillCheckVal _checkArrowStackCount;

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
			if(_baseBuff == null)
			{
				return;
			}
			int val = _baseBuff.rRole.wArrowInStack.Count;
			if (_checkArrowStackCount.Check(val))
			{
				_baseBuff.rRole.delBuff(_baseBuff.name);
			}
        }
	}
}
