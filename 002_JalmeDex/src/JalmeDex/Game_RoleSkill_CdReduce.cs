/*
 * A skill that can always be used, is not an action skill, and on use does nothing except report
 * success.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

namespace JalmeDex
{
	// CD Reduce(CD冷却减少百分比技能)
	// 幽魂-减少CD的技能由脚本添加效果，只有吸收的逻辑写在这
	public class Game_RoleSkill_CdReduce : Game_RoleSkill
	{
		public override bool canUse()
		{
			return true;
		}

		public override bool isActionSkill()
		{
			return false;
		}

		// 效果由脚本添加，使用本身不做事
		public override bool use(bool isKeyDown = true, params object[] msgData)
		{
			return true;
		}
	}
}
