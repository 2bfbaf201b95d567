/*
 * Makes a child element follow the curved layout of the nearest UIPosZScrollManager among its
 * parents by passing its own transform to SynScroll every frame. Check can be called after a jump:
 * it finds the manager if Start hasn't run yet and applies the curve at once.
 */
using UnityEngine;

namespace Season2
{
    /// <summary>
    /// 曲线展示（子UI游动组件）
    /// </summary>
    public class UIPosZScroll : MonoBehaviour
    {
        private UIPosZScrollManager _sManager; 

        void Start()
        {
            _sManager = GetComponentInParent<UIPosZScrollManager>();
        }

        void Update()
        {
            if (_sManager != null)
            {
                _sManager.SynScroll(this.transform);
            }
        }

        /// <summary>
        /// 跳转的时候做的操作
        /// </summary>
        public void Check()
        {
            if (_sManager == null)
            {
                _sManager = GetComponentInParent<UIPosZScrollManager>();
            }

            Update();
        }
    }
}
