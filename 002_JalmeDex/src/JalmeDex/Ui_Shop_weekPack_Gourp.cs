/*
 * Drives one weekly pack row in the shop. The pack is chosen by _type: gold, coin and smelt packs
 * have fixed config fields, and any other type is looked up in the week pack item list. InitCfg
 * resolves that config once and binds the title, the two price buttons and the accumulated-pay
 * widget. Init then works out the remaining purchases from the saved count, the pack limit and any
 * extra count from the running week gift activity. It shows either the buy button with that count
 * or the locked button with a timer from the parent. Init also builds a give-away line from the
 * activity's reward entries.
 */
using System;
using CommonCode;
using JalmeDex;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Shop_weekPack_Gourp : MonoBehaviour
    {
        public Ui_Shop_weekPack.eWeekPackType rType => _type;
        [SerializeField] Ui_Shop_weekPack _root;
        [SerializeField] Text _title;
        [SerializeField] string _titleLang;
        [SerializeField] Ui_Shop_weekPack.eWeekPackType _type;
        [SerializeField] GameObject _btnBuy;
        [SerializeField] GameObject _btnlockBuy;
        [SerializeField] Text _buyCountText;
        [SerializeField] Text _lockBuyTimeText;
        [SerializeField] IapBtnPrice _textBuy;
        [SerializeField] IapBtnPrice _textLockBuy;
        [SerializeField] Text _newYearIapDesc;
        [SerializeField] ui_accumulatedPayCost _accumulatedPayCost;
        /// <summary>
        /// Null until InitCfg runs. OnEnable and ui_btnPuy use whatever has been resolved by then.
        /// </summary>
        IAP_WeekPackData _cfg;

        void OnEnable()
        {
            // On the first enable, before Init has run, _cfg is still null and the widget is not
            // touched. Later enables refresh it for the resolved product id.
            if (_cfg != null && _accumulatedPayCost)
            {
                _accumulatedPayCost._iapId = _cfg._iapProps._id;
                _accumulatedPayCost.Refresh();
            }
        }

        void InitCfg()
        {
            // Resolves only once per instance. Calling Init again recomputes counts but does not
            // rebind the title or prices.
            if (_cfg != null)
            {
                return;
            }

            if (_type == Ui_Shop_weekPack.eWeekPackType.gold)
            {
                _cfg = Vals.Inst._IAPCfgs._weekPackCfg._gold;
                Ex.textSet(_title, string.Format(Ex.local("ui_weekPack_gold"), _cfg._count), LangPack.rFontL);
            }
            else if (_type == Ui_Shop_weekPack.eWeekPackType.coin)
            {
                _cfg = Vals.Inst._IAPCfgs._weekPackCfg._coin;
                Ex.textSet(_title, string.Format(Ex.local("ui_weekPack_coin"), _cfg._count), LangPack.rFontL);
            }
            else if (_type == Ui_Shop_weekPack.eWeekPackType.smelt)
            {
                _cfg = Vals.Inst._IAPCfgs._weekPackCfg._smelt;
                Ex.textSetLocal(_title, "ui_shop_dailyPack_LegendSmeltTitle", LangPack.rFontL);
            }
            else
            {
                IAP_WeekPackDataItem[] weekData = Vals.Inst._IAPCfgs._weekPackCfg._items;
                // Every type other than gold, coin or smelt is matched against the item list by
                // _weekType. The match is read as IAP_WeekPackDataItem, so its item name and
                // amount can form a title such as "name x amount".
                _cfg = Ex.find(weekData, (val) => val._weekType == _type);
                IAP_WeekPackDataItem item = _cfg as IAP_WeekPackDataItem;
                ItemInfo itemInfo = item._item.GetItemInfo();
                Ex.textSet(_title, string.Format("{0}x{1}", Ex.local(itemInfo._name), item._item.num),
                    LangPack.rFontL);
            }

            // Both the buy and locked buttons show the price of the same product.
            _textBuy.id = _cfg._iapProps._id;
            _textBuy.enabled = true;
            _textLockBuy.id = _cfg._iapProps._id;
            _textLockBuy.enabled = true;
            _accumulatedPayCost._iapId = _cfg._iapProps._id;
            _accumulatedPayCost.Refresh();

            _title.MyBestFit();
        }

        public void Init()
        {
            InitCfg();

            {
                // The saved purchase count is keyed by the enum name of _type, with 0 as the
                // default.
                int count = Game_SaveLoad.GetWeekPackCount(_type.ToString(), 0);
                int maxCount = _cfg._maxBuyCount;
                if (Vals_GameActivity.Inst.rWeekGiftIapCfg.rIsStartingActivity)
                {
                    WeekGiftIapDataCfg dataCfg =
                        Ex.find(Vals_GameActivity.Inst.rWeekGiftIapCfg._data, val => val._type == _type.ToString());
                    if (dataCfg != null)
                    {
                        // During the week gift activity, a matching entry raises the limit by its
                        // extra count, which may be negative. The limit is then kept at 0 or more.
                        maxCount += dataCfg._exBuyCount;
                        maxCount = Ex.max(maxCount, 0);
                    }
                }

                // Converts the count into remaining purchases. For example, a limit of 3 plus 2
                // extra with 4 bought leaves 1, so the buy button shows. With 5 bought the result
                // is 0 or less, so the row locks.
                count = maxCount - count;

                if (count > 0)
                {
                    _btnBuy.gameObject.SetActive(true);
                    _btnlockBuy.gameObject.SetActive(false);

                    Ex.textSet(_buyCountText, string.Format(Ex.local("ui_dailyPack_buyCount"), count), LangPack.rFontL);
                }
                else
                {
                    _btnBuy.gameObject.SetActive(false);
                    _btnlockBuy.gameObject.SetActive(true);

                    // The locked state hands its timer text to the parent, which handles the
                    // countdown display.
                    _root.AddUpTimeText(_lockBuyTimeText);
                }
            }

            if (Vals_GameActivity.Inst.rWeekGiftIapCfg.rIsStartingActivity)
            {
                WeekGiftIapDataCfg dataCfg =
                    Ex.find(Vals_GameActivity.Inst.rWeekGiftIapCfg._data, val => val._type == _type.ToString());
                if (dataCfg != null && dataCfg._isExGiveAway)
                {
                    // Builds a comma-joined list of give-away rewards. isFirst keeps a comma from
                    // leading the list.
                    string str = "";
                    bool isFirst = true;
                    for (int i = 0; i < dataCfg._item.Length; ++i)
                    {
                        // Each entry is "type,count". Entries with fewer than two parts, or with a
                        // count that does not parse as an int, are skipped entirely.
                        string[] item = dataCfg._item[i].Split(',');
                        if (item == null || item.Length < 2)
                        {
                            continue;
                        }

                        int count = 1;
                        if (int.TryParse(item[1], out count))
                        {
                            // A parsed count below 1 is shown as 1.
                            count = Ex.max(count, 1);
                            if (item[0] == "gold")
                            {
                                if (isFirst)
                                {
                                    isFirst = false;
                                }
                                else
                                {
                                    str += ",";
                                }

                                str += string.Format(Ex.local("ui_weekPack_gold"), count);
                            }
                            else if (item[0] == "coin")
                            {
                                if (isFirst)
                                {
                                    isFirst = false;
                                }
                                else
                                {
                                    str += ",";
                                }

                                str += string.Format(Ex.local("ui_weekPack_coin"), count);
                            }
                            else
                            {
                                // Any type other than gold or coin is treated as an item id. Ids
                                // with no item prefab are left out of the list.
                                Game_Item items = Game_Item.getPfb(item[0]);
                                if (items != null)
                                {
                                    if (isFirst)
                                    {
                                        isFirst = false;
                                    }
                                    else
                                    {
                                        str += ",";
                                    }

                                    str += Ex.local(items.rGameName) + "x" + count;
                                }
                            }
                        }
                    }

                    Ex.textSet(_newYearIapDesc, string.Format(Ex.local("ui_giveAway"), str),
                        LangPack.rFontS);
                    _newYearIapDesc.MyBestFit();
                }
                else
                {
                    // The text is cleared whenever there is no active give-away, so text from an
                    // earlier Init does not linger.
                    _newYearIapDesc.text = "";
                }
            }
            else
            {
                _newYearIapDesc.text = "";
            }
        }

        public void ui_btnPuy()
        {
            // Returns early when Ex.isLocked reports the "weekPuyBtn" key locked for the 0.5
            // window, so rapid presses do not each start a purchase.
            if (Ex.isLocked("weekPuyBtn", 0.5f))
            {
                return;
            }

            // Hands the resolved config and type to the parent, which performs the purchase.
            _root.PuyWeekPack(_cfg, _type);
        }

        public void ui_btnLock()
        {
            Ex.showTip(Ex.local("ui_weekPack_tipLockCount"),
                Color.red);
        }
    }
}
