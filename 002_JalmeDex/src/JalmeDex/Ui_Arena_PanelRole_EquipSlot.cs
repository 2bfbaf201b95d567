/*
 * A clickable equipment slot for the arena role panel. It holds the icon, quality, level, rune and
 * effect references that the panel fills in for one equipment type. On a pointer click it hands
 * the event, together with itself, back to the owning panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using CommonCode;
using Spine;
using Spine.Unity;
using DG.Tweening;
using UnityEngine.Rendering;
using UnityEngine.Video;
using DG.Tweening.Core.Easing;
namespace JalmeDex {
    public class Ui_Arena_PanelRole_EquipSlot : MonoBehaviour,
                                                IPointerClickHandler  {
        public Ui_Arena_PanelRole   _ui;
        public eItemEquipType       _equipTpye;
        public Image                _icon;
        public Image                _iconShadow;
        public Image                _quality;
        public Text                 _lv;
        public Image                _hintMax;
        public Image[]              _runes;
        public GameObject           _spHint;
        public Text                 _addPower;
        public GameObject           _slotImg;
        public GameObject           _slotName;

        public GameObject           _fxLegendRoot;
        public GameObject           _fxLegendQualiay;
        public GameObject           _fxLegendQualiayEx;

        /// <summary>
        /// Free slot the owning code can use to attach its own data to this slot; nothing in this
        /// class reads it.
        /// </summary>
        public object               _userData;
        /// <summary>
        /// Keeps sprites of any proportions from being stretched to the icon and shadow rectangles.
        /// </summary>
        void Awake(){
            _icon.preserveAspect = true;
            _iconShadow.preserveAspect = true;
        }
        public RectTransform rRect {get{ return transform as RectTransform; }}
        public void OnPointerClick(PointerEventData eventData){
            // If no owning panel is assigned, the click is dropped.
            if (_ui){ _ui.OnPointerClick( eventData, this ); }
        }
    }
}
