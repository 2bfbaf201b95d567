/*
 * One shop entry that buys an item for a cost paid in smelt essence items. Purchases are limited
 * to buyMax per week, month or season. Init binds the config and the button, and RefreshBuyNum
 * shows the remaining purchases and locks the button when needed. A successful Buy saves the game
 * and raises a static event that refreshes every enabled entry.
 */
using System;
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using Ex = JalmeDex.Ex;

namespace Season3
{
    public class ShopPanel_Item : MonoBehaviour
    {
        /// <summary>
        /// The item id spent as currency by every entry.
        /// </summary>
        private string smeltItem = "equip_smelt_legendEssence";

        [SerializeField]
        private Text _textName;

        [SerializeField]
        private Image _icon;

        [SerializeField]
        private Text _textConsumableNum;

        [SerializeField]
        private Text _textBuyNum;

        [SerializeField]
        private Button _btnBuy;

        [SerializeField]
        private CustomUiState _btnState;

        S3ShopItemConfig _cfg;
        /// <summary>
        /// Static, so every enabled entry subscribes in OnEnable and refreshes after any purchase.
        /// OnDisable unsubscribes, so disabled entries are not called.
        /// </summary>
        public static Action onRefreshBuyNum;

        void OnEnable()
        {
            onRefreshBuyNum += RefreshBuyNum;
        }

        void OnDisable()
        {
            onRefreshBuyNum -= RefreshBuyNum;
        }

        public void Init(S3ShopItemConfig cfg)
        {
            // Must run before RefreshBuyNum or Buy, since both read _cfg.
            _cfg = cfg;
            ItemInfo item = cfg.shopItem.GetItemInfo();
            cfg.shopItem.SetIcon(_icon);

            _textName.textSetLocal(item._name);
            _textName.MyBestFit();

            _textConsumableNum.textSet("x" + cfg.consumablesNum);

            RefreshBuyNum();

            // Clears earlier listeners so a reused entry does not buy more than once per click.
            _btnBuy.onClick.RemoveAllListeners();
            _btnBuy.onClick.AddListener(Buy);
        }

        public void RefreshBuyNum()
        {
            // Remaining purchases are buyMax minus this period's purchases, clamped at 0; buyMax 5
            // with 2 bought shows 3/5. The season text is wrapped in parentheses. For any other
            // reset type, count stays at buyMax and the text is left unchanged.
            int count = _cfg.buyMax;
            if (_cfg.eResetTimeType == S3ShopItemConfig.eResetTime.Week)
            {
                count -= Season3Data.Data.GetShopWeekBuyCount(_cfg.shopId);
                count = count.max(0);
                _textBuyNum.textSet(string.Format("ui_weekLimitBuy".local(), string.Format("{0}/{1}", count, _cfg.buyMax)));
            }
            else if (_cfg.eResetTimeType == S3ShopItemConfig.eResetTime.Month)
            {
                count -= Season3Data.Data.GetShopMonthBuyCount(_cfg.shopId);
                count = count.max(0);
                _textBuyNum.textSet(string.Format("ui_monthLimitBuy".local(), string.Format("{0}/{1}", count, _cfg.buyMax)));
            }
            else if (_cfg.eResetTimeType == S3ShopItemConfig.eResetTime.Season)
            {
                count -= Season3Data.Data.GetShopSeasonBuyCount(_cfg.shopId);
                count = count.max(0);
                _textBuyNum.textSet(string.Format("ui_seasonLimitBuy".local(), string.Format("({0}/{1})", count, _cfg.buyMax)));
            }
            _textBuyNum.MyBestFit();

            int num = Game_SaveLoad.getItemNumInAnyGroup(smeltItem);
            // The button locks when no purchases remain or when the player holds fewer smelt items
            // than the cost.
            if (count == 0 || num < _cfg.consumablesNum)
            {
                _btnState.Change("lock");
            }
            else
            {
                _btnState.Change("unlock");
            }
        }

        public void Buy()
        {
            // The currency is checked first, so when both checks fail the currency tip is the one
            // shown.
            int num = Game_SaveLoad.getItemNumInAnyGroup(smeltItem);
            if (num < _cfg.consumablesNum)
            {
                Game_Item game_Item = Game_Item.getPfb(smeltItem);
                string text = string.Format("hint_legendPropForge_smeltDeficiency".local(), game_Item.rGameName.local());
                Ex.showTip(text, Color.yellow);
                return;
            }

            // The limit check uses the count for the same reset type as the display.
            int buyCount = Season3Data.Data.GetShopBuyCount(_cfg.eResetTimeType, _cfg.shopId);
            if (buyCount >= _cfg.buyMax)
            {
                Ex.showTip("hint_BossInfoCanvas_shop_purchaseLimitation".local(), Color.yellow);
                return;
            }

            // The item is granted, the cost deducted and the purchase counted before a single
            // save, so all three changes are saved together.
            Game_CompositeItem.AddItem(_cfg.shopItem);
            Game_SaveLoad.addItem(smeltItem, -_cfg.consumablesNum);
            Season3Data.Data.AddShopBuyCount(_cfg.eResetTimeType, _cfg.shopId, 1);
            Game_SaveLoad.save();
            Ex.showTip("hint_coinBuySuccess".local(), Color.green);
            // Raised after saving, so every enabled entry redraws with the new counts and
            // currency.
            onRefreshBuyNum?.Invoke();
            // The analytics label is the reset type's integer value followed by _1.
            Game_ExFunc.sendGa("LegendPropForge", new string[] { "rebelExchange", string.Format("{0}_1", (int)_cfg.eResetTimeType) });

        }

        public void ShowItemDesc()
        {
            _cfg.shopItem.ShowItemDesc("shop");
        }
    }
}
