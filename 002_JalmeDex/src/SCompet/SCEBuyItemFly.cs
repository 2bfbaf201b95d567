/*
 * Plays a bought item's icon flying from above the player into the bag button. CreateFly clones a
 * prefab loaded once, and Show sets the sprite at its native size and starts DoFly. DoFly places
 * the icon over the player, holds it for one real second, and tweens it along a three-point curve
 * to bagPoint. It then swaps the icon for a hit effect and destroys the object a second later.
 */
using System.Collections;
using DG.Tweening;
using Season2;
using SCompet;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace SCompet { 

public class SCEBuyItemFly : MonoBehaviour
    {
        private static SCEBuyItemFly _prefab = null;
        /// <summary>
        /// Cached after the first load, so later flies reuse it.
        /// </summary>
        private static SCEBuyItemFly prefab
        {
            get
            {
                if (_prefab == null)
                {
                    _prefab = CommonCode.ResLoader.Load<SCEBuyItemFly>("Canvas_SCompet/SCEBuyItemFly");
                }

                return _prefab;
            }
        }

        public static SCEBuyItemFly CreateFly()
        {
            var pop = Instantiate(prefab);

            return pop;
        }

        public Image iconImg;
        public RectTransform bagPoint;
        public RectTransform popRoot;
        public float flyTime = 0.4f;
        public Vector2 offXRange = new Vector2(100, 300);
        public Animator ani;
        public GameObject hitEffect;
        
        /// <summary>
        /// A Canvas must sit on this object. It is tied to the main camera, the same camera used
        /// below for the screen-to-local conversion.
        /// </summary>
        private void Awake()
        {
            var canvas = GetComponent<Canvas>();

            canvas.worldCamera = Camera.main;
        }

        public void Show(Sprite icon)
        {
            gameObject.SetActive(true);
            
            iconImg.sprite = icon;
            iconImg.SetNativeSize();
            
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
            // Without a player, the flight starts from the canvas origin.
            if (player != null)
            {
                var tPos = player.transform.position;
                // Fixed lift of 3 world units, so the icon appears above the player rather than at
                // its feet.
                tPos.y += 3f;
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
            Vector3 toPos = bagPoint.localPosition;
            
            //稍等1秒，然后飞走
            yield return new WaitForSecondsRealtime(1f);

            // 上抛路径
            var mid = (startPos + toPos) * 0.5f;
            // 围绕X轴的偏移量
            var aroundX = UnityEngine.Random.Range(offXRange.x, offXRange.y);
            // 随机左右
            if (UnityEngine.Random.Range(0, 2) == 1)
            {
                aroundX *= -1f;
            }

            // Midpoint of start and bag, shifted left or right at random by between offXRange.x
            // and offXRange.y. Example: start (0,0), bag (-300,400), offset +200 gives control
            // point (50,200).
            mid.x += aroundX;

            var pos = new Vector3[3];
            pos[0] = startPos;
            pos[1] = mid;
            pos[2] = toPos;

            // Set false by the tween's OnComplete. The coroutine polls it every frame, so the hit
            // effect waits for the flight to finish.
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

            // Removes the whole instance, one real second after impact.
            Destroy(gameObject);

            yield break;
        }
    }
}
