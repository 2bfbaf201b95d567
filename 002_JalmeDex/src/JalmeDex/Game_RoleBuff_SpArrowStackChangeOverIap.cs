/*
 * Each frame copies the role's arrow-stack count into the buff's overlap level, and deletes the
 * buff by name once the count is 0 or less. Nothing happens before init stores the buff.
 */
using UnityEngine;
using CommonCode;
namespace JalmeDex
{
	public class Game_RoleBuff_SpArrowStackChangeOverIap : Game_RoleBuff_Sp
	{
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
			if (_baseBuff == null)
			{
				return;
			}
			int val = _baseBuff.rRole.wArrowInStack.Count;
			if (val<=0)
			{
				_baseBuff.rRole.delBuff(_baseBuff.name);
				return;
			}
            _baseBuff.wOverlapLv = val;
        }
    }
}
