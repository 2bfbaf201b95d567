/*
 * Drives one daily-pack group in the shop: a set of IAP_DailyPackData tiers for one pack type that
 * the player browses with left and right buttons. Init must run first. It stores the tiers, picks
 * the starting tier (cfgIndex, or 0), binds the IAP price labels to that tier's product id, and
 * then runs CheckBtn and CheckBuyCount. CheckBtn handles the unlock-level lock and CheckBuyCount
 * handles the remaining daily purchase count. The two methods share isLockLevel and isLockCount,
 * so they must be called in that order. Purchases and the lock-time text are handed to the owning
 * Ui_Shop_dailyPack.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Shop_dailyPack_Group : MonoBehaviour
    {
        [SerializeField]
        Ui_Shop_dailyPack _root;
        [SerializeField]
        GameObject _lockFrame;
        [SerializeField]
        GameObject _btn_level;
        [SerializeField]
        GameObject _lockBuy;
        [SerializeField]
        Button _btn_left;
        [SerializeField]
        Button _btn_right;
        [SerializeField]
        Button _btnBuy;
        [SerializeField]
        Text _levelText;
        [SerializeField]
        Text _buyCountText;
        [SerializeField]
        Text _lockTime;
        [SerializeField]
        IapBtnPrice _buyIapText;
        [SerializeField]
        ui_accumulatedPayCost _accumulatedPayCost;

        /// <summary>
        /// Localization keys. Init indexes them by the tier index, while ClickBtnRefresh indexes
        /// them by the tier's _quality; both values must stay in 0..2.
        /// </summary>
        string[] _levelDesc = { "ui_desc_low", "ui_desc_middle", "ui_desc_high" };
        int _curLevelIndex = 0;
        bool isLockCount = false; // 锁定次数
        bool isLockLevel = false; // 锁定等级
        IAP_DailyPackData[] _data;
        eItemType _packType;
        long _nowTime;
        /// <summary>
        /// -1 starts at the first tier; any other value is the starting tier index and must be less
        /// than the number of tiers passed to Init.
        /// </summary>
        [SerializeField]
        int cfgIndex = -1;
        public void Init(IAP_DailyPackData[] data, eItemType packType)
        {
            // Only the count lock is cleared here. CheckBtn reads isLockCount before CheckBuyCount
            // recomputes it.
            isLockCount = false;
            _data = data;
            _packType = packType;

            // An empty tier array hides the whole group and skips all binding, so every later
            // handler assumes Init received at least one tier.
            if (_data.Length == 0)
            {
                gameObject.SetActive(false);
                return;
            }

            if (_data.Length == 1)
            {
                if (_btn_level)
                {
                    _btn_level.SetActive(false);
                }
                if (_btn_left)
                {
                    _btn_left.gameObject.SetActive(false);
                }
                if (_btn_right)
                {
                    _btn_right.gameObject.SetActive(false);
                }
            }
            else
            {
                if (_btn_level)
                {
                    _btn_level.SetActive(true);
                }
                if (_btn_left)
                {
                    _btn_left.gameObject.SetActive(true);
                }
                if (_btn_right)
                {
                    _btn_right.gameObject.SetActive(true);
                }
                // With several tiers, left starts disabled and right is enabled further down,
                // which matches starting on the first tier.
                if (_btn_left)
                {
                    _btn_left.interactable = false;
                }
            }
            if (cfgIndex == -1)
            {
                _curLevelIndex = 0;
            }
            else
            {
                _curLevelIndex = cfgIndex;
            }
            // The main price label always follows the product id of the current tier.
            _buyIapText._productID = _data[_curLevelIndex]._iapProps._id;
            _buyIapText.enabled = true;
            if(_accumulatedPayCost)
            {
                _accumulatedPayCost._iapId = _data[_curLevelIndex]._iapProps._id;
                _accumulatedPayCost.Refresh();
            }
            if (_btn_right)
            {
                _btn_right.interactable = true;
            }
            if (_levelText)
            {
                Ex.textSetLocal(_levelText, _levelDesc[_curLevelIndex], LangPack.rFontL);
            }
            // _lockBuy is shown by default; CheckBtn or CheckBuyCount hides it again when the tier
            // can be bought.
            _lockBuy.SetActive(true);
            // Purchase-count key: the pack type name, plus "_{sharePurchaseId}" when that id is
            // nonzero. For example, id 2 gives "Type_2" and id 0 gives "Type", so tiers with the
            // same id share one counter.
            string analysisPackType = _packType.ToString();
            if (_data[_curLevelIndex]._sharePurchaseId != 0)
            {
                analysisPackType += $"_{_data[_curLevelIndex]._sharePurchaseId}";
            }
            Ex.textSet(_buyCountText, string.Format(Ex.local("ui_dailyPack_buyCount"), Game_SaveLoad.GetDailyPackCount(analysisPackType, Vals.Inst._exVals._dailyPackCount)), LangPack.rFontL);
            // CheckBtn must run first: CheckBuyCount shows the buy button again only when
            // isLockLevel is false, and CheckBtn sets that flag.
            CheckBtn();
            CheckBuyCount();
        }
        public void ui_btnLeft()
        {
            // Already on the first tier, so nothing changes.
            if (_curLevelIndex - 1 < 0)
            {
                return;
            }
            _curLevelIndex--;
            if(_curLevelIndex == 0)
            {
                _btn_left.interactable = false;
            }
            _btn_right.interactable = true;
            // While the root's panel is open, ui_btnBuy passes the tier just selected to the root.
            // This happens before the price labels are rebound.
            if (_root._uiPanel.gameObject.activeSelf)
            {
                ui_btnBuy();
            }
            // The product id is assigned before the disable/enable toggle, so the re-enabled label
            // sees the new id.
            _buyIapText._productID = _data[_curLevelIndex]._iapProps._id;
            // hack: 调用一些刷新
            _buyIapText.enabled = false;
            _buyIapText.enabled = true;
            if (_accumulatedPayCost)
            {
                _accumulatedPayCost._iapId = _data[_curLevelIndex]._iapProps._id;
                _accumulatedPayCost.Refresh();
            }
            CheckBtn();
            CheckBuyCount();
            // This rewrites the level text using the new tier's _quality, not its index.
            ClickBtnRefresh();
        }

        public void ui_btnRight()
        {
            // For 3 tiers, moving from index 1 to 2 passes this guard and then disables right,
            // because 2 == Length - 1.
            if (_curLevelIndex + 1 >= _data.Length)
            {
                return;
            }
            _curLevelIndex++;
            if (_curLevelIndex == _data.Length - 1)
            {
                _btn_right.interactable = false;
            }
            _btn_left.interactable = true;
            if (_root._uiPanel.gameObject.activeSelf)
            {
                ui_btnBuy();
            }
            _buyIapText._productID = _data[_curLevelIndex]._iapProps._id;
            // hack: 调用一些刷新
            _buyIapText.enabled = false;
            _buyIapText.enabled = true;
            if (_accumulatedPayCost)
            {
                _accumulatedPayCost._iapId = _data[_curLevelIndex]._iapProps._id;
                _accumulatedPayCost.Refresh();
            }
            CheckBtn();
            CheckBuyCount();
            ClickBtnRefresh();
        }
        public void ui_btnLock()
        {
            // The level lock takes priority over the count lock; with neither lock set, no tip is
            // shown.
            if (isLockLevel)
            {
                var str = string.Format(Ex.local("ui_dailyPack_tipLockLevel"), _data[_curLevelIndex]._unlockLevel);
                Ex.showTip(str, Color.red);
            }
            else if (isLockCount)
            {
                var str = Ex.local("ui_dailyPack_tipLockCount");
                Ex.showTip(str, Color.red);
            }
        }
        public void ClickBtnRefresh()
        {
            Ex.textSetLocal(_levelText, _levelDesc[_data[_curLevelIndex]._quality], LangPack.rFontL);
        }
        public void CheckBtn()
        {
            // While count-locked, only the lock frame follows the level check. The buy buttons
            // stay as CheckBuyCount left them, and isLockLevel is not updated on this path.
            if (isLockCount)
            {
                if (Check.isDailyPackUnlocked(_data[_curLevelIndex]._unlockLevel))
                {
                    _lockFrame.SetActive(false);
                }
                else
                {
                    _lockFrame.SetActive(true);
                }
            }
            else
            {
                if (Check.isDailyPackUnlocked(_data[_curLevelIndex]._unlockLevel))
                {
                    _btnBuy.gameObject.SetActive(true);
                    _lockBuy.gameObject.SetActive(false);
                    _lockFrame.SetActive(false);
                    isLockLevel = false;
                }
                else
                {
                    // Level-locked: the buy button is hidden, and _lockBuy shows the remaining
                    // count in _lockTime and its own price label.
                    _btnBuy.gameObject.SetActive(false);
                    _lockBuy.gameObject.SetActive(true);
                    string analysisPackType = _packType.ToString();
                    if (_data[_curLevelIndex]._sharePurchaseId != 0)
                    {
                        analysisPackType += $"_{_data[_curLevelIndex]._sharePurchaseId}";
                    }
                    Ex.textSet(_lockTime, string.Format(Ex.local("ui_dailyPack_buyCount"), Game_SaveLoad.GetDailyPackCount(analysisPackType, Vals.Inst._exVals._dailyPackCount)), LangPack.rFontL);
                    // _lockBuy must have a child named "text_buy". Its IapBtnPrice is added on
                    // first use and reused afterwards, and it always copies _buyIapText's product
                    // id so both labels show the same product.
                    var finText = _lockBuy.transform.Find("text_buy").gameObject.GetComponent<IapBtnPrice>();
                    if (finText == null)
                    {
                        finText = _lockBuy.transform.Find("text_buy").gameObject.AddComponent<IapBtnPrice>();
                        finText._productID = _buyIapText._productID;
                        finText.enabled = true;
                        if (_accumulatedPayCost)
                        {
                            _accumulatedPayCost._iapId = _data[_curLevelIndex]._iapProps._id;
                            _accumulatedPayCost.Refresh();
                        }
                    }
                    else
                    {
                        finText._productID = _buyIapText._productID;
                        // hack: 调用一些刷新
                        finText.enabled = false;
                        finText.enabled = true;
                        if (_accumulatedPayCost)
                        {
                            _accumulatedPayCost._iapId = _data[_curLevelIndex]._iapProps._id;
                            _accumulatedPayCost.Refresh();
                        }
                    }
                    _lockFrame.SetActive(true);
                    isLockLevel = true;
                }
            }

        }
        // 检查购买礼包次数
        public void CheckBuyCount()
        {
            string analysisPackType = _packType.ToString();
            if (_data[_curLevelIndex]._sharePurchaseId != 0)
            {
                analysisPackType += $"_{_data[_curLevelIndex]._sharePurchaseId}";
            }
            // A remaining count of zero or less puts the group into the count lock, using the
            // daily allowance from _dailyPackCount.
            if (Game_SaveLoad.GetDailyPackCount(analysisPackType, Vals.Inst._exVals._dailyPackCount) <= 0)
            {
                _lockBuy.SetActive(true);
                var finText = _lockBuy.transform.Find("text_buy").gameObject.GetComponent<IapBtnPrice>();
                if (finText == null)
                {
                    finText = _lockBuy.transform.Find("text_buy").gameObject.AddComponent<IapBtnPrice>();
                    finText._productID = _buyIapText._productID;
                    finText.enabled = true;
                    if (_accumulatedPayCost)
                    {
                        _accumulatedPayCost._iapId = _data[_curLevelIndex]._iapProps._id;
                        _accumulatedPayCost.Refresh();
                    }
                }
                else
                {
                    finText._productID = _buyIapText._productID;
                    finText.enabled = false;
                    finText.enabled = true;
                    if (_accumulatedPayCost)
                    {
                        _accumulatedPayCost._iapId = _data[_curLevelIndex]._iapProps._id;
                        _accumulatedPayCost.Refresh();
                    }

                }
                _btnBuy.gameObject.SetActive(false);
                isLockCount = true;
                // _lockTime is cleared here, overwriting any count text CheckBtn wrote, and is
                // then registered with the root through AddUpTimeText.
                Ex.textSet(_lockTime, string.Empty);
                _root.AddUpTimeText(_lockTime);
            }
            else
            {
                Ex.textSet(_buyCountText, string.Format(Ex.local("ui_dailyPack_buyCount"), Game_SaveLoad.GetDailyPackCount(analysisPackType, Vals.Inst._exVals._dailyPackCount)), LangPack.rFontL);
                // Having purchases left is not enough: the buy button returns only if the tier is
                // also level-unlocked.
                if (!isLockLevel)
                {
                    _btnBuy.gameObject.SetActive(true);
                    _lockBuy.SetActive(false);
                }
                isLockCount = false;
            }
        }
        /// <summary>
        /// Re-runs both checks in the required order without rebinding tiers or changing the
        /// selection.
        /// </summary>
        public void Refresh()
        {
            CheckBtn();
            CheckBuyCount();
        }

        public void ui_btnBuy()
        {
            // The purchase itself is delegated to the root with the current tier and the group's
            // pack type.
            _root.PuyDailyPack(_data[_curLevelIndex], _packType);

        }
    }
}
