/*
 * Swaps the buff holder's Spine skin, and optionally its skeleton data asset, when the buff
 * activates, and restores both in OnDestroy. The original skin name and asset are recorded only
 * once, so repeated activations still restore what the role had at first. Deactivation through
 * onAffect changes nothing.
 */
using UnityEngine;
using Spine.Unity;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleBuff_SpSkinChange : Game_RoleBuff_Sp
    {
        [SerializeField]
        string _skinActive;
        [SerializeField]
        Spine.Unity.SkeletonDataAsset _newSDA;

        Game_RoleBuff _buff;
		Game_Role _role;
        string _skinInit;
        Spine.Unity.SkeletonDataAsset _oldSDA;

        public override void onAffect(Game_RoleBuff baseBuff, bool bActive)
		{
			_role = baseBuff.rRole;
			if (bActive)
			{
				if (_skinActive.isNotNull())
				{
					SkeletonRenderer skeleton = _role.rAni;
                    Spine.Skeleton skeletonSkeleton = skeleton.Skeleton;
					if (_skinInit.isNull())
					{
						// When no skin is current, the skeleton data's default skin name is
						// recorded instead.
						_skinInit = (skeletonSkeleton.Skin ?? skeletonSkeleton.Data.DefaultSkin).Name;
					}
					skeletonSkeleton.SetSkin(_skinActive);
				}

                if(_newSDA)
                {
                    if (_oldSDA == null)
                    {
                        _oldSDA = _role.rAni.skeletonDataAsset;
                    }
                    _role.rAni.skeletonDataAsset = _newSDA;
                    // Initialize(true) rebuilds the skeleton from the new asset, so the active
                    // skin has to be set again afterwards.
                    _role.rAni.Initialize(true);
                    if (_skinActive.isNotNull())
                    {
                        _role.rAni.Skeleton.SetSkin(_skinActive);
                    }
                }
			}
		}


		void OnDestroy()
		{
			if(_role)
			{
                // The asset goes back first: rebuilding the skeleton afterwards would drop the
                // restored skin for the asset's default.
                if(_newSDA && _oldSDA)
                {
                    _role.rAni.skeletonDataAsset = _oldSDA;
                    _role.rAni.Initialize(true);
                }
				if (_skinActive.isNotNull() && _skinInit.isNotNull())
				{
                    _role.rAni.Skeleton.SetSkin(_skinInit);
				}
			}
		}
	}
}
