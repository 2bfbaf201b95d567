/*
 * A typed record carrying an id, a globlId string and a data string, plus a serializable list that
 * pairs a total with rows of it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DataNet
{
	[System.Serializable]
	public class GangFightBDEntity
	{
		public int id;
		public string globlId;
		public int type;
		public string data;
	}

	[System.Serializable]
	public class GangFightBDListEntity
	{
		public int total;
		public List<GangFightBDEntity> rows;
	}
}
