/*
 * Lists the activity's exchange rewards and carries out an exchange. Rows are pooled clones of a
 * hidden template. Refresh rebuilds them from the exchange config after a daily reset check, and
 * each row's button calls back with its config index. OnBtnExchange checks the exchange limit and
 * the held consume items, then grants the reward, lowers the consume count and records the
 * exchange. It then saves and refreshes both this list and the parent panel.
 */
using CommonCode;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_ExchangeActivity_Exchange : MonoBehaviour
    {
        [SerializeField]
        private Ui_ExchangeActivity _root;
        [SerializeField]
        private Text _timeText;
        [SerializeField]
        private Ui_ExchangeActivity_ExchangeItem _item;
        private List<Ui_ExchangeActivity_ExchangeItem> _items = new List<Ui_ExchangeActivity_ExchangeItem>();
        [SerializeField]
        private Color _exchangeBtnLockColor;
        [SerializeField]
        private Color _exchangeBtnUnlockColor;
        [SerializeField]
        private GameObject _btnClose;

        private void Awake()
        {
            // The template is only a source for clones and stays hidden.
            _item.gameObject.SetActive(false);

            _timeText.textSet(Vals_GameActivity.Inst.rExchangeActivityCfg.GetStrExchangeActivityTime());
            _timeText.MyBestFit();
        }

        private void OnEnable()
        {
            // Checked before Refresh so the counts shown reflect any daily reset.
            Game_SaveLoad.checkDailyReset();
            Refresh();
        }

        private void Refresh()
        {
            _btnClose.SetActive(Vals_GameActivity.Inst.rExchangeActivityCfg.rIsStartingActivity);

            var _cfgs = Vals_GameActivity.Inst.rExchangeActivityCfg._exchangeCfg._data;

            // Every pooled row is hidden first; RefreshItem shows only the rows it fills, so spare
            // rows stay hidden.
            foreach (var item in _items)
            {
                item.gameObject.SetActive(false);
            }

            for (int i = 0; i < _cfgs.Length; i++)
            {
                if(i >= _items.Count)
                {
                    // The pool grows only when the config has more entries than existing rows;
                    // clones share the template's parent.
                    var temp = GameObject.Instantiate(_item, _item.transform.parent);
                    _items.Add(temp);
                }
                RefreshItem(_items[i], _cfgs[i]);
                _items[i]._btnExchange.onClick.RemoveAllListeners();
                // Lets the row's button handler pass this entry's index back to OnBtnExchange.
                _items[i]._index = i;
            }

        }

        public void OnBtnExchange(int cfgIndex)
        {
            var cfg = Vals_GameActivity.Inst.rExchangeActivityCfg._exchangeCfg._data[cfgIndex];
            var consumeCount = Vals_GameActivity.Inst.rExchangeActivityCfg.GetExchangeActivityConsumeCount(cfg._consumeID);
            // The limit is checked before the cost, so a maxed entry reports the limit even when
            // items are also short.
            if (Vals_GameActivity.Inst.rExchangeActivityCfg.GetExchangeActivityExchangeCount(cfg) >= cfg._exchangeNum)
            {
                Ex.showTip(Ex.local("tip_exchangeActivity_exchangeCountMax"), Color.red, false);
                return;
            }

            if (Vals_GameActivity.Inst.rExchangeActivityCfg.GetExchangeActivityConsumeCount(cfg._consumeID) < cfg._consumeNum)
            {
                Ex.showTip(Ex.local("tip_exchangeActivity_lackProps"), Color.red, false);
                return;
            }

            var exchangeCount = Vals_GameActivity.Inst.rExchangeActivityCfg.GetExchangeActivityExchangeCount(cfg);

            Game_CompositeItem.AddItem(cfg._itemData);
            // Uses the count read before the reward was added; 12 held with a cost of 5 leaves 7.
            Vals_GameActivity.Inst.rExchangeActivityCfg.SetExchangeActivityConsumeCount(cfg._consumeID, consumeCount - cfg._consumeNum);
            Vals_GameActivity.Inst.rExchangeActivityCfg.SetExchangeActivityExchangeCount(cfg);
            // Saved before refreshing, so the displayed state matches what was stored.
            Game_SaveLoad.save();
            Refresh();
            _root.Refresh();

            Game_SaveLoad.checkDailyReset();
            Ex.showTip(Ex.local("tip_exchangeActivity_exchangeFinish"), Color.green, true);
        }

        public void RefreshItem(Ui_ExchangeActivity_ExchangeItem item, ExchangeActivity_ExchangeCfg cfg)
        {
            var consumeItem = _root._uiConsume.find(val => val._consumeID == cfg._consumeID);
            item._consumeIcon.sprite = consumeItem._icon;
            item._consumeCount.textSet("x" + cfg._consumeNum.ToString());
            item._awardNum.textSet("x" + cfg._itemData.num.ToString());
            // Remaining exchanges are the limit minus the exchanges done, passed through max(0).
            item._textResidueCount.textSet(string.Format(CommonCode.Ex.local("ui_dailyPack_buyCount"), (cfg._exchangeNum - Vals_GameActivity.Inst.rExchangeActivityCfg.GetExchangeActivityExchangeCount(cfg)).max(0)));
            // The unlock colour means the cost is affordable and the limit is not reached. The
            // colour alone does not block a click; OnBtnExchange checks both conditions again.
            bool active = Vals_GameActivity.Inst.rExchangeActivityCfg.GetExchangeActivityConsumeCount(cfg._consumeID) >= cfg._consumeNum && Vals_GameActivity.Inst.rExchangeActivityCfg.GetExchangeActivityExchangeCount(cfg) < cfg._exchangeNum;
            item._btnExchange.GetComponent<Image>().color = active ? _exchangeBtnUnlockColor : _exchangeBtnLockColor;
            // Reset because rows are reused; without it the 1.3 factor below would compound to
            // 1.69 on the next refresh.
            item._icon.transform.localScale = Vector3.one;
            // Gold, gem and coin rewards use the enum name as the localisation key and the item
            // data's own icon.
            if (cfg._itemData.rwType == Game_CompositeItem.eCompositeItem.gold)
            {
                item._textName.textSetLocal(Game_CompositeItem.eCompositeItem.gold.ToString());
                item._icon.sprite = cfg._itemData.GetIcon();
                item.gameObject.SetActive(true);
            }
            else if (cfg._itemData.rwType == Game_CompositeItem.eCompositeItem.gem)
            {
                item._textName.textSetLocal(Game_CompositeItem.eCompositeItem.gem.ToString());
                item._icon.sprite = cfg._itemData.GetIcon();
                item.gameObject.SetActive(true);
            }
            else if (cfg._itemData.rwType == Game_CompositeItem.eCompositeItem.coin)
            {
                item._textName.textSetLocal(Game_CompositeItem.eCompositeItem.coin.ToString());
                item._icon.sprite = cfg._itemData.GetIcon();
                item.gameObject.SetActive(true);
            }
            else
            {
                var pfb = Game_Item.getPfb(cfg._itemData.itemID);
                // With no prefab for the item id, the row is never activated and stays hidden from
                // Refresh.
                if(pfb != null)
                {
                    item._textName.textSetLocal(pfb.rGameName);
                    item._icon.sprite = pfb.rIcon;
                    item._icon.transform.localScale *= 1.3f;
                    item.gameObject.SetActive(true);
                }
            }
            item._icon.SetNativeSize();
        }
    }
}
