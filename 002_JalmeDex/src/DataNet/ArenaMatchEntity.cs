/*
 * Extends the arena record with a user name and adds nothing else.
 */
using UnityEngine;

namespace DataNet
{
	//从网络获得的对战信息
	[System.Serializable]
	public class ArenaMatchEntity : ArenaEntity
	{
		public string userName;
	}
}
