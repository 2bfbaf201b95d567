/*
 * Places hint markers on the mining grid, converting grid coordinates to local positions through
 * the sibling S6MapGridCanvas. Dig tips and tool tips are cloned from hidden templates and
 * recycled through two pools. HidAllTips returns every live marker to its pool and hides the ore
 * effect and the canvas hint. ShowTip and ShowOreTip start from that cleared state, and the
 * tool-tip overloads add markers on top of one dig tip. ShowOreCountTip runs independently, with a
 * rise-then-fade tween that ignores the time scale.
 */
using CommonCode;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Season6
{
    public class S6NodeDigTipManager : MonoBehaviour
    {
        /// <summary>
        /// Dig tips currently shown; HidAllTips empties this list after pooling its entries.
        /// </summary>
        private List<S6NodeDigTip> _tips = new List<S6NodeDigTip>();

        /// <summary>
        /// Hidden dig tips ready for reuse, taken from the front.
        /// </summary>
        private List<S6NodeDigTip> _pool = new List<S6NodeDigTip>();

        public S6GridOreSelectEffect oreSelEffect;

        public S6NodeDigTip digTipPre;

        public GameObject toolTipPre;

        public GameObject toolOreCount;

        private S6MapGridCanvas _gridCanvas;

        /// <summary>
        /// Resolved lazily on first use, so the canvas component must sit on the same GameObject.
        /// </summary>
        private S6MapGridCanvas gridCanvas
        {
            get
            {
                if (_gridCanvas == null)
                {
                    _gridCanvas = GetComponent<S6MapGridCanvas>();
                }
                return _gridCanvas;
            }
        }

        /// <summary>
        /// Tool-tip markers currently shown, with _toolTipsPool holding hidden ones, mirroring the
        /// dig-tip pair.
        /// </summary>
        private List<GameObject> _toolTips = new List<GameObject>();

        private List<GameObject> _toolTipsPool = new List<GameObject>();
                
        /// <summary>
        /// The templates stay in the scene as clone sources, so they are hidden at start. Clones
        /// made from them start inactive and are activated only when shown.
        /// </summary>
        private void Start()
        {
            digTipPre.gameObject.SetActive(value: false);
            toolTipPre.SetActive(value: false);
            toolOreCount.SetActive(value: false);
            oreSelEffect.Hide();
        }

        /// <summary>
        /// When the pool is empty, a new clone is created under the template's parent, so all
        /// markers share one coordinate space.
        /// </summary>
        private S6NodeDigTip GetFromPool()
        {
            S6NodeDigTip result;
            if (_pool.Count > 0)
            {
                result = _pool[0];
                _pool.RemoveAt(0);
            }
            else
            {
                result = Instantiate(digTipPre, digTipPre.transform.parent);
            }
            return result;
        }

        private GameObject GetFromToolPool()
        {
            GameObject result;
            if (_toolTipsPool.Count > 0)
            {
                result = _toolTipsPool[0];
                _toolTipsPool.RemoveAt(0);
            }
            else
            {
                result = Instantiate(toolTipPre, toolTipPre.transform.parent);
            }
            return result;
        }

        /// <summary>
        /// The Contains check keeps a tip from entering the pool twice, which would otherwise let
        /// two later requests get the same object.
        /// </summary>
        private void ReleaseToPool(S6NodeDigTip tip)
        {
            if (!_pool.Contains(tip))
            {
                _pool.Add(tip);
                tip.gameObject.SetActive(false);
            }
        }

        private void ReleaseToolTipToPool(GameObject tip)
        {
            if (!_toolTipsPool.Contains(tip))
            {
                _toolTipsPool.Add(tip);
                tip.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Null entries are skipped so that destroyed markers do not break the loop. Both lists are
        /// cleared only after every item has been pooled.
        /// </summary>
        public void HidAllTips()
        {
            foreach (S6NodeDigTip item in _tips)
            {
                if (item != null)
                {
                    ReleaseToPool(item);
                }
            }

            foreach (var tt in _toolTips)
            {
                if (tt != null)
                {
                    ReleaseToolTipToPool(tt); ;
                }
            }

            _tips.Clear();
            _toolTips.Clear();

            oreSelEffect.Hide();
            S6Canvas.instance.HideHint();
        }

        /// <summary>
        /// Clears every existing marker first, so at most one dig tip is visible after this call.
        /// </summary>
        public void ShowTip(Vector2Int pos, bool valid, eS6MiningToolsType type = eS6MiningToolsType.hole)
        {
            HidAllTips();
            S6NodeDigTip fromPool = GetFromPool();
            Vector2 nodeLocalPos = gridCanvas.GetNodeLocalPos(pos);
            fromPool.transform.localPosition = nodeLocalPos;
            fromPool.ShowTip(valid, type);
            _tips.Add(fromPool);
        }

        /// <summary>
        /// Order matters: ShowTip clears all markers, then the tool markers are added. Reversing
        /// the calls would wipe the tool markers.
        /// </summary>
        public void ShowToolTip(Vector2Int pos, bool valid, eS6MiningToolsType type, Vector2Int[] toolTipPos = null)
        {
            ShowTip(pos, valid, type);
            ShowToolTip(valid, toolTipPos);
        }

        /// <summary>
        /// Nothing is added when valid is false or no positions are given. This overload does not
        /// clear, so calling it alone stacks on top of existing markers.
        /// </summary>
        public void ShowToolTip(bool valid, Vector2Int[] toolTipPos = null)
        {
            if (valid && toolTipPos != null)
            {
                for (int i = 0; i < toolTipPos.Length; i++)
                {
                    Vector2Int pos = toolTipPos[i];
                    GameObject fromPool = GetFromToolPool();
                    Vector2 nodeLocalPos = gridCanvas.GetNodeLocalPos(pos);
                    fromPool.transform.localPosition = nodeLocalPos;
                    _toolTips.Add(fromPool);
                    // Pooled and cloned tool tips are inactive, so each one must be switched on
                    // here.
                    fromPool.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Clears all markers and then shows only the ore selection effect; oreIndex is passed
        /// straight to the effect.
        /// </summary>
        public void ShowOreTip(Vector2Int pos, int oreIndex)
        {
            HidAllTips();
            Vector2 nodeLocalPos = gridCanvas.GetNodeLocalPos(pos);
            oreSelEffect.Show(nodeLocalPos, oreIndex);
        }

        /// <summary>
        /// Does not call HidAllTips, so the "+count" label can float over other markers. A second
        /// call restarts the animation on the same single object.
        /// </summary>
        public void ShowOreCountTip(Vector2Int pos, int oreCount)
        {
            Vector2 nodeLocalPos = gridCanvas.GetNodeLocalPos(pos);
            toolOreCount.transform.localPosition = nodeLocalPos;
            toolOreCount.SetActive(true);

            Text txt = toolOreCount.uiText("Text");

            txt.textSet("+"+oreCount.ToString());

            RectTransform txtRect = txt.transform as RectTransform;

            // Killing both tweens before resetting position and alpha stops an earlier sequence's
            // OnComplete from hiding the label partway through a new one.
            txt.DOKill();
            txtRect.DOKill();

            txtRect.anchoredPosition = Vector2.zero;
            var clr = txt.color;
            clr.a = 1;
            txt.color = clr;

            //顺便做个缓动
            txtRect.DOAnchorPos(new Vector2(0, 200), 0.5f).SetUpdate(true).OnComplete(() =>
            {
                clr.a = 0;
                txt.DOColor(clr, 0.5f).SetUpdate(true).OnComplete(() =>
                {
                    toolOreCount.SetActive(false);
                });
            });
        }
    }
}
