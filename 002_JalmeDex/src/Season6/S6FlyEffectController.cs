/*
 * Plays a burst of reward icons flying from fromP to toP and reports a running total as they land.
 * SetOre picks the prefab and effects for one ore type. Fly then clears the clones from the last
 * run and starts DoFly, which spawns flyCount clones at random intervals, each on a three-point
 * path with random jitter. Each arrival adds its share of the value and passes the clamped total
 * to the callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Season6
{

    public class S6FlyEffectController : MonoBehaviour
    {
        /// <summary>
        /// The three arrays are indexed by ore number; SetOre copies one entry into effectPre,
        /// startEffect and oneHitEffect.
        /// </summary>
        public GameObject[] startEffects = new GameObject[4];
        public GameObject[] oneHitEffects = new GameObject[4];
        public S6FlyEffect[] effectPres = new S6FlyEffect[4];
        public S6FlyEffect effectPre;
        public GameObject startEffect;
        public GameObject oneHitEffect;
        public Transform fromP;
        public Transform toP;
        public Vector2 fromPOffset;
        public Vector2 toPOffSet;
        public Vector2 midOffSetMin;
        public Vector2 midOffSetMax;
        public float flyTime = 1;
        public Vector2 flyInterval;
        public int flyCount = 5;
        public AnimationCurve pathCure;
        public AnimationCurve scaleCure;

        /// <summary>
        /// This holds the clones from the current run; they stay in the scene until the next Fly
        /// destroys them.
        /// </summary>
        List<S6FlyEffect> _list = new List<S6FlyEffect>();

        private void Awake()
        {
            // The templates are hidden here, so clones copied from them start inactive and DoFly
            // enables each one explicitly.
            effectPre.gameObject.SetActive(false);
            startEffect.SetActive(false);
            oneHitEffect.SetActive(false);

            foreach (var obj in effectPres)
            {
                obj.gameObject.SetActive(false);
            }
            foreach(var obj in startEffects)
            {
                if(obj!=null)
                {
                    obj.SetActive(false);
                }
            }
            foreach (var obj in oneHitEffects)
            {
                if (obj != null)
                {
                    obj.SetActive(false);
                }
            }
        }

        public void SetOre(int oreIndex)
        {
            effectPre = effectPres[oreIndex];
            startEffect = startEffects[oreIndex];
            oneHitEffect= oneHitEffects[oreIndex];
        }

        public void Fly()
        {
            Fly(100, null);
        }

        /// <summary>
        /// 飞动画
        /// </summary>
        /// <param name="value"></param>OnFlyArrive时回调的值描述
        /// <param name="onFlyArrive"></param>单个动画成功时的回调检测
        public void Fly(int value, Action<int> onFlyArrive)
        {
            foreach(var obj in _list)
            {
                // Unity's null check skips clones that were already destroyed elsewhere.
                if(obj!=null)
                {
                    Destroy(obj.gameObject);
                }
            }
            _list.Clear();
            // Stopping coroutines ends any spawning still in progress, so an older run stops
            // adding icons.
            StopAllCoroutines();
            StartCoroutine(DoFly(value, onFlyArrive));
        }

        Vector3 GetFromPoint()
        {
            var p = fromP.position;
            // Points are in the local space of the prefab's parent, where the clones are placed,
            // so they feed localPosition and the local path directly.
            p = effectPre.transform.parent.InverseTransformPoint(p);
            p.x += UnityEngine.Random.Range(-fromPOffset.x, fromPOffset.x);
            p.y += UnityEngine.Random.Range(-fromPOffset.y, fromPOffset.y);
            p.z = 0;
            return p;
        }

        Vector3 GetToPoint()
        {
            var p = toP.position;
            p = effectPre.transform.parent.InverseTransformPoint(p);
            p.x += UnityEngine.Random.Range(-toPOffSet.x, toPOffSet.x);
            p.y += UnityEngine.Random.Range(-toPOffSet.y, toPOffSet.y);
            p.z = 0;
            return p;
        }

        Vector3 GetMidPoint(Vector3 midP)
        {
            var p = midP;
            // Unlike the end points, the midpoint offset is not symmetric: it lies between
            // midOffSetMin and midOffSetMax, which bends each arc one way.
            p.x += UnityEngine.Random.Range(midOffSetMin.x, midOffSetMax.x);
            p.y += UnityEngine.Random.Range(midOffSetMin.y, midOffSetMax.y);
            p.z = 0;
            return p;
        }
        IEnumerator DoFly(int value, Action<int> onFlyArrive)
        {
            if(startEffect!=null)
            {
                startEffect.SetActive(false);
                startEffect.SetActive(true);
            }
            if (oneHitEffect != null)
            {
                oneHitEffect.SetActive(false);
            }

            int nowValue = 0;
            int totalValue = value;
            yield return null;

            // Example: a value of 42 with flyCount 5 gives 8 per icon with 2 left over, which the
            // last index adds, for 8*4+10 = 42. With a value of 3 and flyCount 5, each icon adds 1
            // and the clamp holds the total at 3.
            int perValue = value / flyCount;
            int leftValue = value - perValue * flyCount;
            if (value < flyCount)
            {
                perValue = 1;
                leftValue = 0;
            }
            for (int i = 0; i < flyCount; i++)
            {
                var effect = GameObject.Instantiate(effectPre, effectPre.transform.parent);
                _list.Add(effect);
                effect.pathCure = pathCure;
                effect.scaleCure = scaleCure;
                effect.flyTime = flyTime;
                var fromPos = GetFromPoint();
                var toPos = GetToPoint();
                var midP = (fromPos + toPos) * 0.5f;
                midP = GetMidPoint(midP);
                effect.path.Clear();
                effect.path.Add(fromPos);
                effect.path.Add(midP);
                effect.path.Add(toPos);
                effect.transform.localPosition = fromPos;
                effect.gameObject.SetActive(false);
                effect.gameObject.SetActive(true);
                effect.onComplete = null;
                effect.index = i;
                effect.onComplete = (obj) =>
                 {
                     // The index 0 arrival places oneHitEffect at toP, in the space of
                     // oneHitEffect's own parent.
                     if (obj.index == 0 && oneHitEffect != null)
                     {
                         var p = toP.position;
                         p = oneHitEffect.transform.parent.InverseTransformPoint(p);
                         oneHitEffect.transform.localPosition = p;
                         oneHitEffect.SetActive(true);
                     }
                     if (obj.index == flyCount - 1)
                     {
                         // The remainder goes to the last index, whenever that icon lands.
                         nowValue += perValue + leftValue;
                     }
                     else
                     {
                         nowValue += perValue;
                     }
                     // nowValue is shared by every clone's closure, so it sums the arrivals across
                     // the run.
                     nowValue = Mathf.Min(nowValue, totalValue);
                     onFlyArrive?.Invoke(nowValue);
                 };
                effect.Fly();
                // Realtime waits ignore Time.timeScale; a zero or negative draw launches the next
                // icon in the same frame.
                float wait = UnityEngine.Random.Range(flyInterval.x, flyInterval.y);
                if (wait > 0)
                {
                    yield return new WaitForSecondsRealtime(wait);
                }
            }
            yield break;
        }

        private void OnDrawGizmosSelected()
        {
            float lscale = transform.lossyScale.x;
            if (fromP != null)
            {
                // The gizmo boxes show the random start and end areas; their full size is twice
                // the offset, scaled by lossyScale.x.
                Gizmos.DrawWireCube(fromP.position, (Vector3)(fromPOffset * 2 * lscale));
            }
            if (toP != null)
            {
                Gizmos.DrawWireCube(toP.position, (Vector3)(toPOffSet * 2 * lscale));
            }
        }
    }
}
