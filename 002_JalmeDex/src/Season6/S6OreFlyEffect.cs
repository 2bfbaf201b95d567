/*
 * Moves a pooled ore icon in two stages. DropAt tosses it from a world point to a random nearby
 * spot, and Fly reparents it under the battle UI's bar point and tweens it there along a curved
 * path. On arrival it plays the UI's collect effect for the ore type set by ShowAs, then calls
 * Release.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Season2;
using System;

namespace Season6
{
    public class S6OreFlyEffect : CommonPoolObj
    {
        public Transform flyRoot;
        public AnimationCurve dropYCure;
        public float flyTime = 0.5f;
        public GameObject[] ores = new GameObject[4];
        public Vector2 offXRange = new Vector2(0.5f, 1.0f);

        public float dropTime = 0.3f;
        public Vector2 dropRadius = new Vector2(1f, 3f);
        public float dropY = 3f;

        public Vector3 testDropPos;
        S6OreType _oreType;

        bool _flying;

        /// <summary>
        /// Shared by all instances: the end time of the latest flight, used to space arrivals
        /// apart.
        /// </summary>
        static float _lastEndTime = -1;

        bool _test;
        private void OnDisable()
        {
            // If activeSelf is still true here, a parent was disabled. An object caught mid-flight
            // is then destroyed, except in test runs.
            DOTween.Kill(transform);
            DOTween.Kill(flyRoot);
            flyRoot.gameObject.SetActive(false);
            if (gameObject.activeSelf && _flying)
            {
                if (!_test)
                {
                    Destroy(gameObject);
                }
            }
        }

        void TestDrop()
        {
            DropAt(testDropPos);
        }

        void TestFly()
        {
            _ = AComCanvas<S6BattleUI>.instance;
            _test = true;
            StartCoroutine(DoFly());
        }

        public void DropAt(Vector3 dropPos, float disScale = 1f, Action onFinish = null)
        {
            flyRoot.gameObject.SetActive(true);
            dropPos.y = 0.1f;
            this.transform.position = dropPos;
            flyRoot.transform.localPosition = Vector3.zero;
            // Only the x and z of the random unit direction are used, so the horizontal distance
            // can be shorter than the chosen radius.
            Vector3 randDir = UnityEngine.Random.onUnitSphere;

            Vector3 targetPos = dropPos + randDir * UnityEngine.Random.Range(dropRadius.x, dropRadius.y) * disScale;
            DOTween.Kill(transform);
            transform.DOLocalMoveX(targetPos.x, dropTime).UseCustomTimeScale();
            // Y moves from 0.1 toward dropY with dropYCure as the ease, so the curve shapes the
            // arc. onFinish fires when the Y tween completes.
            transform.DOLocalMoveY(dropY, dropTime).SetEase(dropYCure).OnComplete(() => onFinish?.Invoke()).UseCustomTimeScale();
            transform.DOLocalMoveZ(targetPos.z, dropTime).UseCustomTimeScale();
        }

        public void ShowAs(S6OreType oreType)
        {
            _oreType = oreType;
            int oreInt = ((int)oreType);
            for (int i = 0; i < ores.Length; i++)
            {
                ores[i].SetActive(i == oreInt);
            }
        }

        public void Fly(Action onFinish = null)
        {
            // Without an active battle UI the ore is simply disabled, and onFinish never runs.
            if (AComCanvas<S6BattleUI>.IsNullInstance())
            {
                gameObject.SetActive(false);
                return;
            }
            else if (!AComCanvas<S6BattleUI>.instance.gameObject.activeInHierarchy)
            {
                gameObject.SetActive(false);
                return;
            }
            _test = false;
            DOTween.Kill(transform);
            StartCoroutine(DoFly(onFinish));
        }

        IEnumerator DoFly(Action onFinish = null)
        {
            _flying = true;
            flyRoot.gameObject.SetActive(true);
            flyRoot.localPosition = Vector3.zero;

            RectTransform parent = AComCanvas<S6BattleUI>.instance.barPoint.transform as RectTransform;
            // SetParent keeps the world position, which DoFly treats as the path origin. The bar
            // point is then converted into this object's local rect.
            this.transform.SetParent(parent);
            this.transform.localRotation = Quaternion.identity;

            //开始坐标
            Vector3 wPos = transform.position;
            Vector3 ps = Camera.main.WorldToScreenPoint(wPos);

            //结束坐标
            var fromPos = AComCanvas<S6BattleUI>.instance.barPoint.transform.position;
            Vector3 fsps = Camera.main.WorldToScreenPoint(fromPos);
            Vector2 fpos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(this.transform as RectTransform, fsps, AComCanvas<S6BattleUI>.instance.canvas.worldCamera, out fpos);

            Vector3 toPos = fpos;
            toPos.z = 0;

            Vector3 end = Vector3.zero;

            Vector3 mid = (end + toPos) * 0.5f;
            // The sideways bend scales with distance. Example: a target 600 units away with a
            // factor of 0.75 bends the midpoint 450 units left or right at random.
            float off = (end - toPos).magnitude * UnityEngine.Random.Range(offXRange.x, offXRange.y);
            if (UnityEngine.Random.Range(0, 2) == 1)
                off *= -1;
            mid.x += off;
            Vector3[] paths = new Vector3[]
            {
                end, mid, toPos,
            };
            // Each flight ends at least 0.01 s after the previous one. Example: if one flight ends
            // at 10.5 and another starts at 10.0 with flyTime 0.5, the new one ends at 10.51 and
            // takes 0.51 s.
            _lastEndTime = Mathf.Max(Time.time + flyTime, _lastEndTime + 0.01f);
            float pathTime = _lastEndTime - Time.time;
            flyRoot.DOLocalPath(paths, pathTime, PathType.CatmullRom, PathMode.Full3D).OnComplete(() =>
            {
                if (onFinish != null) onFinish();
                PlayHitEffect();
            });
            yield return null;
        }

        private void PlayHitEffect()
        {
            if (_test)
            {
                return;
            }
            flyRoot.gameObject.SetActive(false);
            if (!AComCanvas<S6BattleUI>.IsNullInstance())
            {
                AComCanvas<S6BattleUI>.instance.PlayCollectEffect(_oreType);
            }
            // _flying is cleared before Release, so OnDisable does not destroy the object if it is
            // disabled afterwards.
            _flying = false;
            Release();
        }
    }
}
