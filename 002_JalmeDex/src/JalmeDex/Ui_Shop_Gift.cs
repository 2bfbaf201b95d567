/*
 * Shows a one-time gift offer and grants its contents. checkAndShow decides visibility from three
 * saved values: a purchased flag keyed by the object name, an optional unlock flag _checkFlag, and
 * a sale start time under _timeStartKey when _saleHours is positive. ui_btnPurchase confirms
 * through a message box and credits gold, gems and items from the IAP config. It then records the
 * purchase, saves, and calls checkAndShow so the offer hides itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Sirenix.OdinInspector;

using CommonCode;

using Object = UnityEngine.Object;


namespace JalmeDex
{
    public class Ui_Shop_Gift : MonoBehaviour
    {
        #region inspecotr

        [SerializeField] Text _timeLeft;
        /// <summary>
        /// Zero or negative means no time limit. A positive value starts a countdown the first time
        /// the offer is checked.
        /// </summary>
        [SerializeField] double _saleHours = -1; // default FOREVER

        [HeaderAttribute("------"), ValueDropdown("_flags"), SerializeField] protected string _checkFlag;
        [SerializeField, ValueDropdown("_ids")] string _contentId;

        #endregion

        #region cache

        string _timeStartKey;
        static IEnumerable _flags = Const._iap_flags;

        #endregion

        void Awake()
        {
            // Offers sharing a _checkFlag share one start time; without one, the object name keeps
            // the key separate for each offer.
            _timeStartKey = _checkFlag.isNotNull() ? _checkFlag + "_time" : name + "_time";
            _timeLeft.gameObject.to(false);
        }

        public void ui_btnPurchase()
        {
            var cfg = Vals_IAPCfg.Inst.getIapCfg(_contentId);
            if (cfg == null)
            {
                // error
                string.Format("iap error:({0})", _contentId);
                return;
            }

            // test message box
            Game_ExFunc.popMsgBox("test", "test", "buy", false, () =>
            {
                // content
                Game_SaveLoad.rwGold += cfg._addGold;
                Game_SaveLoad.rwGem += cfg._addGem;

                foreach (var item in cfg._addItemList)
                {
                    var compItem = item._item.loaded.GetComponent<Game_Item>();
                    // Equipment and runes are generated as new instances at the configured level;
                    // any other item is added by name.
                    switch (compItem.rType)
                    {
                        case eItemType.equip:
                            var equip = compItem as Game_ItemEquip;
                            Game_SaveLoad.addItem(Game_ItemEquip.genNewEquip(compItem.name, item._lv, item._qua, equip.rSubType, item._equipPowerCfg), 1);
                            break;

                        case eItemType.rune:
                            Game_SaveLoad.addItem(Game_ItemRune.genNewRune(compItem.name, item._lv), 1);
                            break;

                        default:
                            Game_SaveLoad.addItem(compItem.name, item._addNum.max(1), true);
                            break;
                    }
                }

                // save bit String
                Game_SaveLoad.setVal(this.name, true);

                // save game
                Game_SaveLoad.save(true, null);

                checkAndShow();
                Ui_Shop.Inst.refresh();

                // ga
                if (cfg._addGem > 0)
                {
                    Game_ExFunc.sendGaSourceEvt(GA_source.gems, FENNERA.GAResourceFlowType.Source, cfg._addGem, GA_itemType.IAP, "testBuy");
                }
            });
        }

        public virtual void checkAndShow()
        {
            if (Game_SaveLoad.getVal(this.name, false))
            {
                gameObject.to(false);
                return;
            }

            if (_checkFlag.isNotNull() &&
                !Game_SaveLoad.getVal(_checkFlag, false))
            {
                gameObject.to(false);
                return;
            }

            if (_saleHours > 0)
            {
                // The start time is stored on the first check that gets past the purchase and flag
                // tests, so the countdown begins when the offer first becomes visible.
                if (Game_SaveLoad.hasVal(_timeStartKey) == false)
                {
                    Game_SaveLoad.setVal(_timeStartKey, Game_SaveLoad.rTimeOnServer);

                    var ts = TimeSpan.FromHours(_saleHours);
                    Ex.textSet(_timeLeft, string.Format("{0:#00}:{1:#00}:{2:#00}", (int)ts.TotalHours, ts.Minutes, ts.Seconds));
                    _timeLeft.gameObject.to(true);
                }
                else
                {
                    var startTick = Game_SaveLoad.getVal(_timeStartKey, 0L);
                    // The stored and current server times are both in ticks here. Example: with 48
                    // sale hours and 10.5 hours elapsed, 37.5 hours remain and the label reads
                    // 37:30:00.
                    var ts1 = TimeSpan.FromTicks(Game_SaveLoad.rTimeOnServer - startTick);
                    // Once the elapsed time passes the sale window the offer is hidden. The label
                    // only updates when checkAndShow runs again.
                    if (ts1.TotalHours > _saleHours)
                    {
                        gameObject.to(false);
                        return;
                    }

                    var ts2 = TimeSpan.FromHours(_saleHours - ts1.TotalHours);
                    Ex.textSet(_timeLeft, string.Format("{0:#00}:{1:#00}:{2:#00}", (int)ts2.TotalHours, ts2.Minutes, ts2.Seconds));
                    _timeLeft.gameObject.to(true);
                }
            }

            gameObject.to(true);
        }
    }
}
