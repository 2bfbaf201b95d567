/*
 * Pooled ticket effect that shows a boss icon and flies along a three-point curved path to a
 * target. When it arrives it plays an optional burst, hides its tail and releases itself back to
 * the pool. ShowAs picks the icon and, for a given layer, a scale and start and end offsets; Fly
 * has to come after it because DoFly reads those offsets. While a flight is pending, disabling the
 * object destroys it instead of leaving it for reuse.
 */
using Season2;
using System.Collections;
using UnityEngine;
using DG.Tweening;
using System;


namespace Season3
{
    public class BossFlyTicket : AComponentPoolObj<BossFlyTicket>
    {
        public GameObject root;
        public SpriteRenderer iconImg;
        public AnimationCurve cure;
        public GameObject boomEffect;
        public GameObject tail;
        public float flyTime = 3;
        public float tailDelay = 2;

        public Vector3 midPosMul;
        public bool customMidPos;


        /// <summary>
        /// Per-layer settings indexed by ShowAs; an index past the end leaves the scale and offsets
        /// from this pooled object's previous use.
        /// </summary>
        public LayerFlySet[] layerFlySets = new LayerFlySet[3];
        public bool ignoreZ;

        [Serializable]
        public class LayerFlySet
        {
            public Vector3 startOffSet;
            public Vector3 endOffSet;
            public float scale = 1;
        }

        private bool _waitToReleased = false;
        private Vector3 _startOffSet;
        private Vector3 _endOffSet;

        void OnEnable()
        {
            if (boomEffect != null)
            {
                boomEffect.SetActive(false);
            }

            root.SetActive(true);
            tail.SetActive(true);
        }

        public void ShowAs(string bossName, int layerIndex)
        {
            if (layerIndex < layerFlySets.Length)
            {
                var set = layerFlySets[layerIndex];
                transform.localScale = Vector3.one * set.scale;
                _startOffSet = set.startOffSet;
                _endOffSet = set.endOffSet;
            }
            ShowAs(bossName);
        }

        public void ShowAs(string bossName)
        {
            var levelData = SingletonConfig<Season3BattleConfig>.instance.GetBossDataLevel(bossName);
            if (levelData != null)
            {
                iconImg.sprite = levelData.GetIcon();
            }
        }

        public void Fly(Vector3 toPos, Action onFinish = null)
        {
            _waitToReleased = true;
            gameObject.SetActive(true);
            StartCoroutine(DoFly(toPos, onFinish));

        }

        private IEnumerator DoFly(Vector3 toPos, Action onFinish)
        {
            Vector3 start = transform.position;
            Transform parent = this.transform.parent;

            // The path is tweened in local space with DOLocalPath, so both world points are
            // converted into the parent's space before the offsets are added.
            start = parent.InverseTransformPoint(start);
            toPos = parent.InverseTransformPoint(toPos);

            start += _startOffSet;
            toPos += _endOffSet;

            Vector3 midPos;
            Vector3[] paras;

            // With customMidPos the control point is placed along the line axis by axis: start
            // (0,0,0), toPos (10,4,0) and midPosMul (0.5,1,0) give (5,4,0).
            if (customMidPos)
            {
                Vector3 delta = toPos - start;
                midPos = start;
                midPos.x += delta.x * midPosMul.x;
                midPos.y += delta.y * midPosMul.y;
                midPos.z += delta.z * midPosMul.z;

            }
            else
            {
                // Otherwise the midpoint is pushed 10 to 30 percent of the distance along x, with
                // a random sign, and upward in y. For the same start and end the control point
                // lands at x 6 to 8 or 2 to 4, and y 2.4 to 3.2.
                midPos = (start + toPos) * 0.5f;

                Vector3 dis = toPos - start;
                float xOff = dis.x * UnityEngine.Random.Range(0.1f, 0.3f);
                float yOff = dis.y * UnityEngine.Random.Range(0.1f, 0.3f);

                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    midPos.x += xOff;
                }
                else
                {
                    midPos.x -= xOff;
                }
                midPos.y += yOff;
            }

            paras = new Vector3[3];
            // ignoreZ flattens the path onto the start's depth.
            if (ignoreZ)
            {
                midPos.z = start.z;
                toPos.z = start.z;
            }
            paras[0] = start;
            paras[1] = midPos;
            paras[2] = toPos;

            bool wait = true;

            transform.DOLocalPath(paras, flyTime, PathType.CatmullRom, PathMode.Full3D).SetEase(cure).OnComplete(() =>
                    {
                        wait = false;
                    }).UseCustomTimeScale();

            // Polls each frame until the tween's OnComplete clears wait.
            while (wait)
            {
                yield return null;
            }
            if (boomEffect != null)
            {
                boomEffect.SetActive(true);
                root.SetActive(false);
                // Realtime waits keep these delays independent of Time.timeScale.
                yield return new WaitForSecondsRealtime(tailDelay);
                tail.SetActive(false);
                yield return new WaitForSecondsRealtime(3);
            }
            else
            {
                yield return new WaitForSecondsRealtime(tailDelay);
                tail.SetActive(false);
            }
            // The flag is cleared before Release so that OnDisable does not destroy the object if
            // the release deactivates it.
            _waitToReleased = false;
            Release();
            onFinish?.Invoke();
        }

        void OnDisable()
        {
            if (_waitToReleased)
            {
                UnityEngine.Object.Destroy(gameObject);
            }
        }
    }
}
