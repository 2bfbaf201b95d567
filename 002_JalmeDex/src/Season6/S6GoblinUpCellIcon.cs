/*
 * Places a goblin's Spine idle animation on an upgrade card. Show copies the skeleton data and
 * skin from the role prefab, starts the looping "huxi" animation on unscaled time with raycasts
 * off, and moves and scales it to match one of the rolePoslist anchors.
 */
using CommonCode;
using JalmeDex;
using Spine.Unity;
using UnityEngine;

namespace Season6
{
	public class S6GoblinUpCellIcon : MonoBehaviour
	{
		public SkeletonGraphic roleSkAni;
		public Transform[] rolePoslist = new Transform[7];

		public void Show(int goblinIndex)
		{
			var config = SingletonConfig<S6Config>.instance.GetGoblin(goblinIndex);
			var a = config.roleRef.loaded;
			var role = a.GetComponent<Game_Role>();
			var aniName = role.name;

			var c = goblinIndex;
			// The anchor index is the number after the nine-character "s6_goblin" prefix, minus
			// one, so "s6_goblin3" gives 2; if the substring or the parse throws, goblinIndex is
			// kept.
			try
			{
				var s = aniName.Substring("s6_goblin".Length);
				c = int.Parse(s) - 1;
			}
			catch
			{

			}

            roleSkAni.skeletonDataAsset = role.rAni.skeletonDataAsset;
            roleSkAni.initialSkinName = role.rAni.initialSkinName;
            roleSkAni.startingLoop = true;
            roleSkAni.startingAnimation = "huxi";
			roleSkAni.unscaledTime = true;
			roleSkAni.raycastTarget = false;
            roleSkAni.Initialize(true);

			// Numbers past the end of the list use the last anchor; with 7 anchors, 9 becomes 6.
			c = Mathf.Min(c, rolePoslist.Length-1);
			var p = rolePoslist[c];
			roleSkAni.transform.position = p.position;
			roleSkAni.transform.localScale = p.localScale;
        }
    }
}
