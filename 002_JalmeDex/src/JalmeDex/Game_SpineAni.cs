/*
 * Holds an inspector-assigned array of Spine skeleton data assets, with no behaviour.
 */
using Spine.Unity;
using UnityEngine;

namespace JalmeDex {
    public class Game_SpineAni : MonoBehaviour {
        public SkeletonDataAsset[] _ani;
    }
}
