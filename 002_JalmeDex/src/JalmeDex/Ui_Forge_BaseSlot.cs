/*
 * An equipment slot in the forge UI that shows an icon, quality, level, rune images and per-slot
 * hint icons. It forwards every pointer, drag and drop event to the owning Ui_Forge in _ui,
 * passing itself so the forge knows which slot is involved. A click is the exception: while the
 * global Ui_Forge instance is in quick-access mode, it removes this slot's item through that
 * instance's RemoveSmelt instead. The slot's RectTransform is cached in Awake for callers that
 * position or hit-test slots.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using CommonCode;

namespace JalmeDex
{
    public class Ui_Forge_BaseSlot : MonoBehaviour, IPointerClickHandler, IDragHandler, IBeginDragHandler, IEndDragHandler, IDropHandler
    {
        public Ui_Forge _ui;
        public Image _icon;
        public Image _quality;
        public Text _lv;
        public Image _hintMax;
        public GameObject _placeHint;
        public GameObject _placeHintNone;
        public Image[] _runes;
        public Image[] _spHints; //塑炼之炉装备属性加成技能
        public GameObject _rebuildHint;  //重塑之锤精通属性
        public Text _addPower;  //重塑之锤-战力加成
        /// <summary>
        /// Caller-owned payload attached to the slot; this class never reads it.
        /// </summary>
        public object _userData;
        public GameObject _fxLegendQualiay;  //传说品质特效
        public GameObject _fxLegendQualiayEx;

        RectTransform _rectTrans;

        void Awake()
        {
            // Keeps sprites of any shape from stretching inside the icon rect.
            _icon.preserveAspect = true;

            // Null if the slot is not on a RectTransform; rRectTrans then returns null.
            _rectTrans = transform as RectTransform;
        }

        public RectTransform rRectTrans
        { get { return _rectTrans; } }

        /// <summary>
        /// Clears the sprite and hides every hint image, resetting all slots in _spHints.
        /// </summary>
        public void hideSpHint()
        {
            foreach (var i in _spHints)
            {
                i.sprite = null;
                i.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Ignores an out-of-range id. A null icon hides that hint; otherwise the hint is shown and
        /// resized to the sprite's native size.
        /// </summary>
        public void showSpHint(int id, Sprite icon)
        {
            if (id < 0 || id >= _spHints.Length)
                return;

            _spHints[id].sprite = icon;
            if (icon == null)
                _spHints[id].gameObject.SetActive(false);
            else
            {
                _spHints[id].gameObject.SetActive(true);            
                _spHints[id].SetNativeSize();
            }
        }

        /// <summary>
        /// hasInst is checked first so Inst is only read when a global forge exists.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            //快速删除模式下，点击直接移除该装备
            if (Glb<Ui_Forge>.hasInst && Glb<Ui_Forge>.Inst.rQuickAccess)
            {
                Glb<Ui_Forge>.Inst.RemoveSmelt(this);
            }
            else
            {
                _ui.OnPointerClick(eventData, this);
            }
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
    }

}
