/*
 * Draws one grid cell from its code in S6Data floor data, choosing a sprite, material, color,
 * sorting order and depth. It also turns pointer input into clicks or drags for the owning canvas.
 * Init sets the cell position and draws it. Later Refresh calls redraw only when the code has
 * changed, unless forced. gridCanvas must be assigned before any pointer event arrives, and ani
 * must be assigned before Start and Shake.
 */
using CommonCode;
using DG.Tweening;
using Season2;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season6
{
    public class S6GridNodeUI : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        [System.NonSerialized]
        public S6MapGridCanvas gridCanvas;
        public SpriteRenderer bgIcon;
        public Material normalMat, oreMat, pitMat;
        public Vector2Int orderRange = new Vector2Int(3, 7);
        public Vector2 bgZRange = new Vector2(0, 100);
        public Animator ani;
        public List<string> weakShakeClips = new List<string>();
        public List<string> strongShakeClips = new List<string>();

        Vector2Int _pos;
        bool _hasDown;
        public Vector2Int pos { get { return _pos; } }

        /// <summary>
        /// Starts at -1000 so the first Refresh draws, unless the cell code itself is -1000.
        /// </summary>
        int _nowCode = -1000;


        private void Start()
        {
            // The Animator stays off while the cell is at rest and is switched on only by Shake.
            ani.enabled = false;
        }

        public void SetSize(Vector2 size)
        {
            ((RectTransform)transform).sizeDelta = size;
        }

        public void Init(Vector2Int pos)
        {
            _pos = pos;
            Refresh();
        }
        /// <summary>
        /// A cell whose icon is hidden does not shake. Otherwise a clip is picked with Ex.randGet
        /// from the strong or weak list. After time real seconds the Animator is turned off again.
        /// </summary>
        public void Shake(bool strong, float time)
        {
            if (!bgIcon.gameObject.activeSelf)
            {
                return;
            }
            List<string> clis;
            if (strong)
            {
                clis = strongShakeClips;
            }
            else
            {
                clis = weakShakeClips;
            }
            var cli = Ex.randGet(clis);
            ani.enabled = true;
            ani.Play(cli);
            StopAllCoroutines();
            StartCoroutine(WaitShake(time));
        }
        IEnumerator WaitShake(float time)
        {
            yield return new WaitForSecondsRealtime(time);
            ani.enabled = false;
            // Moves the animated transform back to its rest position after the shake.
            ani.transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// The code is split by S6NodeCode.ParseNodeCode. Item indexes 11 to 14 select ore icons 0
        /// to 3 with oreMat. Item 1 has no icon. Any other item uses area 0 for a space icon tinted
        /// with a floor color, or area n for an icon from pit area n - 1 with pitMat.
        /// </summary>
        public void Refresh(bool force = false)
        {
            int dataCode = S6Data.Data.floorData[_pos];
            if (!force && _nowCode == dataCode)
            {
                return;
            }
            _nowCode = dataCode;

            Sprite _bg = null;
            Color col = Color.white;
            var flClo = SingletonConfig<S6ResConfig>.instance.GetFloorColorSet(_pos.y);
            S6NodeCode.ParseNodeCode(dataCode, out var areaIndex, out int itemIndex);
            Material mt = normalMat;
            bool isOre = false;
            switch (itemIndex)
            {
                case 11:
                    _bg = SingletonConfig<S6ResConfig>.instance.gridOreIcons[0];
                    mt = oreMat;
                    isOre = true;
                    break;
                case 12:
                    _bg = SingletonConfig<S6ResConfig>.instance.gridOreIcons[1];
                    mt = oreMat;
                    isOre = true;
                    break;
                case 13:
                    _bg = SingletonConfig<S6ResConfig>.instance.gridOreIcons[2];
                    mt = oreMat;
                    isOre = true;
                    break;
                case 14:
                    _bg = SingletonConfig<S6ResConfig>.instance.gridOreIcons[3];
                    mt = oreMat;
                    isOre = true;
                    break;
                case 1:
                    break;
                default:
                    if (areaIndex == 0)
                    {
                        _bg = Ex.randGet(SingletonConfig<S6ResConfig>.instance.spaceNodeIcons);
                        col = Ex.randGet(flClo.comColors);
                    }
                    else
                    {
                        mt = pitMat;
                        int pitAreaIndex = areaIndex - 1;
                        _bg = Ex.randGet(SingletonConfig<S6ResConfig>.instance.GetPitArea(pitAreaIndex).icons);
                    }
                    break;
            }
            // With no sprite the icon is hidden, and the method returns before sorting and depth
            // are set.
            if (_bg == null)
            {
                bgIcon.gameObject.SetActive(false);
                return;
            }

            bgIcon.material = mt;
            bgIcon.sprite = _bg;
            bgIcon.color = col;
            bgIcon.gameObject.SetActive(true);

            // The int form of Random.Range excludes its upper bound, so the default (3, 7) gives
            // orders 3 to 6. Ore always gets the lowest order and a z just past the range, such as
            // 100.1. Values are drawn again on each redraw, so a forced refresh can change them.
            int order = Random.Range(orderRange.x, orderRange.y);
            float z = Random.Range(bgZRange.x, bgZRange.y);
            if (isOre)
            {
                order = orderRange.x;
                z = bgZRange.y + 0.1f;
            }
            bgIcon.sortingOrder = order;
            bgIcon.transform.localPosition = new Vector3(0, 0, z);
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            _hasDown = true;
        }

        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            // A click counts only when the press began on this cell and no drag has happened
            // since.
            if (_hasDown)
            {
                _hasDown = false;
                gridCanvas.OnClickNode(this);
            }
        }

        /// <summary>
        /// Dragging cancels the pending click and passes the drag to the canvas.
        /// </summary>
        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            _hasDown = false;
            gridCanvas.OnDrag(eventData);
        }
    }
}
