/*
 * Shows a fading arrow above the player that points at the season-7 level's rVsRole. It appears
 * while both roles are alive, the target is not stealthed, and the target is either beyond maxDis
 * on the ground plane or off screen. Update checks these conditions each frame and fades the
 * indicator in or out over 0.3 seconds. FollowPlayer places the root above the player, and
 * CalculateArrow turns and places the arrow. In any other level type the indicator stays
 * transparent.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using CommonCode;
using JalmeDex;
using DG.Tweening;

using Season2;

using Object = UnityEngine.Object;

namespace Season7
{
    //小红灯方向指示
    [Path("Canvas_S7/S7DirCanvas", true, true)]
    public class S7DirCanvas : AComCanvas<S7DirCanvas>
    {
        public CanvasGroup rootCG;
        public RectTransform arrow;

        public float yOffSet = 2f;
        public float maxDis = 15f;
        /// <summary>
        /// Half-axes of the ellipse the arrow sits on: a canvas direction of (0.6, 0.8) puts the
        /// arrow at (120, 80).
        /// </summary>
        public Vector2 arrowRadius = new Vector2(200, 100);

        bool _isShow = false;

        Camera _cam;
        Canvas _canvas;

        void Start()
        {
            _cam = Camera.main;
            _canvas = GetComponent<Canvas>();
            _canvas.worldCamera = Camera.main;
        }

        /// <summary>
        /// Also clears _instance, so the cached reference no longer points at the destroyed canvas.
        /// </summary>
        public static void DestroyInNotNull()
        {
            if (_instance != null)
            {
                GameObject.Destroy(_instance.gameObject);
                _instance = null;
            }
        }

        /// <summary>
        /// Starts hidden, and Update decides on the next frame whether to fade it in.
        /// </summary>
        public void Show()
        {
            gameObject.SetActive(true);
            _isShow = false;
            rootCG.alpha = 0;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            if (rootCG != null)
                rootCG.DOKill();
        }

        /// <summary>
        /// Projects the point yOffSet units above the player to the screen, converts it into the
        /// local space of rootCG's parent, and moves the root there.
        /// </summary>
        void FollowPlayer()
        {
            Vector3 offset = Game_Level.rwInst.rPlayer.transform.position;
            offset.y += yOffSet;
            Vector2 sPos = _cam.WorldToScreenPoint(offset);
            Vector2 uiPos;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(rootCG.transform.parent.GetComponent<RectTransform>(), sPos, _canvas.worldCamera, out uiPos);

            rootCG.transform.localPosition = uiPos;
        }

        /// <summary>
        /// The direction is measured on screen. The player and a point 0.5 world units toward the
        /// target are both projected into canvas space, so the arrow follows the camera's
        /// perspective. A straight-up direction of (0, 1) rotates the arrow 90 degrees from its
        /// right-pointing rest and places it at (0, 100) with the default radius.
        /// </summary>
        void CalculateArrow()
        {
            Game_Level_S7 level = (Game_Level_S7)Game_Level.rwInst;
            Vector3 pPos = Game_Level.rwInst.rPlayer.transform.position;
            Vector3 wdir = (level.rVsRole.transform.position - pPos);
            wdir.Normalize();
            Vector3 vPos = pPos + wdir * 0.5f;

            Vector3 wpPos = _cam.WorldToScreenPoint(pPos);
            Vector3 wvPos = _cam.WorldToScreenPoint(vPos);

            Vector2 uivPos,uipPos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rootCG.transform.parent.GetComponent<RectTransform>(), wvPos, _canvas.worldCamera,out uivPos);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rootCG.transform.parent.GetComponent<RectTransform>(), wpPos, _canvas.worldCamera,out uipPos);

            Vector2 dir = (uivPos - uipPos);
            dir.Normalize();

            Quaternion rot = Quaternion.FromToRotation(Vector2.right, dir);
            arrow.localRotation = rot;

            float x = dir.x * arrowRadius.x;
            float y = dir.y * arrowRadius.y;
            arrow.localPosition = new Vector3(x, y);
        }

        bool IsOutScreen()
        {
            Game_Level_S7 level = (Game_Level_S7)Game_Level.rwInst;

            Vector3 vPos = level.rVsRole.transform.position;
            Vector3 pPos = level.rPlayer.transform.position;
            Vector3 offset = pPos - vPos;

            // Compares squared XZ distance and ignores height. With maxDis 15 the threshold is
            // 225.
            if (offset.x * offset.x + offset.z * offset.z > maxDis * maxDis)
                return true;

            Vector3 op = _cam.WorldToScreenPoint(vPos);
            if(op.x < 0 || op.y < 0 || op.x > Screen.width || op.y > Screen.height)
                return true;

            return false;
        }

        private void Update()
        {
            if (Game_Level.rwInst == null || !(Game_Level.rwInst is Game_Level_S7))
            {
                _isShow = false;
                rootCG.alpha = 0;
                return;
            }

            Game_Level_S7 level = (Game_Level_S7)Game_Level.rwInst;
            if (_isShow)
            {
                // While shown, losing any condition starts a fade-out, and the position and arrow
                // are still updated this frame before fading.
                if (level.rPlayer == null || !level.rPlayer.rIsAlive ||
                    level.rVsRole == null || !level.rVsRole.rIsAlive || level.rVsRole.rwStealth || !IsOutScreen())
                {
                    if (level.rPlayer != null)
                        FollowPlayer();

                    _isShow = false;
                    rootCG.DOKill();
                    rootCG.DOFade(0, 0.3f);
                    if (level.rVsRole != null)
                        CalculateArrow();
                    return;
                }

                FollowPlayer();
                CalculateArrow();
            }
            else
            {
                if (level.rPlayer != null && level.rPlayer.rIsAlive &&
                    level.rVsRole != null && level.rVsRole.rIsAlive && !level.rVsRole.rwStealth && IsOutScreen())
                {
                    FollowPlayer();
                    CalculateArrow();
                    _isShow = true;
                    rootCG.DOKill();
                    rootCG.DOFade(1, 0.3f);
                }
            }
        }

    }

}
