/*
 * Drives one equipment slot in the equip-change screen. Pointer click, drag and drop events go to
 * the owning Ui_EquipChange together with this slot, so the event logic lives in one place. The
 * slot also shows special hint icons and plays a shake animation on request. Dropping a rune on it
 * opens the equipment description by simulating a click. One frame later it hands the rune to the
 * first empty rune slot of that description.
 */
using CommonCode;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalmeDex
{
    /// <summary>
    /// 装备显示界面槽位
    /// </summary>
    public class Ui_EquipChange_Slot : MonoBehaviour,
                                    IPointerClickHandler, 
                                    IEventSystemHandler, 
                                    IDragHandler, 
                                    IBeginDragHandler, 
                                    IEndDragHandler, 
                                    IDropHandler
    {
        /// <summary>
        /// Owning screen that receives every forwarded pointer and drag event from this slot.
        /// </summary>
        public Ui_EquipChange _ui;
        public eItemEquipType _equipTpye;
        public Image _icon;
        public Image _iconShadow;
        public Image _quality;
        public Text _lv;
        public Image _hintMax;

        public Image[] _runes;
        public Image[] _spHints;
        public GameObject _rebuildHint;
        public Text _addPower;

        public GameObject _enchant;
        public GameObject _placeHint;
        public GameObject _slotImg;
        public GameObject _slotName;
        public GameObject _fxLegendQualiay;
        public GameObject _fxLegendExQualiay;

        public Tween _placeTween;
        public object _userData;

        [SerializeField]
        private Animation _shakeAnim;

        void Awake()
        {
            // Keeps icon sprites of any shape from stretching to the slot rectangle.
            _icon.preserveAspect = true;
            _iconShadow.preserveAspect = true;
        }

        public RectTransform rRect { get { return transform as RectTransform; } }
        public void shake(bool isShake)
        {
            // to(isShake) is applied in both cases, but the animation is played only when shaking
            // starts.
            _shakeAnim.to(isShake);
            if (isShake) 
            {
                _shakeAnim.Play();
            }
        }
        
        public void OnDropRune(Ui_Backpack_Slot drag)
        {
            //防止弹窗刷新数据源，导致拖拽对象丢失
            object dragData = drag._userData;
            // Reuses the click path with no event data, so _ui.OnPointerClick must accept a null
            // argument here.
            OnPointerClick(null);
            drag._userData = dragData;
            StartCoroutine(checkRuneDrop(drag));
        }
        IEnumerator checkRuneDrop(Ui_Backpack_Slot drag)
        {
            // Captured again so the coroutine can write it back after the description popup has
            // opened.
            object data = drag._userData;
            //这里延后一帧，
            //因为　弹出描述界面的功能有延迟加载
            //需要确定描述界面确实弹出
            yield return new WaitForEndOfFrame();

            if (!Glb<Ui_Desc_ItemEquip>.hasInst ||
                !Glb<Ui_Desc_ItemEquip>.Inst.isActiveAndEnabled)
            { yield break; }

            var desc = Glb<Ui_Desc_ItemEquip>.Inst;
            // Switches the description to tab 0 before asking it for an empty rune slot.
            desc.ui_btnTab(0);
            drag._userData = data;
            
            // A null result means the equipment has no free rune slot. Otherwise the drag goes to
            // the same handler used for dropping a backpack slot onto a description rune slot.
            var runeSlot = desc.getEmptyRuneSlot();
            if(runeSlot == null) 
            {
                //提示，装备没有空辉石槽位
                Ex.showTip(Ex.local("tip_noRuneSlot"), Color.yellow, true);
            }
            else 
            {
                UiEvt.onDrop_backpackSlot_descRuneSlot(drag, runeSlot);
            }
        }

        public void hideSpHint()
        {
            foreach (var i in _spHints)
            {
                i.sprite = null;
                i.gameObject.SetActive(false);
            }
        }

        public void showSpHint(int id, Sprite icon)
        {
            // Out-of-range ids are ignored; with three hint images, id 3 does nothing.
            if (id < 0 || id >= _spHints.Length ) { return; }

            _spHints[id].sprite = icon;
            // A null sprite hides that hint instead of showing an empty image.
            if (icon == null)
            {
                _spHints[id].gameObject.SetActive(false);
                return;
            }

            _spHints[id].gameObject.SetActive(true);
            _spHints[id].SetNativeSize();
        }
        
        /// <summary>
        /// Each handler passes this slot so Ui_EquipChange can tell which slot raised the event.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        { _ui.OnPointerClick(eventData, this); }
        public void OnDrop(PointerEventData eventData)
        { _ui.OnDrop(eventData, this); }
        public void OnDrag(PointerEventData eventData)
        { _ui.OnDrag(eventData, this); }
        public void OnBeginDrag(PointerEventData eventData)
        { _ui.OnBeginDrag(eventData, this); }
        public void OnEndDrag(PointerEventData eventData)
        { _ui.OnEndDrag(eventData, this); }

    }
}
