/*
 * Serializable boss damage rank row with user, server name, long damage and time strings.
 */
using UnityEngine;

namespace DataNet
{
	[System.Serializable]
	public class BossRank
	{
		public int userId;
		public int bossId;
		public string serverName;
		public long damage;
		public string userName;
		public string createTime;
		public string saveTime;

	}
}
