/*
 * Serializable first-kill record whose ids, server name, kill info and creation time are strings,
 * values integers, and award a flag.
 */
using UnityEngine;

namespace DataNet
{
	[System.Serializable]
	public class FirstKillEntity
	{
		public string userId;
		public string tagId;
		public string serverName;
		public string killInfo;
		public string createTime;
		public int firstValue;
		public int maxValue;
		public bool isAward;
		public int activityId;
	}
}
