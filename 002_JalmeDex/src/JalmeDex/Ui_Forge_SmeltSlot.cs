/*
 * One slot of the forge smelting UI. It holds references to the slot's icon, quality, level, hint,
 * rune and effect visuals, and sends every pointer click, drag and drop to its Ui_Forge owner,
 * passing itself so the owner can tell which slot fired. _userData is an untyped payload, and
 * _index is hidden from the inspector. In quick-access mode a click removes the slot through the
 * global Ui_Forge instance and is not forwarded.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using JalmeDex;
using CommonCode;

namespace JalmeDex
{
    public class Ui_Forge_SmeltSlot : MonoBehaviour, IPointerClickHandler, IDragHandler, IBeginDragHandler, IEndDragHandler, IDropHandler
    {
        public Ui_Forge _ui;
        public Image _icon;
        public Image _quality;
        public Text _lv;
        public Image _hintMax;
        public Image _hintMat;
        public GameObject _blank;
        public GameObject _placeHint;
        public GameObject _placeHintNone;
        public GameObject _upQualityHint;
        public Image[] _runes;
        public Image[] _spHints;
        public GameObject _rebuildHint;
        public Text _addPower;
        public object _userData;
        
        public GameObject _fxLegendQualiay;
        public GameObject _fxLegendQualiayEx;
        
        [HideInInspector]
        public int _index;
        
        private void Awake()
        {
            // Keeps the icon sprite's proportions when it is fitted into the image rect.
            _icon.preserveAspect = true;
            // The quality-upgrade hint starts hidden each time the slot is created.
            _upQualityHint.gameObject.SetActive(false);
        }

        public RectTransform rRectTrans { get { return transform as RectTransform; } }

        /// <summary>
        /// Clears the sprite as well as hiding the image, so a stale icon cannot reappear when the
        /// image is re-enabled.
        /// </summary>
        public void hideSpHint()
        {
            foreach (var spHint in _spHints)
            {
                spHint.sprite = null;
                spHint.gameObject.SetActive(false);
            } 
        }
        
        /// <summary>
        /// An out-of-range id is ignored. A null icon clears and hides that hint. Otherwise the
        /// hint is shown and resized to the sprite's native pixel size.
        /// </summary>
        public void showSpHint(int id, Sprite icon)
        {
            if (id < 0 || id >= _spHints.Length)
            {
                return;
            }

            _spHints[id].sprite = icon;
            if (icon == null)
            {
                _spHints[id].gameObject.SetActive(false);
                return;
            }

            _spHints[id].gameObject.SetActive(true);
            _spHints[id].SetNativeSize();
        }
        
        #region 打造UI拖拽
        public void OnPointerClick(PointerEventData eventData)
        {
            // Quick access is checked on the global Ui_Forge instance, and the removal goes
            // through that instance, not through _ui.
            if (Glb<Ui_Forge>.hasInst && Glb<Ui_Forge>.Inst.rQuickAccess)
            {
                Glb<Ui_Forge>.Inst.RemoveSmelt(this);
                
                return;
            }
            _ui.OnPointerClick(eventData, this);
        }
        public void OnDrop(PointerEventData eventData)
        {
            _ui.OnDrop(eventData, this);
        }
        public void OnDrag(PointerEventData eventData)
        {
            _ui.OnDrag(eventData, this);
        }
        public void OnBeginDrag(PointerEventData eventData)
        {
            _ui.OnBeginDrag(eventData, this);
        }
        public void OnEndDrag(PointerEventData eventData)
        {
            _ui.OnEndDrag(eventData, this);
        }
        #endregion
    }
}
