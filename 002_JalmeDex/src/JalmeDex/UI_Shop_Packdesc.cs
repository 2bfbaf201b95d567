/*
 * Base panel for a purchasable shop pack, holding the shared price button, name and countdown
 * handling. Subclasses activate the object, call setIapProps, set _mark and start coTimeUpdate, in
 * that order. Enabling the panel stops old coroutines and clears _iapProps and _mark, so values
 * set before activation are lost. Once per second the coroutine calls slowUpdate, which writes the
 * remaining time while Game_SaveLoad reports the pack valid and closes the panel once it does not.
 * The buy button goes through ui_btnIapPurchase to purchaseItem, which subclasses override per
 * pack type.
 */
using CommonCode;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class UI_Shop_Packdesc : Ui_Generic_ex
    {
        /// <summary>
        /// Key for this pack in Game_SaveLoad: slowUpdate checks validity and remaining time with
        /// it, and subclasses record the purchase under it.
        /// </summary>
        [HideInInspector]
        public string _mark = "";
        protected IAP_Props _iapProps;
        [SerializeField]
        private Text _timeLeft;
        [SerializeField]
        protected Text _nameText;
        [SerializeField]
        protected Text _tagText;
        [SerializeField]
        protected Text _descText;
        [SerializeField]
        protected Text _priceText;
        [SerializeField]
        protected IapBtnPrice _btnPrice;
        protected const string _buyTipKey = "ui_shop_pack_buy_tip1";
        void OnEnable()
        {
            StopAllCoroutines();

            _iapProps = null;
            _mark = "";
        }

        void OnDisable()
        {
            StopAllCoroutines();
        }

        public void setIapProps(IAP_Props iapProps)
        {
            _iapProps = iapProps;
            _btnPrice.id = iapProps._id;
            _nameText.textSetLocal(iapProps._name, LangPack.rFontL);
        }

        /// <summary>
        /// Counts down by unscaled frame time, so the one-second cadence ignores Time.timeScale.
        /// Because timeStamp starts at zero, slowUpdate runs on the first step. The loop runs until
        /// StopAllCoroutines in OnEnable or OnDisable.
        /// </summary>
        protected IEnumerator coTimeUpdate()
        {
            var timeStamp = 0.0f;
            while (true)
            {
                if (timeStamp > 0)
                {
                    timeStamp -= Time.unscaledDeltaTime;
                }
                else
                {
                    timeStamp = 1;
                    slowUpdate();
                }
                yield return null;
            }
        }

        public virtual void slowUpdate()
        {
            // A null _iapProps, the state OnEnable leaves, skips the check, so a panel without a
            // pack is never closed from here.
            if (_iapProps != null)
            {
                if (Game_SaveLoad.isLimitedPackValid(_mark))
                {
                    long t = Game_SaveLoad.getPackRestTime(_mark);
                    _timeLeft.textSet(Ex.getTimeStrFromSeconds(t));
                }
                else
                {
                    close();
                }
            }
        }

        public virtual void close()
        {
            gameObject.to(false);
            Game_ExFunc.closeAllDesc();
        }

        public override void ui_destroy()
        {
            close();
        }

        public void ui_btnIapPurchase()
        {
            purchaseItem();
        }

        public virtual void purchaseItem()
        {

        }

        /// <summary>
        /// Grants one unit of id. Equipment is generated at the given lv and quality. Runes come
        /// from genNewRune with 1, so lv and quality play no part for them. Anything else is added
        /// by id.
        /// </summary>
        public void addItem(string id, int lv, eItemQuality quality)
        {
            var item = Game_Item.getPfb(id);

            if (item.rType == eItemType.equip)
            {
                var eqBak = Game_ItemEquip.genNewEquip(id, lv, quality);
                Game_SaveLoad.addItem(eqBak, 1);
            }
            else if (item.rType == eItemType.rune)
            {
                var eqBak = Game_ItemRune.genNewRune(id, 1);
                Game_SaveLoad.addItem(eqBak, 1);
            }
            else
            {
                Game_SaveLoad.addItem(id, 1);
            }
        }
    }
}
