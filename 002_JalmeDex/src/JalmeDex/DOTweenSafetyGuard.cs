using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 作为 DOTweenAOTHelper 的伴侣：
    /// 每帧 Validate 清理无效引用。
    /// </summary>
    [DefaultExecutionOrder(-20000)]
    public class DOTweenSafetyGuard : MonoBehaviour
    {
        /// <summary>
        /// The very early execution order makes this run before other Update methods each frame.
        /// </summary>
        private void Update()
        {
            DOTween.Validate();
        }
    }
}
