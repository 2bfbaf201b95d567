/*
 * Receives Unity animation events, which call these private methods by name. It forwards end,
 * message and audio events to the nearest SG_2DAnim found in its parents, which it looks up on
 * first use and caches. lanchFx spawns an effect prefab as a child of this transform and destroys
 * it after a delay.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    //动画事件指令
    public class SG_AnimEvent : MonoBehaviour
    {
        /// <summary>
        /// Cached after the first successful lookup; while none is found, each event searches the
        /// parents again.
        /// </summary>
        SG_2DAnim _2DAnim;

        /// <summary>
        /// 动画触发 lanchFx
        /// </summary>
        /// <param name="fxName"></param>
        /// <param name="delay"></param>
        private void lanchFx(string fxName, float delay = 0)
        {
            // The prefab is loaded from "pfb/fx/" plus the given name, and the instance is
            // parented to this object so it moves with the animation.
            GameObject fxObj = ResLoader.Load<GameObject>($"pfb/fx/{fxName}");
            var fxGo = Instantiate(fxObj, transform);

            //5秒后删除粒子
            if (delay <= 0)
            {
                // A delay of zero or less becomes 5 seconds.
                delay = 5;
            }
            CommonCode.Ex.delayCallLite(delay, () =>
            {
                // The effect may already be gone, for example with its parent, so it is checked
                // before safeDestory.
                if (fxGo != null)
                {
                    fxGo.safeDestory();
                }
            });
        }

        /// <summary>
        /// 动画触发 结束
        /// </summary>
        private void OnAnimEnd(float killDelay = 0)
        {
            if (_2DAnim == null)
            {
                _2DAnim = GetComponentInParent<SG_2DAnim>();
            }
            if (_2DAnim != null)
            {
                // The killDelay from the animation event is passed on so the owning animation can
                // destroy itself after that many seconds.
                _2DAnim.OnAnimEnd(killDelay);
            }
        }

        /// <summary>
        /// 自定义文本显示 ID模式
        /// </summary>
        /// <param name="id"></param>
        private void OnAnimMsgID(int id)
        {
            if (_2DAnim == null)
            {
                _2DAnim = GetComponentInParent<SG_2DAnim>();
            }
            if (_2DAnim != null)
            {
                _2DAnim.OnAnimMsg(id);
            }
        }

        /// <summary>
        /// 自定义文本显示 KEY模式
        /// </summary>
        /// <param name="key"></param>
        private void OnAnimMsgKey(string key)
        {
            if (_2DAnim == null)
            {
                _2DAnim = GetComponentInParent<SG_2DAnim>();
            }
            if (_2DAnim != null)
            {
                _2DAnim.OnAnimMsg(key);
            }
        }

        /// <summary>
        /// 播放语音
        /// </summary>
        /// <param name="id"></param>
        private void OnAudioPlay(int id)
        {
            if (_2DAnim == null)
            {
                _2DAnim = GetComponentInParent<SG_2DAnim>();
            }
            if (_2DAnim != null)
            {
                _2DAnim.onAudioPlay(id);
            }
        }
    }
}
