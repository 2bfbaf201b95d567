/*
 * An enchant socket shows an item popup while it is held. On pointer down it reads _userData as an
 * item id and looks the item up. Only enchant-type items open a description through
 * Game_ExFunc.popGoodDesc, placed at the slot's world position. On pointer up, whatever
 * Ui_Desc_ItemGood is registered in Glb is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using UnityEngine.EventSystems;
using Rewired;

namespace JalmeDex
{
    /// <summary>
    /// 附魔件孔
    /// </summary>
    public class Ui_Desc_ItemEquip_EnchantSlot : MonoBehaviour
        , IPointerDownHandler, IPointerUpHandler
    {
        public Ui_Desc_ItemEquip _ui;

        public Image _frame;
        public Image _icon;
        public Text _lv;
        public Text _num;
        public GameObject _icOk;

        /// <summary>
        /// 格子索引，从0开始
        /// </summary>
        [HideInInspector]
        public int _index;

        /// <summary>
        /// 附魔件编号
        /// </summary>
        public object _userData;

        void Awake()
        {
            _icon.preserveAspect = true;
        }


        #region IPointerDownHandler, IPointerUpHandler
        public void OnPointerDown(PointerEventData eventData)
        {
            // If _userData is not a string, the `as` cast yields null here.
            var pfbStr = _userData as string;
            Ex.log("物品： " + pfbStr, Color.red);
            var item = Game_Item.getPfb(pfbStr);
            // Unknown ids give a null item, and other item types open nothing.
            if (item != null && item.rType == eItemType.enchant)
            {
                Ex.log(string.Format("{0}:{1}", transform.position, eventData.position), Color.red);
                Game_ExFunc.popGoodDesc(pfbStr, transform.position, null, 1);
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // Release can happen with no popup open, for example on a non-enchant slot, so the
            // instance is checked first.
            if (Glb<Ui_Desc_ItemGood>.hasInst)
            {
                Glb<Ui_Desc_ItemGood>.Inst.ui_destroy();
            }
        }
        #endregion

    }
}
