/*
 * Serializable camera settings: a state's chase distance, look offset, chase angles and follow
 * factor, plus a tagged cross-fade time.
 */
using System;
using UnityEngine;

namespace JalmeDex
{
	[Serializable]
	public class CameraStateChangeSet
	{
		public string tag;
		public float crossTime = 1f;
	}

	[Serializable]
	public class Game_CamState
	{
		public string _tag;
		public float _chaseDis;
		public Vector3 _lookOffset = Vector3.zero;
		public Vector2 _chaseEuler = Vector2.zero;
		public float _chaseFactorTo = 0.04f;
	}
}
