/*
 * Holds one integer of remaining times for boss challenges.
 */
using UnityEngine;

namespace DataNet
{
	public class BossChallengesCount
	{
		public int remain_times;
	}
}
