/*
 * Serializable page of first-kill records: a total plus the rows.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DataNet
{
	[System.Serializable]
	public class FirstKillListEntity
	{
		public int total;
		public List<FirstKillEntity> rows;
	}
}
