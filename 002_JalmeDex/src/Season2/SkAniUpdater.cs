/*
 * Keeps a Spine SkeletonAnimation moving while the game is paused: when Time.timeScale is at or
 * below 0.01, it advances the skeleton by the unscaled frame time each frame.
 */
using UnityEngine;
using UnityEngine.UI;
using JalmeDex;
using Season;
using Spine.Unity;

namespace Season2 {
    [DisallowMultipleComponent]
    public class SkAniUpdater : MonoBehaviour {
        private SkeletonAnimation _skAni;
        void Start() {
            _skAni = GetComponent<SkeletonAnimation>();
        }

        void Update()
        {
            if (_skAni != null && Time.timeScale <= 0.01f)
            {
                _skAni.Update(Time.unscaledDeltaTime, true);
            }
        }
    }
}
