/*
 * Serializable record pairing an area number with two alias strings.
 */
using UnityEngine;

namespace DataNet
{
	[System.Serializable]
	public class AreaEntity
	{
		public int num;
		public string cnAlias;
		public string enAlias;
	}
}
