/*
 * Keeps a tiling wall and a column of depth labels lined up with a scrolling, scaled grid root,
 * and cross-fades the wall sprite between two Image layers when asked. Because of ExecuteAlways,
 * Update runs Refresh every frame in the editor as well. Refresh copies gridRoot's y and scale
 * onto this transform, shifts the ground tile by whole heights, and places the labels in
 * deptShows. Those labels are built by CalDepthShows, which OnEnable calls only in play mode or
 * when test is set.
 */
using DG.Tweening;
using Season2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Season6
{
    [ExecuteAlways]
    public class S6DepthWallUI : UnityEngine.MonoBehaviour
    {
        public float groundHeight = 1000;
        public Vector2 depthShowOffSet;
        public float nodeSize = 130;
        public int showFloorCount = 10;
        public Image wallSr1, wallSr2;
        public RectTransform ground;
        public Transform gridRoot;
        public S6WallDepthShow depthShowPre;
        public bool test;
        public List<S6WallDepthShow> deptShows = new List<S6WallDepthShow>();
        Image _nowShowWall;
        void Start()
        {
            // With no wall chosen yet, wallSr1 is left hidden but at full alpha.
            if (_nowShowWall == null)
            {
                wallSr1.gameObject.SetActive(true);
                wallSr1.gameObject.SetActive(false);
                var col = wallSr1.color;
                col.a = 1;
                wallSr1.color = col;
            }
        }
        /// <summary>
        /// The first call treats wallSr1 as the current wall, so the new sprite goes onto wallSr2.
        /// Later calls alternate between the two. A null sprite, or the sprite already shown,
        /// changes nothing.
        /// </summary>
        public void ChangeWall(Sprite sprite)
        {
            if (sprite == null)
            {
                return;
            }
            if (_nowShowWall != null && _nowShowWall.sprite == sprite)
            {
                return;
            }
            if (_nowShowWall == null)
            {
                _nowShowWall = wallSr1;
            }
            var nextWall = wallSr2;
            if (_nowShowWall == wallSr2)
            {
                nextWall = wallSr1;
            }
            _nowShowWall.gameObject.SetActive(true);
            nextWall.gameObject.SetActive(true);
            // Killing fades left over from an earlier change stops their fade-out OnComplete from
            // running, so it cannot later deactivate an image that is now being faded in.
            _nowShowWall.DOKill();
            nextWall.DOKill();
            nextWall.sprite = sprite;
            var col = nextWall.color;
            // The incoming image starts fully transparent and fades in over the same 0.3 seconds
            // the outgoing one takes to fade out.
            col.a = 0;
            nextWall.color = col;
            nextWall.DOFade(1, 0.3f).UseCustomTimeScale();
            FadeToHide(_nowShowWall);
            _nowShowWall = nextWall;
        }
        /// <summary>
        /// Fades the image out over 0.3 seconds on the custom time scale, then deactivates it.
        /// </summary>
        void FadeToHide(Image img)
        {
            img.DOFade(0, 0.3f).OnComplete(() =>
            {
                img.gameObject.SetActive(false);
            }).UseCustomTimeScale();
        }
        /// <summary>
        /// Rebuilds the labels: every S6WallDepthShow child other than the template is removed, the
        /// template is hidden, and showFloorCount active copies are made beside it.
        /// </summary>
        void CalDepthShows()
        {
            if (depthShowPre == null)
            {
                return;
            }
            foreach (var item in GetComponentsInChildren<S6WallDepthShow>())
            {
                if (item != depthShowPre)
                {
                    // Outside play mode, Destroy cannot be used, so DestroyImmediate is used
                    // there.
                    if (!Application.isPlaying)
                    {
                        GameObject.DestroyImmediate(item.gameObject);
                    }
                    else
                    {
                        GameObject.Destroy(item.gameObject);
                    }
                }
            }
            deptShows.Clear();
            depthShowPre.gameObject.SetActive(false);
            for (int i = 0; i < showFloorCount; i++)
            {
                var show = UnityEngine.Object.Instantiate(depthShowPre, depthShowPre.transform.parent);
                deptShows.Add(show);
                show.gameObject.SetActive(true);
            }
        }
        void OnEnable()
        {
            if (test || Application.isPlaying)
            {
                CalDepthShows();
            }
        }
        void Refresh()
        {
            if (gridRoot == null || ground == null)
            {
                return;
            }
            float scale = gridRoot.localScale.x;
            Vector3 rootPos = gridRoot.localPosition;
            Vector3 groundPos = transform.localPosition;
            groundPos.y = rootPos.y;
            transform.localPosition = groundPos;
            transform.localScale = Vector3.one * scale;
            float height = groundHeight;
            // Example: y 2300, scale 1, height 1000 gives Floor(1.8) = 1, so ground sits at local
            // y -1000. The tile moves only in whole heights as the root scrolls.
            float from = -Mathf.FloorToInt((((groundPos.y) / scale) - height * 0.5f) / height) * height;
            ground.localPosition = new Vector3(0, from, 0);
            // Example: y 2300, scale 1, nodeSize 130, showFloorCount 10 gives (int)17.69 - 5 = 12,
            // so the labels show rows 12 to 21. The int cast truncates toward zero.
            var baseIndex = (int)(groundPos.y / scale / nodeSize) - showFloorCount / 2;
            int rolePosY = 0;
            // Outside play mode rolePosY stays 0, so the label for row 0 is the highlighted one.
            if (Application.isPlaying)
            {
                rolePosY = S6Data.Data.floorData.roleNodePos.y;
            }
            for (int i = 0; i < deptShows.Count; i++)
            {
                var depItem = deptShows[i];
                if (depItem != null)
                {
                    var index = i + baseIndex;

                    if (rolePosY == index)
                    {
                        depItem.Show(index, true);
                    }
                    else
                    {
                        depItem.Show(index, false);
                    }
                    // Each label sits nodeSize lower per row. For example, row 12 is at y -1560
                    // plus depthShowOffSet.y.
                    Vector3 newPos = new Vector3(depthShowOffSet.x, -index * nodeSize + depthShowOffSet.y, 0);
                    depItem.transform.localPosition = newPos;
                }
            }
        }

        void Update()
        {
            Refresh();
        }
    }
}
