/*
 * Shows one season shop entry with its name, quantity, coin price and remaining exchange count,
 * and handles the exchange. An exchange checks stock and coin, records the exchange, grants the
 * item, deducts coin and saves. It then logs the change, adds achievement progress, and refreshes
 * this entry and the shop's coin display through SWCanvas_ShopView.onRefreshCoin.
 */
using CommonCode;
using DataNet;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using static CommonCode.Ex;
using static JalmeDex.Game_ExFunc;
using static JalmeDex.Ex;

namespace SeasonWildpark
{
    public class SWCanvas_ShopView_Item : MonoBehaviour
    {
        [SerializeField] private CustomUiState _uiState;
        [SerializeField] private Text _textName;
        [SerializeField] private Image _icon;
        [SerializeField] private Text _textCount;
        [SerializeField] private Text _textCoin;
        [SerializeField] private Text _textExchangeCount;
        [SerializeField] private float _iconSize = 256;
        private SWShopItemInfo _itemInfo;
        public void Init(SWShopItemInfo itemInfo)
        {
            if (itemInfo == null)
            {
                gameObject.SetActive(false);
                return;
            }
            _itemInfo = itemInfo;
            ItemInfo item = itemInfo._itemData.GetItemInfo();
            textSetLocal(_textName, item._name);
            TextBestFitExtention.MyBestFit(_textName);
            // The quantity text is shown only when the item number is positive, and blank
            // otherwise.
            textSet(_textCount, itemInfo._itemData.num > 0 ? $"X{itemInfo._itemData.num}" : "");
            TextBestFitExtention.MyBestFit(_textCount);
            textSet(_textCoin, itemInfo._coin.ToString());
            TextBestFitExtention.MyBestFit(_textCoin);
            RefreshExchangeCount();
            _icon.sprite = item._icon;
            _icon.SetNativeSize();
            Vector2 siz = _icon.GetComponent<RectTransform>().sizeDelta;
            // Scales the icon so that its larger side equals _iconSize. For example, a 128x64
            // sprite with size 256 gets a scale of 2.
            float scale = _iconSize / max(siz.x, siz.y);
            _icon.transform.localScale = new Vector3(scale, scale, scale);
            gameObject.SetActive(true);
        }

        public void RefreshExchangeCount()
        {
            // The remaining count is the configured limit minus the saved uses for this item id.
            // The shown number is clamped at 0, but the stock state uses the raw value.
            int leftCount = _itemInfo._exchangeCount - Game_SaveLoad.GetSWShopChangeCount(_itemInfo._itemId);
            textSet(_textExchangeCount, string.Format(local("sc_shop_leftCount"), max(leftCount, 0)));

            if (leftCount > 0)
            {
                _uiState.Change("inStock");
            }
            else
            {
                _uiState.Change("noStock");
            }
        }

        public void BtnExchange()
        {
            if (_itemInfo._exchangeCount - Game_SaveLoad.GetSWShopChangeCount(_itemInfo._itemId) <= 0)
            {
                return;
            }

            if (Game_SaveLoad.rwSWCoin < _itemInfo._coin)
            {
                local("hint_seasonWildpark_coinShortage").showTip(Color.red);
                return;
            }

            // All save-data changes happen before the single save call, so the exchange count, the
            // item and the coin deduction are written together.
            Game_SaveLoad.AddSWShopChangeCount(_itemInfo._itemId);
            Game_CompositeItem.AddItem(_itemInfo._itemData);
            Game_SaveLoad.rwSWCoin -= _itemInfo._coin;
            Game_SaveLoad.save();
            Ex_DataNetOp.SendGameLog(LogTag.Resource, "狩猎场商店", $"{_itemInfo._itemData.itemID}[{_itemInfo._itemData.typeStr}]:{_itemInfo._itemData.num}", LogScene.SeasonWildpark);
            Game_SaveLoad.AddSeasonAchvProgress(Season.eActiveAchvType.SWShopExchange, 1);
            RefreshExchangeCount();
            SWCanvas_ShopView.onRefreshCoin?.Invoke();
            local("hint_coinBuySuccess").showTip(Color.green);
        }

        public void BtnShowIemDesc()
        {
            // Only entries of the item type close other descriptions and open the shop-style
            // description. Every other type uses ShowNotItemDesc.
            if (Game_CompositeItem.eCompositeItem.item == _itemInfo._itemData.rwType)
            {
                closeAllDesc();
                _itemInfo._itemData.ShowItemDesc("shop");
            }
            else
            {
                _itemInfo._itemData.ShowNotItemDesc();
            }
        }
    }
}
