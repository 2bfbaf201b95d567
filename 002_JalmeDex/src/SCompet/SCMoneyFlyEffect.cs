/*
 * Pooled coin that flies from a world drop position to the money icon. DoFly reparents the coin
 * under the UI root and converts the icon position into its local space. It then tweens the child
 * flyRoot along a curved three-point path. On completion it calls onFinish and returns the coin to
 * the pool. A static end time spaces arrivals, and being disabled mid-flight destroys the coin.
 */
using System;
using System.Collections;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using Season2;
using JalmeDex;

namespace SCompet {

    public class SCMoneyFlyEffect : CommonPoolObj {

        public Transform                flyRoot;
        
        public float flyTime = 0.5f;
        public Vector2 offXRange = new Vector2(0.5f, 1f);
        private static float _lastEndTime = -1;

        private bool _flying;

        private void OnDisable() {
            transform.DOKill();
            flyRoot.DOKill();
            flyRoot.gameObject.SetActive(false);
            if (gameObject.activeSelf) {
                if (_flying) {
                    Destroy(gameObject);
                }
            }
        }

        public void Fly(Vector3 dropPos, RectTransform uiRoot, RectTransform moneyIconTrans, Action onFinish = null) {
            // With a missing or inactive UI root, the coin is destroyed at once but onFinish still
            // runs.
            if (uiRoot == null || !uiRoot.gameObject.activeInHierarchy) {
                Destroy(gameObject);

                onFinish?.Invoke();
                return;
            }
            transform.position = dropPos;
            transform.DOKill();
            StartCoroutine(DoFly(uiRoot, moneyIconTrans, onFinish));
        }

        IEnumerator DoFly(RectTransform uiRoot, RectTransform moneyIconTrans, Action onFinish = null) {
            _flying = true;
            flyRoot.gameObject.SetActive(true);
            flyRoot.localPosition = Vector3.zero;

            var uiCopy = uiRoot;
            transform.SetParent(uiCopy);
            transform.localRotation = Quaternion.identity;
            var moneyPos       = moneyIconTrans.position;
            var posW           = Camera.main.WorldToScreenPoint(moneyPos);
            Vector2 localM;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, posW, Camera.main, out localM);

            Vector3 end        = (Vector3) localM;

            end.z = 0;

            Vector3 start = Vector3.zero;
            Vector3 mid  = (start + end) * 0.5f;
            // The midpoint is pushed sideways by 0.5 to 1 times the path length by default, to a
            // random side.
            float offX = (start - end).magnitude * UnityEngine.Random.Range(offXRange.x, offXRange.y);
            if (UnityEngine.Random.Range(0, 2) == 1) {
                offX = -offX;
            }
            mid.x += offX;
            var path = new Vector3[] { start, mid, end };

            // Each coin ends at least 0.01 s after the previous one. For example, three coins at
            // once with flyTime 0.5 end 0.50, 0.51 and 0.52 s from now.
            float dtime = (_lastEndTime = Mathf.Max(Time.time + flyTime, _lastEndTime + 0.01f)) - Time.time;
            flyRoot.DOLocalPath(path, dtime, PathType.CatmullRom, PathMode.Full3D).OnComplete(() => {
                onFinish?.Invoke();
                // onFinish runs before this check, so it fires even if the coin was destroyed
                // mid-flight.
                if (this != null && gameObject.activeInHierarchy) {
                     OnFinishFly(uiRoot);
                }
            });

            yield return null;
        }

        void OnFinishFly(RectTransform uiRoot) {
            flyRoot.gameObject.SetActive(false);
            _flying = false;
            Release();
        }
    }
}
