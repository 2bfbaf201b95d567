/*
 * Shows an affix description as a pop over the player's head, then flies it along a curved path to
 * a fixed affix point and plays a hit effect there before destroying itself. CreatePop clones a
 * prefab that is loaded once, Show fills in the text, and the DoFly coroutine runs the sequence.
 * Its waits are in real time, so Time.timeScale does not stretch them.
 */
using System.Collections;
using DG.Tweening;
using Season2;
using SCompet;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace SCompet { 

public class SCEAffixPop : MonoBehaviour
    {
        private static SCEAffixPop _prefab = null;
        /// <summary>
        /// Loaded on first access and cached, so every later pop clones the same prefab.
        /// </summary>
        private static SCEAffixPop prefab
        {
            get
            {
                if (_prefab == null)
                {
                    _prefab = CommonCode.ResLoader.Load<SCEAffixPop>("Canvas_SCompet/SCEAffixPop");
                }

                return _prefab;
            }
        }

        public static SCEAffixPop CreatePop()
        {
            var pop = Instantiate(prefab);

            return pop;
        }

        public Text affixDesTxt;
        public RectTransform affixPoint;
        public RectTransform popRoot;
        public float flyTime = 0.4f;
        public float offsetY = 0.4f;
        public Vector2 offXRange = new Vector2(100, 300);
        public Animator ani;
        public GameObject hitEffect;
        
        /// <summary>
        /// Needs a Canvas on this object. Binding it to the main camera matches the camera DoFly
        /// uses to map the player's screen point into this rectangle.
        /// </summary>
        private void Awake()
        {
            var canvas = GetComponent<Canvas>();

            canvas.worldCamera = Camera.main;
        }

        public void Show(string desStr)
        {
            gameObject.SetActive(true);

            affixDesTxt.text = desStr;
            
            StartCoroutine(DoFly());
        }

        IEnumerator DoFly()
        {
            hitEffect.SetActive(false);
            popRoot.gameObject.SetActive(true);
            ani.Play("show");
            
            Game_Role player = Game_Level.rwInst.rPlayer;
            
            //算出局部坐标
            Vector3 startPos = Vector3.zero;
            // With no player, the pop starts at the canvas origin.
            if (player != null)
            {
                var tPos = player.transform.position;
                tPos.y += offsetY;
                //屏幕坐标
                var screenPos = Camera.main.WorldToScreenPoint(tPos);
                //UI坐标
                Vector2 localPos;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    transform as RectTransform,
                    screenPos, Camera.main, out localPos);
                startPos = localPos;
            }

            popRoot.localPosition = startPos;

            //算出终点坐标
            Vector3 toPos = affixPoint.localPosition;
            
            // The text stays readable for one real second, then gets 0.1 s for the hide animation
            // before it moves.
            yield return new WaitForSecondsRealtime(1f);
            
            ani.Play("hide");
            yield return new WaitForSecondsRealtime(0.1f);

            // 上抛路径
            var mid = (startPos + toPos) * 0.5f;
            // 围绕X轴的偏移量
            var aroundX = UnityEngine.Random.Range(offXRange.x, offXRange.y);
            // 随机左右
            if (UnityEngine.Random.Range(0, 2) == 1)
            {
                aroundX *= -1f;
            }

            // The curve's control point is the midpoint pushed sideways by a random amount.
            // Range(0,2) on ints returns 0 or 1, so left and right are equally likely. Example:
            // start (0,0), end (400,200), offset 150 flipped to -150 gives mid (50,100).
            mid.x += aroundX;

            var pos = new Vector3[3];
            pos[0] = startPos;
            pos[1] = mid;
            pos[2] = toPos;

            // Cleared by the tween's OnComplete; the loop below checks it once per frame until the
            // flight ends.
            bool wait = true;
            //飞过去
            popRoot.DOLocalPath(pos, flyTime, PathType.CatmullRom)
                .OnComplete(() => { wait = false; })
                .UseCustomTimeScale();

            while (wait)
            {
                yield return null;
            }

            popRoot.gameObject.SetActive(false);
            hitEffect.SetActive(true);
            
            //最后销毁
            yield return new WaitForSecondsRealtime(1f);

            // Destroys the whole pop, canvas included, one real second after the hit effect
            // appears.
            Destroy(gameObject);

            yield break;
        }
    }
}
