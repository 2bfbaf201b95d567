/*
 * Stores a per-level flag for the area guide that reads true by default; setIsShowAreaGuide turns
 * it off for that level by storing false.
 */
using UnityEngine;
using CommonCode;

namespace JalmeDex {
/// <summary>
/// 设置是否显示该层的区域引导
/// </summary>
/// <param name="level">Level.</param>
public static partial class Game_SaveLoad
{
	public static void setIsShowAreaGuide(int level)
	{
		Inst.setData("key_isShowAreaGuide", "level_" + level.ToString(), false);
	}
	
	public static bool getIsShowAreaGuide(int level)
	{
		return Inst.getData("key_isShowAreaGuide", "level_" + level.ToString(), true);
	}
}
}
