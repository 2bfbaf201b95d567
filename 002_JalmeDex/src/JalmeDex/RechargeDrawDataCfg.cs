using System;

namespace JalmeDex
{
	/// <summary>
	/// 节日活动 - 抽卡的配置数据
	/// </summary>
	[Serializable]
	public class RechargeDrawDataCfg
	{
		/// <summary>
		/// 每次消耗抽卡券数量
		/// </summary>
		public int _expendCost = 1;

		/// <summary>
		/// 奖池
		/// </summary>
		public RechargeDrawPrizeCfg[] _prizeItems;

		/// <summary>
		/// Prize entry for one draw. Its _rate is read by draw code not shown here; no total or
		/// range is enforced in this class.
		/// </summary>
		[Serializable]
		public class RechargeDrawPrizeCfg
		{
			/// <summary>
			/// 抽中概率
			/// </summary>
			public int _rate;

			/// <summary>
			/// 品质
			/// </summary>
			public int _quality;

			/// <summary>
			/// 奖品图标 - id
			/// </summary>
			public string _iconId;

			/// <summary>
			/// 奖品内包含的东西
			/// </summary>
			public PrizeItemCfg[] _items;

			/// <summary>
			/// One item inside a prize, carrying both an id/count pair and a composite item plus
			/// its own rate; nothing here keeps them consistent.
			/// </summary>
			[Serializable]
			public class PrizeItemCfg
			{
				public int _itemId;

				public int _count;

				/// <summary>
				/// 道具实体
				/// </summary>
				public JalmeDex.CompositeItemData _item;

				/// <summary>
				/// 抽中概率
				/// </summary>
				public int _rate;
			}
		}
	}

	/// <summary>
	/// 抽中道具的数据对象
	/// </summary>
	[Serializable]
	public class DrawnItemInfo
	{
		/// <summary>
		/// 道具ID
		/// </summary>
		public int itemId;

		/// <summary>
		/// 道具的数量
		/// </summary>
		public int count;
	}
}
