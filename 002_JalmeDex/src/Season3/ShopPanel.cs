/*
 * Season 3 shop list that pools one ShopPanel_Item per shop config entry and shows the player's
 * count of "equip_smelt_legendEssence". While enabled, the count refreshes whenever items raise
 * onRefreshBuyNum. Show runs the daily reset check before building items, then registers with
 * Game_SaveLoad's UI list with Hide as the callback; Hide unregisters it.
 */
using System.Collections.Generic;
using System.Linq;
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using Ex = CommonCode.Ex;

namespace Season3
{
    public class ShopPanel : MonoBehaviour
    {
        [SerializeField]
        private ShopPanel_Item _item;
        [SerializeField]
        private Text _textSmeltNum;

        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable means only an enabled panel reacts to
        /// the event.
        /// </summary>
        private void OnEnable()
        {
            ShopPanel_Item.onRefreshBuyNum += RefreshSmeltNum;
        }

        private void OnDisable()
        {
            ShopPanel_Item.onRefreshBuyNum -= RefreshSmeltNum;
        }

        private void Start()
        {
            _item.gameObject.SetActive(false);
        }

        List<ShopPanel_Item> _items = new List<ShopPanel_Item>();

        public void InitItem()
        {
            // The daily reset check runs first, before any item is initialized from config.
            Game_SaveLoad.checkDailyReset();
            
            var cfg = SingletonConfig<Season3Config>.instance.shopConfig;
            for (int i = 0; i < cfg.Length; i++)
            {
                // Items are reused by index, and a clone is added only when the config has more
                // entries than the pool.
                if (_items.Count <= i)
                {
                    var item = Instantiate(_item, _item.transform.parent);
                    _items.Add(item);
                }
                
                _items[i].Init(cfg[i]);
                _items[i].gameObject.SetActive(true);
            }
        }

        public void Show()
        {
            InitItem();
            RefreshSmeltNum();
            gameObject.SetActive(true);
            Game_SaveLoad.addUIItem(gameObject, Hide);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            Game_SaveLoad.removeUIItem(gameObject);
        }

        public void RefreshSmeltNum()
        {
            var count = Game_SaveLoad.getItemNumInAnyGroup("equip_smelt_legendEssence");
            Ex.textSet(_textSmeltNum, count.ToString(), LangPack.rFontS);
            TextBestFitExtention.MyBestFit(_textSmeltNum);
        }
    }
}
