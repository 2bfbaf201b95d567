/*
 * One gang fight result per row, tying gang, activity and battle ids to star, kill and
 * attackStrongNum counts plus createTime and showData strings; the list class pages them with a
 * total.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DataNet
{
	[System.Serializable]
	public class GangFightRecordEntity
	{
		public int gangId;
		public int activityId;
		public int battleId;
		public string globalId;
		public int attackStrongNum;
		public int starNum;
		public int killNum;
		public string createTime;
		public string showData;

	}

	[System.Serializable]
	public class GangFightRecordListEntity
	{
		public int total;
		public List<GangFightRecordEntity> rows;
	}
}
