/*
 * Holds an item slot's quality image, icon, level text and line, and passes any drop onto the slot
 * to the owning Ui_Desc_ItemBook along with the slot itself.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalmeDex
{
    
    public class Ui_Desc_ItemBook_Slot : MonoBehaviour,IDropHandler
    {
        public Ui_Desc_ItemBook _ui;
        public Image _quality;
        public Image _icon;
        public Text _lv;
        public Ex_UiLine _line;
        public GameObject _lineBlank;
        public GameObject _placeHint;//占位存在
        [HideInInspector] public BookItemCfg _itemCfg;
        [HideInInspector] public string _itemStrInSlot;
        [HideInInspector] public int selectIndex;
        /// <summary>
        /// Uses an as cast, so this is null if the transform is not a RectTransform.
        /// </summary>
        public RectTransform rRectTrans => transform as RectTransform;

        private void Awake()
        {
            // _placeHint is optional, so it is only passed on when assigned.
            if (_placeHint != null)
            {
                Ex_GameObject.to(_placeHint, false);
            }
        }

        /// <summary>
        /// Passes false for the quality, level and line objects and leaves the icon untouched.
        /// </summary>
        public void showIconOnly()
        {
            Ex_GameObject.to(_quality.gameObject, false);
            Ex_GameObject.to(_lv.gameObject, false); 
            Ex_GameObject.to(_line.gameObject, false);
        }

        /// <summary>
        /// Passing this lets the parent tell which slot received the drop.
        /// </summary>
        public void OnDrop(PointerEventData eventData)
        {
            _ui.OnDrop(eventData,this);
        }
    }
}
