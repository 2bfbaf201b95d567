/*
 * Displays one shop entry and performs its purchase. Init takes an S4ShopItemSetting, computes the
 * discounted cost and dispatches by type to a Show method that sets icon, name, quality and
 * remaining count. An entry whose key is already in the random or common purchase list gets a
 * count of 0 and shows the sold-out root. Buy checks season-4 money, grants the reward by type,
 * records the purchase, deducts the money, adds task progress, saves and sends an analytics event.
 * Select switches the highlighted look, and clicks go to onClickEvent for the owning panel.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using Season2;
using JalmeDex;
using System;
using UnityEngine;
using UnityEngine.UI;
using Ex = JalmeDex.Ex;


namespace Season4
{
    public class S4ShopComItem : AS4ShopItem
    {
        public Action<S4ShopComItem> onClickEvent;
        public RectTransform iconRoot;
        /// <summary>
        /// Offset applied to iconRoot by Init when the entry grants more than one unit.
        /// </summary>
        public Vector2 mulCountPos = new Vector2(0, -20f);

        public GameObject selectBorder;
        public Sprite goldSprite;
        public Sprite gemSprite;
        /// <summary>
        /// goldSize, gemSize, bossTicket and dungeonShardSize are the square icon sizes used for
        /// gold, gem, S3Boss and DungeonShard entries.
        /// </summary>
        public float goldSize = 100;
        public float gemSize = 100;
        public float bossTicket = 100;
        public float dungeonShardSize = 100;

        public GameObject canBuyRoot;
        public GameObject noBuyRoot;
        public Image noBuyIconImg;

        /// <summary>
        /// Every background gets the same quality colour and random rotation in Init, and the first
        /// one's colour tints the glow when selected.
        /// </summary>
        public Image[] bgs;

        [SerializeField] private Button _button;
        [SerializeField] private Image _icon;
        [SerializeField] private Image _iconCover;
        [SerializeField] private Image _iconShadow;
        [SerializeField] private Text _name;
        /// <summary>
        /// Range in degrees, x to y, for the random Z rotation given to the backgrounds.
        /// </summary>
        [SerializeField] private Vector2 _rotateRage;
        /// <summary>
        /// Rest position and scale of the icon, restored when the entry is deselected.
        /// </summary>
        [SerializeField] private Vector3 _oriIconPos;
        [SerializeField] private Vector3 _oriIconScale;

        [SerializeField] private Text _coinCost;
        [SerializeField] private Text _leftCountTxt;

        /// <summary>
        /// Level used when generating equipment or runes, taken from the setting or, for books,
        /// from the book prefab.
        /// </summary>
        private ObscuredInt _lv;

        private eItemQuality _itemQuality;
        private Game_Item _item;

        /// <summary>
        /// For equipment, a generated equip string used for the description popup. For other items,
        /// the item name.
        /// </summary>
        private string _itemStr = string.Empty;

        /// <summary>
        /// Chooses whether AddBuy and HasBuy use the random-shop or the common-shop purchase list.
        /// </summary>
        private bool _randShop = false;
        private S4ShopItemSetting _shopItem = null;
        /// <summary>
        /// Final price after costMul, never below 1.
        /// </summary>
        private ObscuredInt _cost = 0;
        [NonSerialized] public int gIndex;

        /// <summary>
        /// Either the setting's count or 0 if already bought; 0 shows the sold-out root.
        /// </summary>
        private int _leftCount = 0;

        public S4ShopItemSetting shopItem
        {
            get { return _shopItem; }
        }

        public int leftCount
        {
            get { return _leftCount; }
        }

        public int cost
        {
            get { return _cost; }
        }

        public string itemStr
        {
            get { return _itemStr; }
        }

        public Game_Item item
        {
            get { return _item; }
        }

        private bool _select = false;

        public bool isSelect
        {
            get { return _select; }
        }

        private void Start()
        {
            _button.onClick.AddListener(() => { this.OnClick(); });
        }

        /// <summary>
        /// Called after a successful purchase to switch the entry to sold-out without re-running
        /// Init.
        /// </summary>
        public void SetAsNoBuy()
        {
            _leftCount = 0;
            _leftCountTxt.text = "X" + _leftCount.ToString();
            noBuyRoot.SetActive(true);
            canBuyRoot.SetActive(false);
        }

        /// <summary>
        /// Returns false without charging when money is short or shard storage would overflow.
        /// Otherwise it grants _shopItem.count units, records the purchase and charges cost once
        /// for the whole bundle.
        /// </summary>
        public bool Buy()
        {
            if (cost > Season4Data.Data.self.money)
            {
                return false;
            }

            string buyType;
            switch (_shopItem.type)
            {
                case S4ShopItemType.Gold:
                    // Gold and gem purchases are recorded under the fixed keys "gold" and "gem",
                    // which ShowGold and ShowGem also check. Buying one gold entry therefore marks
                    // every gold entry in the same shop as sold out.
                    Game_SaveLoad.rwGold = Game_SaveLoad.rwGold + _shopItem.count;
                    AddBuy("gold");
                    buyType = "gold";
                    break;

                case S4ShopItemType.Gem:
                    Game_SaveLoad.rwGem = Game_SaveLoad.rwGem + _shopItem.count;
                    AddBuy("gem");
                    buyType = "gem";
                    break;

                case S4ShopItemType.DungeonShard:
                    var group = SingletonConfig<S4ShopConfig>.instance.GetDunShardGroup(_shopItem.itemName);
                    // The capacity check runs before anything is recorded or charged. If current
                    // shards plus count exceed the maximum, a tip and sound play and nothing
                    // changes.
                    if (Game_SaveLoad.getTotalShardNums() + _shopItem.count > Game_SaveLoad._maxShardNum)
                    {
                        Ex.showTip(Ex.local("ui_tip_dungeonShardFull"), Color.yellow, true, false, Color.clear);
                        Ex.fmod_eventPlay("", "UI/rune_equiped_wrong", Vector3.zero);
                        return false;
                    }

                    buyType = _shopItem.itemName;
                    AddBuy(_shopItem.itemName);
                    // Each unit is an independent random draw from the group's pool with
                    // replacement, so a count of 3 may give the same shard twice.
                    for (int i = 0; i < _shopItem.count; i++)
                    {
                        int r = UnityEngine.Random.Range(0, group.shardPool.Count);
                        Game_SaveLoad.addDungeonShard(group.shardPool[r], 1);
                    }

                    break;

                case S4ShopItemType.S3Boss:
                    buyType = _shopItem.itemName;
                    AddBuy(_shopItem.itemName);

                    // Each unit is matched first against the normal and hidden season-3 tickets.
                    // Any other name is resolved to a boss through the season-3 battle config's
                    // drop-ticket lookup, and one ticket for that boss is added.
                    for (int i = 0; i < _shopItem.count; i++)
                    {
                        if (_shopItem.itemName == SingletonConfig<S4ShopConfig>.instance.s3NormalTicket)
                        {
                            Season3.Season3Dao.AddTicket(1, true);
                            continue;
                        }
                        if (_shopItem.itemName == SingletonConfig<S4ShopConfig>.instance.s3HideTicket)
                        {
                            Season3.Season3Dao.AddHideBossBattleTicket("boss_s3_high2", 1, true);
                            continue;
                        }


                        Season3.Season3Dao.AddBossTicketCount(
                            SingletonConfig<Season3.Season3BattleConfig>.instance.GetBossDataLevelByDropTicketItem(_shopItem.itemName)._bossName, 1, true);
                    }
                    
                    break;

                default:
                    buyType = _shopItem.itemName;
                    AddBuy(_shopItem.itemName);
                    for (int i = 0; i < _shopItem.count; i++)
                    {
                        // A fresh equipment piece is generated per unit from the first field of
                        // _itemStr at the stored level and quality. Each bought piece is
                        // independent of the display string built in ShowItem.
                        if (_item.rType == eItemType.equip)
                        {
                            var itemName = Ex.toItemData(_itemStr)[0];
                            var equipStr = Game_ItemEquip.genNewEquip(itemName, _lv, _itemQuality, "", null, null, false, 0f, false, true, GenEquipType.Normal);
                            Game_SaveLoad.addItem(equipStr, 1);
                        }
                        else if (_item.rType == eItemType.rune)
                        {
                            var runeStr = Game_ItemRune.genNewRune(_item.name, _lv);
                            Game_SaveLoad.addItem(runeStr, 1);
                        }
                        else
                        {
                            Game_SaveLoad.addItem(_item.name, 1);
                        }
                    }

                    break;
            }


            // Reached only after a successful grant, so money is deducted exactly once per
            // purchase, and the on-screen counter is reduced by the same amount.
            Season4Dao.AddMoney(-cost);
            Season4.S4ShopCanvas.instance.moneyShow.Minus(cost);

            // Shop-spending task progress grows by the money spent, not by units bought.
            Season4Data.Data.self.AddTaskFinishedCount(S4TaskType.SpendInShop, cost);
            Game_SaveLoad.save(true);

            // Any exception from the analytics call is swallowed, so Buy still reports success
            // after the grant and charge.
            try
            {
                Game_ExFunc.sendGa("ExResource", new string[] { "Buy", buyType,
                    $"{Game_SaveLoad.rwRoleId}_" +
                    $"lv{Game_SaveLoad.rwRoleLv}_{Ex_DataNetOp.getServerName()}" });
            }
            catch { }

            Ex.showTip(Ex.local("hint_coinBuySuccess"), Color.green);
            return true;
        }

        /// <summary>
        /// Selecting applies the loaded glow material tinted with the first background's colour,
        /// raises the icon by 24 and scales icon and shadow by 1.15. Deselecting restores the
        /// stored rest values.
        /// </summary>
        public override void Select(bool value)
        {
            _select = value;
            selectBorder.SetActive(value);

            if (value)
            {
                var m = CommonCode.ResLoader.Load<Material>("uiItemGlow");
                _icon.material = m;
                _icon.material.SetColor("_TintColor", bgs[0].color);
                _icon.rectTransform.anchoredPosition3D = _oriIconPos + new Vector3(0, 24f);
                _icon.rectTransform.localScale = _oriIconScale * 1.15f;
                _iconShadow.rectTransform.localScale = _oriIconScale * 1.15f;
            }
            else
            {
                _icon.material = null;
                _icon.rectTransform.anchoredPosition3D = _oriIconPos;
                _icon.rectTransform.localScale = _oriIconScale;
                _iconShadow.rectTransform.localScale = _oriIconScale;
            }
        }

        public void OnClick()
        {
            onClickEvent?.Invoke(this);
        }

        /// <summary>
        /// Adds the key only if absent, so each key appears at most once in the chosen list.
        /// </summary>
        private void AddBuy(string itemName)
        {
            if (_randShop)
            {
                if (Season4Data.Data.self.randShoBuys.Contains(itemName) == false)
                {
                    Season4Data.Data.self.randShoBuys.Add(itemName);
                }
            }
            else
            {
                if (Season4Data.Data.self.comShoBuys.Contains(itemName) == false)
                {
                    Season4Data.Data.self.comShoBuys.Add(itemName);
                }
            }
        }

        private bool HasBuy(string itemName)
        {
            if (_randShop)
            {
                if (Season4Data.Data.self.randShoBuys.Contains(itemName))
                {
                    return true;
                }
            }
            else
            {
                if (Season4Data.Data.self.comShoBuys.Contains(itemName))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Needs S4ShopCanvas.instance to exist, because the cost reads its costMul. The Show
        /// methods run before colours and texts, because they set _leftCount and _itemQuality.
        /// </summary>
        public void Init(S4ShopItemSetting shopItem, bool randShop)
        {
            _select = false;
            _randShop = randShop;
            _shopItem = shopItem;

            if (shopItem.count > 1)
            {
                this.iconRoot.anchoredPosition = mulCountPos;
            }
            else
            {
                this.iconRoot.anchoredPosition = Vector2.zero;
            }

            // The base cost is truncated to int, multiplied by the float multiplier and truncated
            // again. Example: cost 7 with multiplier 0.1 gives 0.7, which truncates to 0, and Max
            // then raises it to 1.
            int costFinal = (int)((int)shopItem.cost * S4ShopCanvas.instance.costMul);
            costFinal = Mathf.Max(1, costFinal);
            this._cost = costFinal;

            selectBorder.SetActive(false);

            // The cover is hidden on every Init; only the book case in ShowItem turns it back on.
            if (_iconCover != null)
            {
                Ex_GameObject.to(_iconCover.gameObject, false);
            }

            switch (shopItem.type)
            {
                case S4ShopItemType.Gold:
                    ShowGold();
                    break;

                case S4ShopItemType.Gem:
                    ShowGem();
                    break;

                case S4ShopItemType.DungeonShard:
                    ShowDungenCard();
                    break;

                case S4ShopItemType.S3Boss:
                    ShowS3BossCard();
                    break;

                default:
                    ShowItem();
                    break;
            }

            // The background colour comes from the dark quality palette indexed by _itemQuality,
            // and the name colour from the bright one. All backgrounds share one random rotation
            // per Init.
            var bgColor = Ex.getVal(Vals.Inst._itemQuaColorDark, (int) _itemQuality, Color.clear);
            var randRotate = Quaternion.Euler(0, 0, UnityEngine.Random.Range(_rotateRage.x, _rotateRage.y));
            foreach (var bg in bgs)
            {
                bg.color = bgColor;
                bg.transform.localRotation = randRotate;
            }

            _name.color = Ex.getVal(Vals.Inst._itemQuaColorBright, (int) _itemQuality, Color.clear);
            Ex.textSet(_coinCost, $"{_cost}");
            _leftCountTxt.text = "x" + _leftCount.ToString();

            // The sold-out view copies the icon sprite and size so both states show the same
            // picture.
            noBuyIconImg.sprite = _icon.sprite;
            noBuyIconImg.rectTransform.sizeDelta = _icon.rectTransform.sizeDelta;

            if (_leftCount == 0)
            {
                noBuyRoot.SetActive(true);
                canBuyRoot.SetActive(false);
            }
            else
            {
                noBuyRoot.SetActive(false);
                canBuyRoot.SetActive(true);
            }
        }

        private void ShowGold()
        {
            _leftCount = shopItem.count;
            if (HasBuy("gold"))
            {
                _leftCount = 0;
            }

            _itemQuality = _shopItem.quality;
            _icon.sprite = goldSprite;
            _iconShadow.sprite = goldSprite;
            var size = Vector2.one * goldSize;
            _icon.SetNativeSize(size);
            _iconShadow.SetNativeSize(size);
            Ex.textSetLocal(_name, "s4_shop_gold", LangPack.rFontS);
        }

        private void ShowGem()
        {
            _leftCount = shopItem.count;
            if (HasBuy("gem"))
            {
                _leftCount = 0;
            }

            _icon.sprite = gemSprite;
            _iconShadow.sprite = gemSprite;
            var size = Vector2.one * gemSize;
            _icon.SetNativeSize(size);
            _iconShadow.SetNativeSize(size);
            Ex.textSetLocal(_name, "s4_shop_gem", LangPack.rFontS);
        }

        private void ShowDungenCard()
        {
            _leftCount = shopItem.count;
            if (HasBuy(_shopItem.itemName))
            {
                _leftCount = 0;
            }

            var group = SingletonConfig<S4ShopConfig>.instance.GetDunShardGroup(_shopItem.itemName);
            _icon.sprite = group.icon;
            _iconShadow.sprite = group.icon;
            var size = Vector2.one * dungeonShardSize;
            _icon.SetNativeSize(size);
            _iconShadow.SetNativeSize(size);
            Ex.textSetLocal(_name, group.nameKey, LangPack.rFontS);
        }

        /// <summary>
        /// The Unity null check covers a popup-close callback arriving after the panel has
        /// destroyed this entry.
        /// </summary>
        public void OnPopClose()
        {
            if (this == null)
            {
                return;
            }

            Select(false);
        }

        private void ShowS3BossCard()
        {
            _leftCount = shopItem.count;
            if (HasBuy(_shopItem.itemName))
            {
                _leftCount = 0;
            }

            var icon = shopItem.GetS3BossIcon();
            _icon.sprite = icon;
            _iconShadow.sprite = icon;
            var size = Vector2.one * bossTicket;
            _icon.SetNativeSize(size);
            _iconShadow.SetNativeSize(size);
            Ex.textSetLocal(_name, _shopItem.itemName, LangPack.rFontS);
        }

        /// <summary>
        /// Reads the Game_Item component on the setting's prefab. Equipment keeps the setting's
        /// quality. Books take quality and level from their generated item and show the produced
        /// item's icon as a cover. Every other type uses normal quality.
        /// </summary>
        private void ShowItem()
        {
            var item = _shopItem.item.loaded.GetComponent<Game_Item>();
            _item = item;

            _leftCount = shopItem.count;
            if (HasBuy(_shopItem.itemName))
            {
                _leftCount = 0;
            }

            _item = item;
            _lv = shopItem.lv;
            _itemQuality = shopItem.quality;
            _leftCount = this.leftCount;

            switch (item.rType)
            {
                case eItemType.equip:
                    break;

                case eItemType.book:
                    var book = (Game_Item.getPfb(item.name) as Game_ItemBook);
                    if (book == null)
                    {
                        _itemQuality = eItemQuality.normal;
                    }
                    else
                    {
                        _itemQuality = book.rGenItem._quality;
                        _lv = book.rGenItem._itemLv;

                        if (_iconCover != null)
                        {
                            var runeItem = Game_Item.getPfb(book.rGenItem._itemId);
                            if (runeItem != null)
                            {
                                Ex_GameObject.to(_iconCover.gameObject, true);
                                _iconCover.sprite = runeItem.rIcon;
                            }
                        }
                    }

                    break;

                default:
                    _itemQuality = eItemQuality.normal;
                    break;
            }

            _icon.sprite = item.rIcon;
            _iconShadow.sprite = item.rIcon;
            _icon.SetNativeSize();
            Ex.textSetLocal(_name, item.rGameName, LangPack.rFontS);

            if (item.rType == eItemType.equip)
            {
                // The display string is generated with GenEquipType.None and a "none" argument.
                // Buy generates separate equipment with GenEquipType.Normal.
                _itemStr = Game_ItemEquip.genNewEquip(item.name, _lv, _itemQuality, "none", null, null, false, 0f, false, true, GenEquipType.None);
            }
            else
            {
                _itemStr = item.name;
            }
        }
    }
}
