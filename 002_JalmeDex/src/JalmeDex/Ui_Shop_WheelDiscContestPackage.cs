/*
 * Shows one purchasable package of the wheel disc contest: its title, the activity time, how many
 * purchases remain, its price, its reward items and its accumulated-pay widget. The package is
 * chosen by _packIndex into WheelDiscContestIapConfig.Data. OnEnable runs Refresh only while the
 * activity is running; otherwise it hides the panel. Awake subscribes RefreshCount to the config's
 * purchase-success event, and OnDestroy unsubscribes it. The buy button opens the shop's confirm
 * view, and that view's callback starts the purchase.
 */
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Shop_WheelDiscContestPackage : MonoBehaviour
    {
        [SerializeField] private Text _titleText;
        [SerializeField] private Text _timeText;
        [SerializeField] private Text _textCount;
        [SerializeField] private IapBtnPrice _iapCost;
        [SerializeField] private ui_accumulatedPayCost _accumulatedPayCost;
        [SerializeField] private CustomUiState _uiState;
        [SerializeField] private Ui_Item[] _items;
        [SerializeField] private int _packIndex;
        /// <summary>
        /// Cached by Refresh. BtnShowBuyView reads it, so Refresh must have run first.
        /// </summary>
        private WheelDiscContestIapConfig.WheelDiscContestPackageData _iapCfg;

        void OnEnable()
        {
            if (GActivity_WheelDiscContest.rInfo.rIsStartingActivity)
            {
                gameObject.SetActive(true);
                Refresh();
            }
            else
            {
                gameObject.SetActive(false);
                return;
            }
        }

        void Awake()
        {
            WheelDiscContestIapConfig.instance.OnPurchaseSucceed += RefreshCount;
        }
        private void OnDestroy()
        {
            WheelDiscContestIapConfig.instance.OnPurchaseSucceed -= RefreshCount;
        }

        public void Refresh()
        {
            _iapCfg = WheelDiscContestIapConfig.Data[_packIndex];
            // Layout states are named from one, so index 0 selects "package1".
            _uiState.Change($"package{_packIndex + 1}");
            Ex.textSetLocal(_titleText, (("ui_wheelDiscContestIap_title" + (_packIndex + 1))), null);
            _titleText.MyBestFit();
            RefreshTime();
            RefreshCount();
            RefreshPayCost();
            RefreshItem();
            RefreshaccumulatedPayCost();
        }

        private void RefreshTime()
        {
            Ex.textSet(_timeText, GActivity_WheelDiscContest.rInfo.GetStrActivityTime(), null);
            _timeText.MyBestFit();
        }

        private void RefreshCount()
        {
            // Remaining purchases are the configured limit minus the purchases recorded by the
            // activity. For example, a limit of 5 with 2 bought shows "3/5" inside the localized
            // limit text.
            int count = WheelDiscContestIapConfig.Data[_packIndex]._count - GActivity_WheelDiscContest.rInfo.GetBuyCount(_packIndex);
            Ex.textSet(_textCount, string.Format(Ex.local("ui_limitedPurchasing"),
                $"{count}/{WheelDiscContestIapConfig.Data[_packIndex]._count}"), null);
            _textCount.MyBestFit();
        }

        public void RefreshPayCost()
        {
            // Setting the product id and then enabling the component lets IapBtnPrice show the
            // price for that id.
            _iapCost.id = WheelDiscContestIapConfig.Data[_packIndex].rIapId;
            _iapCost.enabled = true;
        }

        public void RefreshaccumulatedPayCost()
        {
            // The accumulated-pay widget is optional, and the Unity object test skips it when it
            // is unassigned.
            if (_accumulatedPayCost)
            {
                _accumulatedPayCost._iapId = WheelDiscContestIapConfig.Data[_packIndex].rIapId;
                _accumulatedPayCost.Refresh();
            }
        }

        private void RefreshItem()
        {
            var data = WheelDiscContestIapConfig.Data[_packIndex]._items;
            // The layout state is clamped to 3–5 columns. Two rewards still pick "itemNum3", seven
            // pick "itemNum5", and four pick "itemNum4".
            int itemNum = 3;
            if (data.Length < 3)
            {
                itemNum = 3;
            }
            else if(data.Length > 5)
            {
                itemNum = 5;
            }
            else
            {
                itemNum = data.Length;
            }
            _uiState.Change($"itemNum{itemNum}");
            // All slots are hidden first, so slots left over from a larger package do not stay
            // visible.
            foreach (var item in _items)
            {
                item.gameObject.SetActive(false);
            }

            // Only as many slots are filled as both the slot array and the reward list allow.
            // Extra rewards get no slot.
            for (int i = 0; i < _items.Length; i++)
            {
                if (i >= data.Length)
                {
                    break;
                }
                var itemIcon = _items[i]._icon;
                var itemCount = _items[i]._textNum;
                data[i].SetIcon(itemIcon, 128f);
                Ex.textSet(itemCount, "x" + data[i].num.ToString(), null);
                itemCount.MyBestFit();
                _items[i].gameObject.SetActive(true);
            }
        }

        public void BtnShowBuyView()
        {
            Ui_Shop.Inst.ShowWheelDiscContestPackage(_iapCfg._items, _packIndex, _iapCfg.rIapId,
                () =>
                {
                    // The purchase starts only after the confirm view invokes this callback. A
                    // successful purchase reaches RefreshCount through the event subscribed in
                    // Awake.
                    WheelDiscContestIapConfig.instance.Purchase(_packIndex, null);
                });
        }
    }
}
