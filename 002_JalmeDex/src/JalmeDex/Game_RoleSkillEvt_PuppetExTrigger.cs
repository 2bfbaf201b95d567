using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	/// <summary>
	/// Has no settings of its own: it passes its event on to the puppet attacks of the same
	/// skill, so they strike once more.
	/// </summary>
	public class Game_RoleSkillEvt_PuppetExTrigger : Game_RoleSkillEvt 
	{
		public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
		{
			foreach (var atk in GetComponents<Game_RoleSkillEvt_PuppetAtk>())
			{
				atk.fire(key, role, target, skill, exData);
			}
		}
	}
}
