/*
 * Draws one tile in the skill reorder panel. Show binds an EquipCustomData and hides the empty
 * placeholder; when the entry has no skill it also hides the quality frame and icon. The frame
 * sprite is chosen by the skill's item quality. Drag events are forwarded to the owning panel only
 * while the placeholder is hidden, so a tile that Show never bound cannot be dragged.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Battle_Skills_CustomView_Item : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        [SerializeField] Ui_Battle_Skills_CustomView _root;
        public Image _emptyItem;
        public Image _quality;
        public Image _icon;
        /// <summary>
        /// The tile's fixed position in the panel; the panel uses it to index its ordered data
        /// list.
        /// </summary>
        public int _index;

        [HideInInspector]
        public EquipCustomData _data;

        public void Show(EquipCustomData data)
        {
            _data = data;
            _emptyItem.gameObject.SetActive(false);
            _icon.gameObject.SetActive(true);
            _quality.gameObject.SetActive(true);

            if (_data.skill == null)
            {
                _quality.gameObject.SetActive(false);
                _icon.gameObject.SetActive(false);
                return;
            }

            _quality.sprite = Vals.Inst._equipFrame[_data.skill.rwFromItemQuality];
            _icon.sprite = _data.skill.rtIcon;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (_emptyItem.gameObject.activeSelf)
            {
                return;
            }

            _root.OnDrag(this, eventData);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (_emptyItem.gameObject.activeSelf)
            {
                return;
            }
            _root.OnBeginDrag(this, eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (_emptyItem.gameObject.activeSelf)
            {
                return;
            }
            _root.OnEndDrag(this, eventData);
        }
    }
}
