using UnityEngine;
using Spine.Unity;
using JalmeDex;

namespace Season6
{
    /// <summary>
    /// Applies a role's skeleton and idle animation to a SkeletonGraphic; Test is never called from
    /// this class.
    /// </summary>
    public class S6SkeTest : MonoBehaviour
    {
        public SkeletonGraphic skAni;
        public Game_Role role;

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            
        }

        void Test()
        {
            if(role == null)
            {
                return;
            }
            skAni.skeletonDataAsset = role.rAni.skeletonDataAsset;
            skAni.initialSkinName = role.rAni.initialSkinName;
            skAni.startingLoop = true;
            skAni.startingAnimation = "huxi";
            skAni.Initialize(true);
        }
    }
}
