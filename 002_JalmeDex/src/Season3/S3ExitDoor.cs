/*
 * Plays the door's "rc2" animation once, then loops "xh". Show also schedules onFinish through
 * delayCall after showTime seconds, counted from the call and not from when the animation ends.
 * Hide plays "tc" once.
 */
using CommonCode;
using UnityEngine;
using Spine.Unity;

namespace Season3
{
    /// <summary>
    /// 虚空之门
    /// </summary>
    public class S3ExitDoor:MonoBehaviour
    {
        public SkeletonAnimation doorAni;
        public float showTime = 2f; //特效表演时长
        
        public void Show(System.Action onFinish)
        {
            doorAni.PlayAnimation("rc2",false,() =>
            {
                doorAni.PlayAnimation("xh",true);
            });

            this.delayCall(showTime, onFinish);
        }

        public void Hide()
        {
            doorAni.PlayAnimation("tc",false);
        }
    }
}
