/*
 * Shop slot that shows one item's icon, shadow and "xN" quantity badge, and runs a caller-supplied
 * action when its button is pressed. InitSlot must run before the slot is clicked, because it
 * fills the icon and name and sets the action that the Start listener reaches through OnClick.
 * selectEffect and unselectEffect switch the icon between a lifted, enlarged glow look and its
 * serialized rest position and scale.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;

namespace JalmeDex
{
    public class UI_Shop_PickItemSlot : MonoBehaviour
    {
        [SerializeField] private Button _button;
        [SerializeField] private Image _icon;
        [SerializeField] private Image _iconShadow;
        [SerializeField] private Text _numText;

        private Action _onClick;
        private Action _onClickPopClose;

        [SerializeField]
        private Vector2 _rotateRage;
        [SerializeField]
        private Vector3 _oriIconPos;
        [SerializeField]
        private Vector3 _oriIconScale;

        public string _name;
        private string _itemStr = string.Empty;

        [HideInInspector]
        private DInt num = 0;
        /// <summary>
        /// A negative value is stored as 0. A value of 2 shows "x2", while 0 or -3 stores 0 and
        /// hides the badge.
        /// </summary>
        public int _num
        {
            get => (int)num;
            set
            {
                num = (value >= 0) ? value : 0;
                _numText.textSet("x" + num.ToString(), LangPack.rFontL);
                _numText.gameObject.to((int)num > 0);
            }
        }
        private void Start()
        {
            _button.onClick.AddListener(() =>
            {
                OnClick();
            });
        }

        public void OnClick()
        {
            _onClick?.Invoke();
        }

        public void InitSlot(Game_Item equip, eItemQuality itemQuality,int level, Action onClick = null, Action onClickPopClose = null)
        {
            // Only equipment keeps the quality it was given; every other item type is treated as
            // normal quality.
            if(equip.rType != eItemType.equip)
            {
                itemQuality = eItemQuality.normal;
            }
            this._icon.sprite = equip.rIcon;
            this._iconShadow.sprite = equip.rIcon;
            this._icon.SetNativeSize();
            this._name = equip.name;

            // Equipment gets a generated item string built from its name, level and quality; other
            // items use the plain name.
            if (equip.rType == eItemType.equip)
            {
                this._itemStr = Game_ItemEquip.genNewEquip(this._name, level, itemQuality);
            }
            else
            {
                this._itemStr = this._name;
            }

            this._onClick = onClick;
            this._onClickPopClose = onClickPopClose;
            this._onClickPopClose += this.onClosePos;
        }

        public void onClosePos()
        {
        }

        public void selectEffect()
        {
            // The default-material check makes repeat calls do nothing, so the glow is loaded and
            // the offset applied only once until unselectEffect clears the material.
            if (this._icon.material == this._icon.defaultMaterial)
            {
                var material = CommonCode.ResLoader.Load<Material>("uiItemGlow");
                this._icon.material = material;

                this._icon.material.SetColor("_TintColor", Color.white);
                // The icon rises 24 units above _oriIconPos, and both icon and shadow grow to 1.15
                // times _oriIconScale; the shadow keeps its position.
                this._icon.rectTransform.anchoredPosition3D = this._oriIconPos + new Vector3(0f, 24f);
                this._icon.rectTransform.localScale = this._oriIconScale * 1.15f;

                this._iconShadow.rectTransform.localScale = this._oriIconScale * 1.15f;
            }
        }

        public void unselectEffect()
        {
            this._icon.material = null;
            this._icon.rectTransform.anchoredPosition3D = this._oriIconPos;
            this._icon.rectTransform.localScale = this._oriIconScale;

            this._iconShadow.rectTransform.localScale = this._oriIconScale;
        }
    }
}
