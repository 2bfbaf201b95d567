using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	/// <summary>
	/// Has no members of its own; all behaviour comes from Game_RoleSkillEvt.
	/// </summary>
	public class Game_RoleSkillEvt_PuppetExTrigger : Game_RoleSkillEvt 
	{
	}
}
