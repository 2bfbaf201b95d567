/*
 * One speech bubble that follows a speaker transform on screen. Speek stores the speaker, places
 * the bubble, picks one of four word displays by side and leader flag, and starts a real-time
 * countdown. When the countdown ends, the bubble hides, runs the caller's onFinish, then
 * releaseEvent, which the owning panel uses to pool it. Each frame Update re-projects the speaker
 * and eases toward it.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Season2
{
    /// <summary>
    /// 幽灵说说(单个框)
    /// </summary>
    public class GhostSpeekInfoPanel : MonoBehaviour
    {
        /// <summary>
        /// Assigned by the pool on every fetch and invoked last in WaitToClose.
        /// </summary>
        public Action<GhostSpeekInfoPanel> releaseEvent;

        public Transform root;

        /// 间歇动画完成后所处方向的显示控件（平常） 
        public GhostSpeekWordShow normalLeftShow;
        /// 间歇动画完成后所处方向的显示控件（平常） 
        public GhostSpeekWordShow normalRightShow;
        /// 间歇动画完成后所处方向的显示控件（领导） 
        public GhostSpeekWordShow leaderLeftShow;
        /// 间歇动画完成后所处方向的显示控件（领导） 
        public GhostSpeekWordShow leaderRightShow;

        /// 说话挂点 
        private Transform _speeker;

        private Camera _cam;

        private Camera cam
        {
            get
            {
                if (_cam == null) _cam = Camera.main;
                return _cam;
            }
        }

        private Canvas _canvas;

        private Canvas canvas
        {
            get
            {
                if (_canvas == null) _canvas = transform.root.GetComponent<Canvas>();
                return _canvas;
            }
        }

        private GhostSpeekWordShow _nowShow;

        private bool _left;

        // 内容
        private string _wordStr;

        private bool _leader;

        public void Speek(Transform speeker, bool leader, string word, float showTime = 2, Action onFinish = null)
        {
            gameObject.SetActive(true);
            _speeker = speeker;
            _leader = leader;
            _wordStr = word;
            // UpdatePos runs first because the side choice reads root.localPosition, which
            // UpdatePos has just set.
            UpdatePos();
            RefreshWordShow();
            // Stopping first means a second Speek on the same bubble restarts the countdown
            // instead of running two.
            StopAllCoroutines();
            StartCoroutine(WaitToClose(showTime, onFinish));
        }

        private void RefreshWordShow()
        {
            var localPosition = root.localPosition;
            _left = true;
            // Parent-local x below -300 selects a right display. For example, x = -500 for a
            // leader gives leaderRightShow, and x = 0 gives a left display.
            if (localPosition.x < -300)
            {
                _left = false;
                if (_leader)
                {
                    _nowShow = leaderRightShow;
                }
                else
                {
                    _nowShow = normalRightShow;
                }
            }
            else
            {
                if (_leader)
                {
                    _nowShow = leaderLeftShow;
                }
                else
                {
                    _nowShow = normalLeftShow;
                }
            }

            // Every display but the chosen one is hidden, so a side change never leaves two
            // showing.
            if (_nowShow != normalLeftShow) normalLeftShow.gameObject.SetActive(false);
            if (_nowShow != normalRightShow) normalRightShow.gameObject.SetActive(false);
            if (_nowShow != leaderLeftShow) leaderLeftShow.gameObject.SetActive(false);
            if (_nowShow != leaderRightShow) leaderRightShow.gameObject.SetActive(false);
            _nowShow.gameObject.SetActive(true);
            _nowShow.Show(_wordStr);
        }

        IEnumerator WaitToClose(float showTime, Action onFinish)
        {
            float t = 0;
            while (t < showTime)
            {
                t += Time.unscaledDeltaTime;
                yield return null;
            }

            gameObject.SetActive(false);
            onFinish?.Invoke();
            releaseEvent?.Invoke(this);
        }

        private void UpdatePos(bool direct = true)
        {
            if (_speeker == null) return;
            // 取世界坐标 
            var p = _speeker.position;
            // 转屏幕坐标 
            var ps = cam.WorldToScreenPoint(p);
            // World to screen, then back to world at the canvas plane distance, gives the canvas
            // point under the speaker; the parent's inverse transform puts it in root's local
            // space.
            ps.z = canvas.planeDistance;
            // 设置框精灵坐标 
            var wp = cam.ScreenToWorldPoint(ps);
            var localPos = root.parent.InverseTransformPoint(wp);
            // 限制x范围为-960~613
            if (localPos.x < -960)
            {
                localPos.x = -960;
                if (_left)
                {
                    RefreshWordShow();
                }
            }
            else if (localPos.x > 613)
            {
                localPos.x = 613;
                if (!_left)
                {
                    RefreshWordShow();
                }
            }

            if (direct)
            {
                root.localPosition = localPos;
            }
            else
            {
                // Moving halfway each frame smooths the motion; direct placement happens only from
                // Speek, so a new bubble appears at once.
                root.localPosition = Vector3.Lerp(root.localPosition, localPos, 0.5f);
            }
        }

        private void Update()
        {
            UpdatePos(false);
        }
    }
}
