/*
 * Styles one weapon-type button from the colours, ratios and template size on its Ui_WeaponType
 * root, and forwards clicks to that root. Init chooses between the in-use and not-selected looks.
 * Refresh chooses among in-use, selected and neither, and in-use takes priority over selected for
 * colours.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace JalmeDex
{
    public class Ui_WeaponTypeItem : MonoBehaviour
    {
        [SerializeField] Ui_WeaponType _root;
        [SerializeField] Image _bg;
        [SerializeField] Image _lvBg;
        [SerializeField] Image _icon;
        [SerializeField] Text _lv;
        [SerializeField] Image _gou;

        [HideInInspector]
        public eWeaponType _type;
        
        /// <summary>
        /// Init treats isSelect as in use: the colours come from the use set and the check mark
        /// shows.
        /// </summary>
        public void Init(eWeaponType type, bool isSelect)
        {
            _type = type;
            _bg.color = isSelect ? _root._useBGColor : _root._notSelBGColor;
            _lvBg.color = isSelect ? _root._useLvBgColor : _root._notSelLvBgColor;
            // The icon array is indexed by the enum's integer value.
            _icon.sprite = Vals.Inst.rWeaponTypeIcons[(int)type];
            _icon.color = isSelect ? _root._useIconColor : _root._notSelIconColor;
            _lv.textSet(Game_SaveLoad.rWeaponLv(type).ToString());
            _lv.color = isSelect ? _root._useLvTextColor : _root._notSelLvTextColor;
            var tsf = transform as RectTransform;
            // Scale and sizeDelta both take the ratio. With 1.3 and a 100-wide template, sizeDelta
            // becomes 130, which is the step Ui_WeaponType uses to place the next item.
            tsf.localScale = Vector3.one * (isSelect ? _root._selSizeRatio : _root._notSelSizeRatio);
            tsf.sizeDelta = _root._itemSize * (isSelect ? _root._selSizeRatio : _root._notSelSizeRatio);
            _gou.gameObject.SetActive(isSelect);
        }

        /// <summary>
        /// In-use colours win over selection, but size still follows isSelect, so an in-use item
        /// that is not selected gets the not-selected ratio. The check mark follows isUse only.
        /// </summary>
        public void Refresh(bool isSelect, bool isUse)
        {
            if (isUse)
            {
                _bg.color = _root._useBGColor;
                _lvBg.color = _root._useLvBgColor;
                _icon.sprite = Vals.Inst.rWeaponTypeIcons[(int)_type];
                _icon.color = _root._useIconColor;
                _lv.textSet(Game_SaveLoad.rWeaponLv(_type).ToString());
                _lv.color = _root._useLvTextColor;
                var tsf = transform as RectTransform;
                tsf.localScale = Vector3.one * (isSelect ? _root._selSizeRatio : _root._notSelSizeRatio);
                tsf.sizeDelta = _root._itemSize * (isSelect ? _root._selSizeRatio : _root._notSelSizeRatio);
            }
            else
            {
                if (isSelect)
                {
                    _bg.color = _root._selBGColor;
                    _lvBg.color = _root._selLvBgColor;
                    _icon.sprite = Vals.Inst.rWeaponTypeIcons[(int)_type];
                    _icon.color = _root._selIconColor;
                    _lv.textSet(Game_SaveLoad.rWeaponLv(_type).ToString());
                    _lv.color = _root._selLvTextColor;
                    var tsf = transform as RectTransform;
                    tsf.localScale = Vector3.one * (isSelect ? _root._selSizeRatio : _root._notSelSizeRatio);
                    tsf.sizeDelta = _root._itemSize * (isSelect ? _root._selSizeRatio : _root._notSelSizeRatio);
                }
                else
                {
                    _bg.color = _root._notSelBGColor;
                    _lvBg.color = _root._notSelLvBgColor;
                    _icon.sprite = Vals.Inst.rWeaponTypeIcons[(int)_type];
                    _icon.color = _root._notSelIconColor;
                    _lv.textSet(Game_SaveLoad.rWeaponLv(_type).ToString());
                    _lv.color = _root._notSelLvTextColor;
                    var tsf = transform as RectTransform;
                    tsf.localScale = Vector3.one * _root._notSelSizeRatio;
                    tsf.sizeDelta = _root._itemSize * _root._notSelSizeRatio;
                }
            }
            
            _gou.gameObject.SetActive(isUse);
        }

        /// <summary>
        /// Button handler; the root updates the selection and redraws every item.
        /// </summary>
        public void ui_btnOnClick()
        {
            _root.OnClick(this);
        }
    }
}
