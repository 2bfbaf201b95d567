/*
 * Its only behaviour is enabling or disabling itself on request.
 */
using UnityEngine;

namespace JalmeDex
{
	//替身仅用于发射子弹，所以没有AI
	public class Game_RoleAi_FakeBody : IGame_RoleAi
	{

		public override void to(bool bActive)
		{
			enabled = bActive;
		}
	}
}
