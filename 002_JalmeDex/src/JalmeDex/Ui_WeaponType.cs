/*
 * Builds a row of weapon-type buttons, one for each weapon type except empty, and keeps their
 * styling and positions in step with the selection. The in-use weapon is the saved perk weapon,
 * else the main equipment type, else prop_sword, and it starts as the selection. Items read the
 * colours, size ratios and _itemSize below from this component when they style themselves. Clicks
 * come back through OnClick, which reports the type and lays out the row again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

namespace JalmeDex
{
    public class Ui_WeaponType : MonoBehaviour
    {
        [SerializeField] Ui_WeaponTypeItem _item;
        /// <summary>
        /// Colour sets for three item states: not selected and not in use, in use, and selected but
        /// not in use.
        /// </summary>
        public Color _notSelBGColor;
        public Color _notSelLvBgColor;
        public Color _notSelIconColor;
        public Color _notSelLvTextColor;

        /// <summary>
        /// Multiplies both the item's scale and its sizeDelta.
        /// </summary>
        public float _notSelSizeRatio = 1f;

        public Color _useBGColor;
        public Color _useLvBgColor;
        public Color _useIconColor;
        public Color _useLvTextColor;

        public Color _selBGColor;
        public Color _selLvBgColor;
        public Color _selIconColor;
        public Color _selLvTextColor;
        public float _selSizeRatio = 1.3f;

        /// <summary>
        /// Receives the clicked weapon type before the row is redrawn.
        /// </summary>
        public Action<eWeaponType> _onClickItemEvent;
        
        private List<Ui_WeaponTypeItem> _items = new List<Ui_WeaponTypeItem>();
        
        /// <summary>
        /// Template size, taken in Start before cloning; items scale it by the size ratios.
        /// </summary>
        [HideInInspector]
        public Vector2 _itemSize;
        [HideInInspector]
        public Ui_WeaponTypeItem _curSelectItem;

        void Start()
        {
            var left = 0f;
            _itemSize = (_item.transform as RectTransform).sizeDelta;
            var typeList = new List<eWeaponType>();
            // Each type is inserted at the front, so the list runs in reverse enum order.
            foreach(var type in Enum.GetValues(typeof(eWeaponType)))
            {
                typeList.Insert(0, (eWeaponType)type);
            }
            foreach (var type in typeList)
            {
                if (type == eWeaponType.empty)
                    continue;
                var item = (GameObject.Instantiate(_item.gameObject, _item.transform.parent)).GetComponent<Ui_WeaponTypeItem>();
                eWeaponType useWeapon;
                if (Game_SaveLoad.rwUseWeaponPerk == eWeaponType.empty)
                {
                    if (Game_SaveLoad.rMainEquipType == eWeaponType.empty)
                    {
                        useWeapon = eWeaponType.prop_sword;
                    }
                    else
                    {
                        useWeapon = Game_SaveLoad.rMainEquipType;
                    }
                }
                else useWeapon = Game_SaveLoad.rwUseWeaponPerk;
                item.Init(type, useWeapon == type);
                if (useWeapon == type)
                    _curSelectItem = item;
                // Items are laid out right to left from x 0, each step being the item's current
                // width, so a scaled-up item pushes the ones after it further left.
                var tsf = item.transform as RectTransform;
                var pos = tsf.anchoredPosition;
                pos.x = left;
                tsf.anchoredPosition = pos;
                left -= tsf.sizeDelta.x;
                _items.Add(item);
            }
            _item.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// 刷新外观 位置
        /// </summary>
        public void Refresh()
        {
            var left = 0f;
            foreach (var item in _items)
            {
                // Refresh uses the same in-use fallback as Start: the perk weapon, else the main
                // equip type, else the sword.
                var useType = Game_SaveLoad.rwUseWeaponPerk != eWeaponType.empty ? Game_SaveLoad.rwUseWeaponPerk : (Game_SaveLoad.rMainEquipType != eWeaponType.empty ? Game_SaveLoad.rMainEquipType : eWeaponType.prop_sword);
                var isSelect = item == _curSelectItem;
                item.Refresh(isSelect, useType == item._type);
                var tsf = item.transform as RectTransform;
                var pos = tsf.anchoredPosition;
                pos.x = left;
                tsf.anchoredPosition = pos;
                left -= tsf.sizeDelta.x;
            }
        }
        
        public void OnClick(Ui_WeaponTypeItem item)
        {
            _curSelectItem = item;
            _onClickItemEvent?.Invoke(item._type);
            Refresh();
        }
    }
}
