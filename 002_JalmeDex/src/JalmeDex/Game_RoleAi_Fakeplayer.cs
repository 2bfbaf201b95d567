/*
 * A static factory attaches this AI to a given GameObject; its activation toggle does nothing.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	//用来控制伪玩家的AI角色
	public class Game_RoleAi_FakePlayer : IGame_RoleAi
	{
		private static IProduct create(params object[] msg)
		{
			GameObject go = Ex.getVal(msg, 0, (GameObject)null);
			if (go == null) return null;
			Game_RoleAi_FakePlayer ai = go.AddComponent<Game_RoleAi_FakePlayer>();
			return ai;
		}


		public override void to(bool bActive)
		{
		}
	}
}
