/*
 * Serializable gang match entry holding star sum, status, activity id and a ban flag with ban
 * start and end strings.
 */
using UnityEngine;

namespace DataNet
{
	[System.Serializable]
	public class GangMatchEntity
	{
		
		public int id;
		public long createTime;
		public int gangId;
		public string gangName;
		public int sumStar;
		public int status;
		public int activityId;
		public bool isBan;
		public string banTime;
		public string endBanTime;
	}
}
