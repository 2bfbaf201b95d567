/*
 * Full serializable gang record covering identity, master, texts, scoring and exp, battle tallies,
 * entry condition and a nested member list; the list class pairs a total with rows of it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DataNet
{
	[System.Serializable]
	public class GangInfoEntity
	{
		public int gangId;
		public int curActivityId;

		/// <summary>
		/// Two time fields are longs while startTime, endMatchTime and endTime are strings, so each
		/// kind is read differently.
		/// </summary>
		public long intervalTime;
		public long readyTime;
		public string startTime;
		public string endMatchTime;
		public string endTime;
		public string gangName;
		public string masterGloblId;
		public string masterGUserName;

		public string masterLv;
		public string notice;
		public string introduce;
		public int gangScoring;
		public long exp;
		public int gangCurNum;
		public int isApplay;
		/// <summary>
		/// Nested member records, each a GangMemberEntity with its own identity and login time.
		/// </summary>
		public List<GangMemberEntity> gangMembers;
		public int victorNum;
		public int failNum;
		public int tieNum;
		public EnterGangCondtion enterGangCond;
		public long titleExp;
		public string createTime;
		public int maxLimit;
	}
	[System.Serializable]
	public class GangInfoListEntity
	{
		public int total;
		public List<GangInfoEntity> rows;
	}
}
