/*
 * Spawns a flying marker at a world position that travels along a curved path to the battle UI's
 * bar point, then triggers the UI's boom effect. The static PlayEffectAtPos loads one prefab,
 * reuses it, creates a copy and calls Fly. DoFly re-parents the copy under the bar point and
 * tweens flyRoot. A static end time shared by all copies spaces out their arrivals, and _hasDie
 * makes OnDisable and DelayHide destroy the object only once.
 */
using System.Collections;
using CommonCode;
using DG.Tweening;
using Season2;
using UnityEngine;

namespace Season4
{
    public class TempleMonDieFlyEffect : MonoBehaviour
    {
        private static TempleMonDieFlyEffect _prefab;
        private static TempleMonDieFlyEffect prefab
        {
            get
            {
                if (_prefab == null)
                {
                    _prefab = ResLoader.Load<TempleMonDieFlyEffect>("Effects_S4/TempleMonDieFlyEffect");
                }

                return _prefab;
            }
        }

        public static void PlayEffectAtPos(Vector3 pos)
        {
            // If the prefab fails to load, the call does nothing and the load is tried again next
            // time.
            if (prefab == null)
            {
                return;
            }

            var effect = Instantiate(prefab);
            effect.transform.position = pos;
            effect.gameObject.SetActive(true);
            effect.Fly();
        }
        
        public Transform flyRoot;
        public Vector2 offXRange = new Vector2(300, 600);

        private static float _lastEndTime = -1;
        private bool _hasDie;

        void OnDisable()
        {
            if (_hasDie)
            {
                return;
            }

            _hasDie = true;
            transform.DOKill();
            flyRoot.DOKill();
            if (this != null)
            {
                Destroy(gameObject);
            }
        }
        
        public void Fly()
        {
            // Without an active battle UI there is no target, so the copy is destroyed at once.
            if (S4BattleUI.IsNullInstance() || !S4BattleUI.instance.gameObject.activeInHierarchy)
            {
                Destroy(gameObject);
                return;
            }
            StartCoroutine(DoFly());
        }
        
        IEnumerator DoFly()
        {
            flyRoot.gameObject.SetActive(true);
            flyRoot.localPosition = Vector3.zero;
            var parent = S4BattleUI.instance.barPoint.transform as RectTransform;
            transform.SetParent(parent);
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
            var nowPos = transform.position;
            // The world position goes through the main camera to screen space, then into the bar
            // point's rect using the canvas camera, so the effect starts where it was seen.
            var camPoint = UnityEngine.Camera.main.WorldToScreenPoint(nowPos);
            var localPoint = Vector2.zero;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(parent,camPoint,S4BattleUI.instance.canvas.worldCamera,out localPoint);
            transform.localPosition = localPoint;
            
            var endPosWorld = S4BattleUI.instance.barPoint.position;
            var endPosLocal = transform.InverseTransformPoint(endPosWorld);
            endPosLocal.z = 0;

            var startPos = Vector3.zero;
            var centerPos = (startPos + endPosLocal) * 0.5f;
            var offX = Random.Range(offXRange.x, offXRange.y);
            // Random.Range with int arguments excludes the upper bound, so this is an even choice
            // between bending the path left or right.
            if(Random.Range(0,2) == 1)
            {
                offX *= -1;
            }
            centerPos.x += offX;
            var path = new [] { startPos, centerPos, endPosLocal };
            var now = Time.time;
            var delay = 1f; //怪死亡后至少要延迟1秒
            // Each flight lands at least one second from now and 0.1 s after the previous one. For
            // example, three copies spawned at t=10 land at 11, 11.1 and 11.2, with durations of
            // 1, 1.1 and 1.2.
            var endTime = Mathf.Max(now + delay, _lastEndTime + 0.1f);
            _lastEndTime = endTime;
            var dura = endTime - Time.time;
            flyRoot.DOLocalPath(path, dura, PathType.CatmullRom, PathMode.Full3D).OnComplete(()=>
            {
                PlayHitEffect();
                return;
            });
            yield return null;
        }

        private void PlayHitEffect()
        {
            flyRoot.gameObject.SetActive(false);
            Invoke(nameof(DelayHide),2f);
            if (!AComCanvas<S4BattleUI>.IsNullInstance())
            {
                AComCanvas<S4BattleUI>.instance.PlayFlyToBoomEffect();
            }
        }

        void DelayHide()
        {
            if (_hasDie)
            {
                return;
            }
            _hasDie = true;
            Destroy(gameObject);
        }
    }
}
