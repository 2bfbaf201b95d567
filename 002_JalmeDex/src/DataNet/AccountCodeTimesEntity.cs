/*
 * Holds one integer count of remaining times as plain data.
 */
using UnityEngine;

namespace DataNet
{
	public class AccountCodeTimesEntity
	{
		public int remainingTimes;
	}
}
