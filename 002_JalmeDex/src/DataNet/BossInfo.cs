/*
 * Holds a boss id with summed and first damage as longs.
 */
using UnityEngine;

namespace DataNet
{
	public class BossInfo
	{
		public int bossId;
		public long sumDamage;
		public long firstDamage;
	}
}
