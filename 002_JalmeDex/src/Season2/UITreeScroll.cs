/*
 * Wraps the horizontal ScrollRect of the tree view and is reached through a static instance that
 * is looked up on first use. It offers a tweened jump to a normalized position, a direct setter
 * for the content's x, and edge scrolling. CheckBorderScroll takes a world position and moves the
 * content while that position sits near either side of the view, unless ban is set.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Season2
{
    /// <summary>
    /// 树形滚动脚本
    /// </summary>
    public class UITreeScroll : MonoBehaviour
    {
        [SerializeField]
        private float _borderScrollSpeed = 100;
         
        public float scroolWidth = 1575;
        
        private static UITreeScroll _instance;

        public static UITreeScroll instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = GameObject.FindObjectOfType<UITreeScroll>();
                }

                return _instance;
            }
        }

        public bool ban = false;

        private ScrollRect _scroll;

        public ScrollRect scroll
        {
            get
            {
                if (_scroll == null)
                {
                    _scroll = GetComponent<ScrollRect>();
                }

                return _scroll;
            }
        }

        public void ScrollTo(float value, float time = 0.3f)
        {
            // Killing tweens first means a new call replaces any scroll still in progress instead
            // of competing with it.
            scroll.DOKill();
            scroll.DOHorizontalNormalizedPos(value, time).UseCustomTimeScale();
        }

        public void SetContentPos(float x)
        {
            var trans = scroll.content;

            var pos = trans.anchoredPosition;
             
            pos.x = x;

            trans.anchoredPosition = pos;
        }
         

        public void CheckBorderScroll(Vector3 pos)
        { 
            //非拖动阶段禁用
            if (ban)
            {
                return;
            }

            var local = base.transform.InverseTransformPoint(pos);

            // The edge zones start at 47% of scroolWidth from the center; with 1575 that is about
            // 740 units on each side.
            float assistW = scroolWidth * 0.47f;

            //左侧 
            if (local.x < -assistW)
            {
                //到达边缘了就不处理 
                if (scroll.horizontalNormalizedPosition <= 0)
                {
                    // Stops at the left end of the content, where the normalized position reaches
                    // 0.
                    return;
                }

                //滚动 
                var cPos = scroll.content.anchoredPosition;

                // Moving the content right reveals its left side. The speed is per second of
                // unscaled time, so edge scrolling continues while the time scale is changed or
                // zero.
                cPos.x += _borderScrollSpeed * Time.unscaledDeltaTime;

                scroll.content.anchoredPosition = cPos; 
            }
            else if (local.x > assistW)
            { 
                //到达边缘了就不处理 
                if (scroll.horizontalNormalizedPosition >= 1)
                {
                    return;
                }

                //滚动 
                var cPos = scroll.content.anchoredPosition;

                // Mirror of the left case: moves the content left until the normalized position
                // reaches 1.
                cPos.x -= _borderScrollSpeed * Time.unscaledDeltaTime;

                scroll.content.anchoredPosition = cPos;
            }
        }
    }
}
