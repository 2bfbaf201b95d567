/*
 * Shows one shop pack item as a clickable slot, with its icon and with backgrounds tinted by item
 * quality. InitSlot must run first: it stores the item string that OnClick parses, along with the
 * click and popup-close callbacks. A click closes whichever description window belongs to the
 * other item kind, runs the click callback, then opens the item description popup with the close
 * callback. selectEffect and unselectEffect switch a glow highlight on and off, measured from the
 * serialized original icon position and scale.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;

namespace JalmeDex
{
    public class UI_Shop_PackSlot : MonoBehaviour
    {
        [SerializeField] private Button _button;
        [SerializeField] private Image _icon;
        [SerializeField] private Image _iconShadow;
        [SerializeField] private Image _bg;
        [SerializeField] private Image[] _bgs;
        string _itemStr = string.Empty;
        System.Action _onClick;
        System.Action _onClickPopClose;
        [SerializeField] Vector2 _rotateRage = default;
        [SerializeField] Vector3 _oriIconPos;
        [SerializeField] Vector3 _oriIconScale;
        private void Start()
        {
            _button.onClick.AddListener(() =>
            {
                OnClick();
            });
        }


        public void OnClick()
        {
            // The first entry parsed from _itemStr picks the item prefab. An equip item closes an
            // open rune description, and any other item closes an open equip description.
            if (Game_Item.getPfb(Ex.toItemData(_itemStr)[0]).rType == JalmeDex.eItemType.equip)
            {
                if (Glb<Ui_Desc_ItemRune>.hasInst) Glb<Ui_Desc_ItemRune>.Inst.ui_destroy();
            }
            else
            {
                if (Glb<Ui_Desc_ItemEquip>.hasInst) Glb<Ui_Desc_ItemEquip>.Inst.ui_destroy();
            }
            _onClick?.Invoke();
            Game_ExFunc.popItemDesc(_itemStr, "", _onClickPopClose);
        }

        public void InitSlot(Game_Item equip, eItemQuality itemQuality, int level, System.Action onClick = null, System.Action onClickPopClose = null)
        {
            // Non-equip items are always shown with normal quality, whatever quality the caller
            // passes.
            if (equip.rType != JalmeDex.eItemType.equip) itemQuality = eItemQuality.normal;
            _icon.sprite = equip.rIcon;
            _iconShadow.sprite = equip.rIcon;
            _icon.SetNativeSize();

            // The enum's int value indexes the dark quality color table, so the main background
            // and every extra background get the same color.
            _bg.color = Vals.Inst._itemQuaColorDark.getVal((int)itemQuality);
            foreach (var item in _bgs)
            {
                item.color = Vals.Inst._itemQuaColorDark.getVal((int)itemQuality);
            }
            // Equip items get a generated string that carries name, level and quality, which
            // OnClick later parses. Other items use just their name.
            if (equip.rType == eItemType.equip) _itemStr = Game_ItemEquip.genNewEquip(equip.name, level, itemQuality);
            else _itemStr = equip.name;
            _onClick = onClick;
            _onClickPopClose = onClickPopClose;
            // Delegate combining runs the caller's close callback first and onClosePos after it.
            // If the caller passed null, only onClosePos remains.
            _onClickPopClose += onClosePos;
        }

        public void onClosePos()
        {

        }
        public void selectEffect()
        {
            // The check only passes while the icon still has its default material, so repeated
            // calls do not reload the glow material until unselectEffect resets it.
            if (_icon.material == _icon.defaultMaterial)
            {
                Material mat = ResLoader.Load<Material>("uiItemGlow");
                _icon.material = mat;
                // The glow takes the quality background color. The icon rises 24 units from its
                // original position and grows to 1.15 times its original scale, together with its
                // shadow.
                _icon.material.SetColor("_TintColor", _bg.color);
                _icon.rectTransform.anchoredPosition3D = _oriIconPos + new Vector3(0, 24);
                _icon.rectTransform.localScale = _oriIconScale * 1.15f;
                _iconShadow.rectTransform.localScale = _oriIconScale * 1.15f;
            }
        }
        public void unselectEffect()
        {
            // A null material makes a UI Image fall back to its default material, so
            // selectEffect's check passes again on the next selection.
            _icon.material = null;
            _icon.rectTransform.anchoredPosition3D = _oriIconPos;
            _icon.rectTransform.localScale = _oriIconScale;
            _iconShadow.rectTransform.localScale = _oriIconScale;
        }
    }

}
