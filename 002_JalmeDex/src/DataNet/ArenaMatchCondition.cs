/*
 * Serializable match filter whose count defaults to one and whose tags list starts empty rather
 * than null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DataNet
{
	//发送到服务器的筛选条件
	[System.Serializable]
	public class ArenaMatchCondition
	{
		public int lv;
		public int minRoleLv;
		public int maxRoleLv;
		public int maxEqLv;
		public int count = 1;
		public List<string> tags = new List<string>();
	}
}
