using System;


// 活动S6 采矿 矿石出现几率修改
namespace JalmeDex
{
	[Serializable]
	public class Game_ActivityS6OreRate : Game_Activity
	{
		/// <summary>
		/// 修改 矿石出现几率 乘算 矿石出现几率 + 几率生*_addMul 更近原公式对basePro 进行加乘
		/// </summary>
		public float _addMul;

		/// <summary>
		/// The save key scopes every persisted value for this activity; changing it orphans
		/// existing player data.
		/// </summary>
		public Game_ActivityS6OreRate()
		{
			_saveKey = "Game_ActivityS6OreRate";
		}


		/// <summary>
		/// Left empty on purpose for this activity; the override replaces the base check with
		/// nothing.
		/// </summary>
		public override void CheckActivityCode()
		{ }
	}
}
