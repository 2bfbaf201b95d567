using System.Collections.Generic;
using UnityEngine;

namespace DataNet
{
	[System.Serializable]
	public class GangFightRankEntity
	{
		/// <summary>
		/// One row of the guild fight table, with win, loss and tie counts.
		/// </summary>
		public int rankNum;// 名次
		public int gangId;// 团队id
		public int scoring;//总群英积分
		public string gangName;// 团队名称
		public int victorNum;//胜利次数
		public int failNum;//失败次数
		public int tieNum;//平局次数
	}
	/// <summary>
	/// 关联公会系统
	/// </summary>
	public class GangFightRankListEntity
	{
		public int total;
		/// <summary>
		/// The caller's own guild row comes apart from the page rows.
		/// </summary>
		public GangFightRankEntity myRank;
		public List<GangFightRankEntity> rows;
	}
}
