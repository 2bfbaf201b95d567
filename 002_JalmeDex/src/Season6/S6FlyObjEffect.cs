/*
 * Flies a UI effect from its current position to a target world point along a curved Catmull-Rom
 * path, then shows an optional burst and destroys itself. Fly starts DoFly, which builds the path
 * in this object's local space and tweens flyRoot along it, and PlayHitEffect and Hide finish the
 * run. _hasDie makes the destroy happen only once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Season2;
using System;
using JalmeDex;

namespace Season6
{
    public class S6FlyObjEffect : MonoBehaviour
    {
        public S6FlyObjDirection offDir;
        public Vector2 offXRange = new Vector2(300, 600);
        public Transform flyRoot;
        public Game_Fx flyObj;
        public GameObject boomObj;
        /// <summary>
        /// Indexed by the S6OreType value; SetOreType activates only the entry whose index matches.
        /// </summary>
        public GameObject[] ores = new GameObject[4];

        public float time = 1f;
        public bool directHide;
        bool _hasDie;
        bool _hasFly;
        private void OnDisable()
        {
            // Before Fly this does nothing, so the object can be toggled freely. After Fly, being
            // disabled kills the flyRoot tweens and destroys the object.
            if (!_hasFly)
            {
                return;
            }
            if (_hasDie)
            {
                return;
            }
            _hasDie = true;
            DOTween.Kill(transform);
            DOTween.Kill(flyRoot);
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        public void SetOreType(S6OreType oreType)
        {
            int type = (int)oreType;
            for (int i = 0; i < ores.Length; i++)
            {
                ores[i].SetActive(type == i);
            }
        }
        public virtual void Fly(Vector3 toPos, Action onFinish = null)
        {
            _hasFly = true;
            // An inactive object cannot run coroutines, so it is destroyed instead and onFinish is
            // never called.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(DoFly(toPos, onFinish));
            }
            else
            {
                Destroy(gameObject);
            }
        }

        protected IEnumerator DoFly(Vector3 toWPos, Action onFinish = null)
        {
            if (flyObj != null)
            {
                flyObj.gameObject.SetActive(true);
                flyObj.playOrPause(true);
            }
            if (boomObj != null)
            {
                boomObj.SetActive(false);
            }
            flyRoot.gameObject.SetActive(true);
            flyRoot.localPosition = Vector3.zero;

            RectTransform parent = this.transform.parent as RectTransform;
            Canvas canvas = this.GetComponentInParent<Canvas>();

            //开始坐标
            Vector3 wPos = transform.position;
            // The start point goes from world to screen with the main camera, then into the parent
            // rect with the canvas camera, and becomes this object's local position.
            Vector3 ps = Camera.main.WorldToScreenPoint(wPos);
            Vector2 pos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, ps, canvas.worldCamera, out pos);
            this.transform.localPosition = pos;

            //结束坐标
            Vector3 fsps = Camera.main.WorldToScreenPoint(toWPos);
            Vector2 fpos;
            // The target is converted into this object's own rect, so the path starts at flyRoot's
            // origin (end = zero) and finishes at toPos.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(this.transform as RectTransform, fsps, canvas.worldCamera, out fpos);

            Vector3 toPos = fpos;
            toPos.z = 0;

            Vector3 end = Vector3.zero;

            Vector3 mid = (end + toPos) * 0.5f;
            // The midpoint is pushed sideways by a random amount: Accident picks a random sign,
            // Left negates it, and other values keep it positive. Example: toPos (400, 200, 0)
            // with off 300 gives a midpoint of (500, 100, 0).
            float off = UnityEngine.Random.Range(offXRange.x, offXRange.y);
            if (offDir == S6FlyObjDirection.Accident)
            {
                if (UnityEngine.Random.Range(0, 2) == 1)
                    off *= -1;
            }
            else if (offDir == S6FlyObjDirection.Left)
            {
                off *= -1;
            }
            mid.x += off;
            Vector3[] paths = new Vector3[]
            {
                end, mid, toPos,
            };
            float flyTime = time;
            // When the path completes, onFinish runs before the hit effect.
            flyRoot.DOLocalPath(paths, flyTime, PathType.CatmullRom, PathMode.Full3D).OnComplete(() =>
            {
                if (onFinish != null) onFinish();
                PlayHitEffect();
            }).UseCustomTimeScale();


            yield return null;
        }

        private void PlayHitEffect()
        {
            // With a burst object, this shows the burst, hides or ends the flying fx depending on
            // directHide, and destroys the object after 2 unscaled seconds. Without one, it
            // destroys the object right away.
            if (boomObj != null)
            {
                boomObj.SetActive(true);
                if (flyObj != null)
                {
                    if (directHide)
                    {
                        flyObj.gameObject.SetActive(false);
                    }
                    else
                    {
                        flyObj.end();
                    }
                }

                StartCoroutine(DelayToHide(2));
            }
            else
            {
                Hide();
            }
        }

        private IEnumerator DelayToHide(float time)
        {
            yield return new WaitForSecondsRealtime(time);
            Hide();
        }

        private void Hide()
        {
            if (_hasDie)
            {
                return;
            }
            _hasDie = true;
            GameObject.Destroy(gameObject);
        }
    }
}
