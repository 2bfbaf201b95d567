/*
 * Plain data holder for a visit address string, a count and a time value.
 */
using UnityEngine;

namespace JalmeDex
{
	public class ServerVist
		{
		public string _visitUrlIp;

		public int _count;

		public float _time;
		
	}
}
