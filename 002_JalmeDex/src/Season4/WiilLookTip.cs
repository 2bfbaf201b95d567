/*
 * Spine-animated tip: Show plays "rc" once and then loops "xh"; Hide plays "tc" once and then
 * destroys the object.
 */
using UnityEngine;
using Spine.Unity;

namespace Season4
{
    public class WiilLookTip : MonoBehaviour
    {
        public SkeletonAnimation skiAni;

        public void Show()
        {
            gameObject.SetActive(true);
            skiAni.PlayAnimation("rc", false, () =>
            {
                skiAni.PlayAnimation("xh", true);
            });
        }
        public void Hide()
        {
            // When the object is inactive in the hierarchy, Hide does nothing and the object is
            // kept.
            if (gameObject.activeInHierarchy)
            {
                skiAni.PlayAnimation("tc", false, () =>
                {
                    Destroy(gameObject);
                });
            }
        }
    }
}
