using System.Collections.Generic;
using UnityEngine;

namespace DataNet
{
	// 查询boss伤害排行榜
	public class BossRankList
	{
		/// <summary>
		/// 总页数
		/// </summary>
		public int total;
		/// <summary>
		/// One page of rows; total counts pages.
		/// </summary>
		public List<BossRank> rows;
	}
}
