/*
 * Serializable record of one gang battle: two sides, each with id, name and star count, plus
 * activity id and status.
 */
using UnityEngine;

namespace DataNet
{
	[System.Serializable]
	public class GangBattleEntity
	{
		public int id;
		public long createTime;
		public int activityId;
		public int oneGangId;
		public int oneStar;
		public string oneGangName;
		public int twoGangId;
		public int twoStar;
		public string twoGangName;
		public int battleStatus;
	}
}
