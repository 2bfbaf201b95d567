/*
 * Reuses Game_DropShard and changes only the material source, which becomes the dropIcon_s1 asset.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	public class Game_DropS1Item : Game_DropShard
	{
		protected override Material rSharedMat
		{
			get
			{
				if (_sharedMat == null)
				{
					_sharedMat = new Material(ResLoader.Load<Material>("dropIcon_s1"));;
					_sharedMat.hideFlags = HideFlags.DontSave;
				}

				return _sharedMat;
			}
		}
	}
}
