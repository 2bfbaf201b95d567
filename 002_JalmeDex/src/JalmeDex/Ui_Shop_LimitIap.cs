/*
 * Drives the limited-time purchase panel. On enable it shows itself only for test accounts or
 * while the activity is running, fills in the date range, and sets up one item view per configured
 * pack. ui_btnBuy checks the pack's buy status and starts the store purchase. On success it grants
 * the item, marks the pack bought, refreshes and saves. GetLimitIapBuyStatus returns true while a
 * pack can still be bought, and the status is set false after a purchase.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using System.Collections.Generic;
using System;
using BRIVERA;
using System.Linq;

namespace JalmeDex
{
    public class Ui_Shop_LimitIap : MonoBehaviour
    {
        [SerializeField] Text _timeText;
        [SerializeField] GameObject[] _items;
        [SerializeField] Color _btnUnlockColor;
        [SerializeField] Color _btnLockColor;
        [SerializeField] Color _buyTextUnlockColor;
        [SerializeField] Color _buyTextLockColor;
        void OnEnable()
        {
            if (FENNERA_Login.IsTestAccount() || Vals_GameActivity.Inst.rLimitIapCfg.rIsStartingActivity)
            {
                DateTime startTime = DateTime.Parse(Vals_GameActivity.Inst.rLimitIapCfg._startTime);
                string startTimeText = startTime.Month.ToString() + "." + startTime.Day.ToString();

                DateTime endTime = DateTime.Parse(Vals_GameActivity.Inst.rLimitIapCfg._endTime);
                // The displayed range ends one day before the configured end time, so an end of
                // month 3 day 10 is shown as 3.9.
                endTime = endTime.AddDays(-1);
                string endTimeText = endTime.Month.ToString() + "." + endTime.Day.ToString();

                Ex.textSet(_timeText, string.Format(Ex.local("ui_newYearTime"), startTimeText, endTimeText));
                _timeText.MyBestFit();
                gameObject.SetActive(true);

                Refresh();
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        public void Refresh()
        {
            var _items_data = Vals_IAPCfg.Inst._IAPCfgs._limitActivityPack;

            // Views are matched to packs by index, so _items must have at least as many entries as
            // the config has packs.
            for (int i = 0; i < _items_data._pack.Length; i++)
            {
                var pack = _items_data._pack[i];
                var itemView = _items[i];

                var itemPb = Game_Item.getPfb(pack._itemStr);
                if (itemPb == null)
                {
                    itemView.gameObject.SetActive(false);
                    continue;
                }
                itemView.gameObject.SetActive(true);

                var title = itemView.uiText("text_title");
                var icon = itemView.uiImage("icon");
                var text_buy = itemView.uiText("buyText");
                var btnOk = itemView.uiImage("btnOk");


                bool unlock = Vals_GameActivity.Inst.rLimitIapCfg.GetLimitIapBuyStatus(pack._iapProps._id);
                var iapbtn = text_buy.GetComponent<IapBtnPrice>();

                Ex.textSet(title, $"{Ex.local(itemPb.rGameName)}x{pack._count}");
                icon.sprite = itemPb.rIcon;
                icon.SetNativeSize();
                iapbtn.id = pack._iapProps._id;
                iapbtn.enabled = true;
                text_buy.MyBestFit();
                // Bought packs keep their slot but switch the button and price text to the lock
                // colours.
                btnOk.color = unlock ? _btnUnlockColor : _btnLockColor;
                text_buy.color = unlock ? _buyTextUnlockColor : _buyTextLockColor;

                var payCost = itemView.transform.Find("ui_accumulatedPayCost").GetComponent<ui_accumulatedPayCost>();
                if (payCost)
                {
                    payCost._iapId = pack._iapProps._id;
                    payCost.Refresh();
                }
            }
        }

        public void ui_btnBuy(int index)
        {
            var _items_data = Vals_IAPCfg.Inst._IAPCfgs._limitActivityPack;
            // An index past the configured packs only redraws the panel.
            if(index >= _items_data._pack.Length)
            {
                Refresh();
                return;
            }

            var iap = _items_data._pack[index];

            //购买
            //判断是否可购买
            var button = CommonCode.Ex.uiImage(_items[index], "btnOk");

            //打点
            Game_ExFunc.sendGa("gameActivity", new string[] { "LimitIap", "ClickBtn" });

            // Already bought packs are refused with a tip, and the view is redrawn to match.
            if (!Vals_GameActivity.Inst.rLimitIapCfg.GetLimitIapBuyStatus(iap._iapProps._id))
            {
                //这个不可以购买
                Ex.showTip(Ex.local("tip_limitActivityPack_UnableRepeatPurchase"), Color.red);
                Refresh();
                return;
            }

            List<IapItemData> IapItemDatas = new List<IapItemData>();
            IapItemData IapItemData = new IapItemData();
            IapItemData._itemName = iap._itemStr;
            IapItemData._lv = -1;
            IapItemData._num = iap._count;
            IapItemDatas.Add(IapItemData);

            Purchaser.Instance.BuyProduct(iap._iapProps._id, () =>
            {
                //购买成功
                var data = new CompositeItemData();
                data.rwType = Game_CompositeItem.eCompositeItem.item;
                data.itemID = iap._itemStr;
                data.num = iap._count;
                Game_CompositeItem.AddItem(data);

                string str = "";
                var item = Game_Item.getPfb(iap._itemStr);
                // The tip shows the item's game name when its prefab exists and falls back to the
                // raw item string.
                if (item)
                {
                    str = item.rGameName;
                }
                else
                {
                    str = iap._itemStr;
                }

                Vals_GameActivity.Inst.rLimitIapCfg.SetLimitIapBuyStatus(iap._iapProps._id, false);
                Ex.showTip(string.Format(Ex.local("tip_limitActivityPack_purchaseSucceeds"), Ex.local(str), iap._count), Color.green);
                // The purchase callback can arrive after this panel is destroyed. The Unity null
                // check then skips the redraw, while the grant, the status change and the save
                // still run.
                if (this)
                {
                    Refresh();
                }
                Game_SaveLoad.save();
            }, IapItemDatas.ToArray());
        }
    }
}
