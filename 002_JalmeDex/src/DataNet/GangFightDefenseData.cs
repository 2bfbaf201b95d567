/*
 * Serializable pairing of a gangMemberBDId with an integer position.
 */
using UnityEngine;

namespace DataNet
{
	[System.Serializable]
	public class GangFightDefenseData
	{
		public int gangMemberBDId;
		public int position;
	}
}
