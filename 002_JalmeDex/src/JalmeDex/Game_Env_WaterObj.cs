/*
 * Serializable pair of an integer buffer and a position.
 */
using UnityEngine;

namespace JalmeDex
{
	[System.Serializable]
	public class Game_Env_WaterObj
	{
		public int[] _iBuf;
		public Vector3 _pos;
	}
}
