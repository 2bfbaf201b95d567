/*
 * Serializable attack summary holding user id, attackName, star count and attack count, all
 * integers.
 */
using UnityEngine;

namespace DataNet
{
	[System.Serializable]
	public class GangFightAttackData
	{
		public int attackUserId;
		public int attackName;
		public int starNum;
		public int attackNum;
	}
}
