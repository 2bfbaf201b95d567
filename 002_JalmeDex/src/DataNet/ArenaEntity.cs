/*
 * Serializable arena record with levels, score, tag, a data string and ban flag, extended by the
 * match entity.
 */
using UnityEngine;

namespace DataNet
{
	//保存在服务器的个人信息(数据库对应)
	[System.Serializable]
	public class ArenaEntity
	{
		public int id;
		public int userId;
		public int lv;
		public int eqLv;
		public int score;
		public string tag;
		public int roleLv;
		public string data;
		public bool ban;
	}
}
