/*
 * Serializable gang member record with ban flag, player level and head, fight scoring, identity,
 * server name, title exp and a long login time; the list class pages members with a total.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DataNet
{
	[System.Serializable]
	public class GangMemberEntity
	{
		public int id;
		public bool isBan;
		public int bdId;
		public string createTime;
		public int gangId;
		public string globlId;
		public string gameUserName;
		public int playerLv;
		public string playerHead;
		public int gangFightScoring;
		public GangIdentity identity;
		public string serverName;
		public int titleExp;
		public long loginTime;
	}
	[System.Serializable]
	public class GangMemberListEntity
	{
		public int total;
		public List<GangMemberEntity> rows;
	}
}
