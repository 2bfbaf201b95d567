/*
 * A buff activation record with a long createTime, tying buff, gang and member ids, and a list
 * holder pairing a total with rows.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DataNet
{
	[System.Serializable]
	public class GangActivBuffEntity
	{
		public long createTime;
		public int activBuffId;
		public int gangId;
		public int memberId;
	}
	public class GangActivBuffListEntity
	{
		public int total;
		public List<GangActivBuffEntity> rows;
	}
}
