/*
 * Runs the season-4 shop window, which has two tabs (index 0 is the random shop, index 1 the
 * common shop) and a shared buy-button bar that the item panels drive. OnEnable locks the random
 * tab from club and battle state. costMul derives a price multiplier from the same state and
 * caches it until the object is disabled. Show resets the common-shop purchase record when the
 * configured version changes, places the canvas under Season4Canvas and opens the common tab,
 * while Hide restores the map's top bar and close button. Panels call ShowBuyBtt with a cost and a
 * callback, and BuyBttClick forwards the press to that callback.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using Season2;
using JalmeDex;
using System;
using UnityEngine;
using UnityEngine.UI;


namespace Season4
{
    [Path("Canvas_S4/S4ShopCanvas", true, true)]
    public class S4ShopCanvas : AComCanvas<S4ShopCanvas>
    {
        /// <summary>
        /// tabs, tabSels and panels are parallel arrays indexed by tab, and ShowTab loops over
        /// tabs.Length, so the other two must be at least that long.
        /// </summary>
        public GameObject[] tabs;
        public GameObject[] tabSels;
        public GameObject[] panels;
        /// <summary>
        /// Shown in place of tab 0's buttons while the random shop is locked.
        /// </summary>
        public GameObject randLockTab;

        public GameObject buyBttsRoot;
        public GameObject enoughRoot;
        public GameObject notEnoughRoot;
        public S4MapMoneyShow moneyShow;

        public Text[] costTxts;
        /// <summary>
        /// onInit binds each non-null entry to the main camera.
        /// </summary>
        public Canvas[] canvases;

        private int _nowTabIndex = 0;
        /// <summary>
        /// Set by each ShowBuyBtt call, which replaces the previous callback, and invoked by
        /// BuyBttClick.
        /// </summary>
        private Action _onBuyBttClick = null;
        private bool _randIsLock = false;

        private float _costMul = 0;
        private bool _hasCalCostMul = false;
        public float costMul
        {
            // Computed on the first read after enabling: the shop discount when the player has a
            // club and is in battle, otherwise 1. OnDisable clears the flag so the next enable
            // recomputes it. Example: a discount of 0.8 turns a cost of 100 into 80 in
            // S4ShopComItem.Init.
            get
            {
                if (_hasCalCostMul == false)
                {
                    _hasCalCostMul = true;
                    if (Season4Data.Data.HasClub() && Season4Data.Data.IsInBattle())
                    {
                        _costMul = Season4Data.Data.GetShopDiscount();
                    }
                    else
                    {
                        _costMul = 1f;
                    }
                }
                return _costMul;
            }
        }

        protected override void onInit()
        {
            base.onInit();
            foreach (var c in canvases)
            {
                if (c != null)
                {
                    c.worldCamera = Camera.main;
                    c.planeDistance = 1;
                }
            }
        }

        private void Start()
        {
            Game_SaveLoad.addUIItem(gameObject, Hide);
        }

        private void OnDisable()
        {
            _hasCalCostMul = false;
        }

        /// <summary>
        /// The random tab is unlocked only when the player has a club and is in battle, the same
        /// condition costMul uses for the discount. Every other case locks it.
        /// </summary>
        private void OnEnable()
        {
            if (Season4Data.Data.HasClub() == false)
            {
                _randIsLock = true;
                return;
            }

            if (Season4Data.Data.IsInBattle())
            {
                _randIsLock = false;
                return;
            }

            _randIsLock = true;
        }

        public void BuyBttClick()
        {
            _onBuyBttClick?.Invoke();
        }

        public void ShowBuyBtt(int cost, Action onBuyBttClick)
        {
            _onBuyBttClick = onBuyBttClick;
            buyBttsRoot.SetActive(true);

            foreach (var t in costTxts)
            {
                t.text = $"{cost}";
            }

            // Only a cost strictly above the season-4 money shows the not-enough state. With 50
            // money, a cost of 50 still shows enoughRoot.
            if (cost > Season4Data.Data.self.money)
            {
                enoughRoot.SetActive(false);
                notEnoughRoot.SetActive(true);
            }
            else
            {
                enoughRoot.SetActive(true);
                notEnoughRoot.SetActive(false);
            }
        }

        /// <summary>
        /// Static entry point for callers that may run when no shop instance exists.
        /// </summary>
        public static void HideBuyBttIfNotNull()
        {
            if (IsNullInstance() == false)
            {
                instance.HideBuyBtt();
            }
        }

        public void HideBuyBtt()
        {
            buyBttsRoot.SetActive(false);
        }


        /// <summary>
        /// When the stored version differs from the config, the new version is stored, the
        /// common-shop purchase list is cleared and saved. Common items then show their full count
        /// again, because S4ShopComItem.HasBuy reads that list.
        /// </summary>
        private void CheckComShopVersion()
        {
            if (Season4Data.Data.self.comShopVersion != SingletonConfig<S4ShopConfig>.instance.comShopVersion)
            {
                Season4Data.Data.self.comShopVersion = SingletonConfig<S4ShopConfig>.instance.comShopVersion;
                Season4Data.Data.self.comShoBuys.Clear();
                Season4Dao.SaveSelf(false);
            }
        }

        public void Show()
        {
            // Runs before ShowComShop, because activating the common panel refreshes its items,
            // and they read the purchase list while initialising.
            CheckComShopVersion();
            HideBuyBtt();
            gameObject.SetActive(true);
            this.transform.SetParent(Season4Canvas.instance.transform);
            this.transform.localPosition = Vector3.zero;
            ShowComShop();

            // The map's close button and top bar stay hidden while the shop is open, and Hide
            // turns them back on.
            if (MapCanvas.IsNotNull())
            {
                MapCanvas.instance.ShowCloseBtt(false);
                MapCanvas.instance.scrollController.topRt.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Closes open descriptions and the buy bar, because they belong to the previous selection.
        /// The active tab shows its selected marker and panel, and every other tab shows its plain
        /// button. When the random shop is locked, tab 0's buttons are hidden and randLockTab is
        /// shown, whichever index was requested.
        /// </summary>
        private void ShowTab(int index)
        {
            HidePopDes();
            HideBuyBtt();
            _nowTabIndex = index;
            for (int i = 0; i < tabs.Length; i++)
            {
                tabs[i].SetActive(i != index);
                tabSels[i].SetActive(i == index);
                panels[i].SetActive(i == index);
            }

            if (_randIsLock)
            {
                randLockTab.SetActive(true);
                tabs[0].SetActive(false);
                tabSels[0].SetActive(false);
            }
            else
            {
                randLockTab.SetActive(false);
            }
        }

        public void ShowComShop()
        {
            // Index 1 is the common-shop tab and index 0 the random-shop tab.
            ShowTab(1);
        }

        public void ShowRandShop()
        {
            ShowTab(0);
        }

        /// <summary>
        /// Closes the book, rune and equip description popups and the shop-item description canvas
        /// if any is open.
        /// </summary>
        private void HidePopDes()
        {
            if (Ui_Desc_ItemBook.hasInst)
            {
                Ui_Desc_ItemBook.Inst.ui_destroy();
            }

            if (Ui_Desc_ItemRune.hasInst)
            {
                Ui_Desc_ItemRune.Inst.ui_destroy();
            }

            if (Ui_Desc_ItemEquip.hasInst)
            {
                Ui_Desc_ItemEquip.Inst.ui_destroy();
            }

            S4ShopItemDesShowCanvas.HideIfNotNull();
        }

        public void Hide()
        {
            if (MapCanvas.IsNotNull())
            {
                MapCanvas.instance.scrollController.topRt.gameObject.SetActive(true);
                MapCanvas.instance.ShowCloseBtt(true);
            }

            HidePopDes();
            ui_destroy();
        }
    }
}
