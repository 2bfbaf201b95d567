/*
 * Gives an ore role its look: Init stores depth as one more than pos.y and sets a Spine skin named
 * after the ore type's colour plus a random suffix.
 */
using System;
using CommonCode;
using JalmeDex;
using Spine.Unity;
using UnityEngine;

namespace Season6 {
	public class S6OreRole : Game_Cell
	{
		
		public Game_Role role;
		private SkeletonAnimation _skAni;


		[NonSerialized]
		public int       depth;

		#region common unity

		private void Start()
		{
		}
		#endregion

		public void Init(Vector2Int pos, S6OreType oreType)
		{
			depth = pos.y + 1;
			_skAni = GetComponentInChildren<SkeletonAnimation>();
			// The int overload excludes 4, so Ore2 with a roll of 2 gives "blue_2".
			var skinIdx = UnityEngine.Random.Range(1, 4);
			string skinName;
			switch (oreType) {
				case S6OreType.Ore1:
					skinName = "green";
					break;
				case S6OreType.Ore2:
					skinName = "blue";
					break;
				case S6OreType.Ore3:
					skinName = "purple";
					break;
				default:
					skinName = "yellow";
					break;
			}
			skinName = $"{skinName}_{skinIdx}";
			_skAni.skeleton.SetSkin(skinName);
		}
	}
}
