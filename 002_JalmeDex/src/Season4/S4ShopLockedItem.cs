/*
 * Displays one entry of a locked shop group and reports clicks to its owner through onClickEvent.
 * Init gives the entry a random tilt and picks a display path by entry type. It then derives the
 * highlight colour from the final quality. Select toggles the border, the glow, the lift and the
 * enlargement of the icon. For ordinary items it also works out the level and quality behind the
 * item string, which the description popup reads through itemStr.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using JalmeDex;
using Season2;
using CodeStage.AntiCheat.ObscuredTypes;
using System;

namespace Season4
{
    public class S4ShopLockedItem : AS4ShopItem
    {
        public Action<S4ShopLockedItem> onClickEvent;

        public Sprite goldSprite;
        public Sprite gemSprite;
        
        /// <summary>
        /// Icon sizes for gold, gem, boss-ticket and dungeon-shard entries; each value is used for
        /// both sides, e.g. 100 gives (100, 100).
        /// </summary>
        public float goldSize = 100;
        public float gemSize = 100;

        public float bossTicket = 100;
        public float dungeonShardSize = 100;

        public Game_Item item
        {
            get
            {
                return _item;
            }
        }

        public S4ShopItemSetting shopItem
        {
            get
            {
                return _shopItem;
            }
        }

        public bool isSelect
        {
            get
            {
                return _select;
            }
        }

        public GameObject selectBorder;

        [SerializeField]
        private Button _button;
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private Text _name;
        /// <summary>
        /// Lower and upper bound, in degrees, of the random z rotation that Init gives to _root.
        /// </summary>
        [SerializeField]
        private Vector2 _rotateRage;
        [SerializeField]
        private Transform _root;
        /// <summary>
        /// Rest position and scale of the icon; Select offsets from these values and restores them.
        /// </summary>
        [SerializeField]
        private Vector3 _oriIconPos;
        [SerializeField]
        private Vector3 _oriIconScale;

        /// <summary>
        /// Level of an ordinary item; only ShowItem sets it.
        /// </summary>
        CodeStage.AntiCheat.ObscuredTypes.ObscuredInt _lv;
        eItemQuality _itemQuality;
        /// <summary>
        /// Stays empty for gold, gem, shard and boss entries; only ShowItem fills it.
        /// </summary>
        string _itemStr = string.Empty;
        Game_Item _item;
        S4ShopItemSetting _shopItem;

        Color _bgColor;

        bool _select;

        public string itemStr
        {
            get
            {
                return _itemStr;
            }
        }

        private void Start()
        {
            _button.onClick.AddListener(()=>{ OnClick(); });
        }

        /// <summary>
        /// Runs as the description popup's close callback. Unity's overloaded null check is true
        /// once this object is destroyed, so a callback that arrives late is ignored.
        /// </summary>
        public void OnPopClose()
        {
            if(this == null)
            {
                return;
            }
            Select(false);
        }

        public override void Select(bool value)
        {
            _select = value;
            selectBorder.SetActive(value);
            if(value)
            {
                // Selected: the glow material is tinted with the quality colour, and the icon is
                // raised 24 units and scaled by 1.15, so a scale of (1,1,1) becomes
                // (1.15,1.15,1.15).
                Material m = ResLoader.Load<Material>("uiItemGlow");
                _icon.material = m;
                _icon.material.SetColor("_TintColor",_bgColor);
                _icon.rectTransform.anchoredPosition3D = _oriIconPos + new Vector3(0,24);
                _icon.rectTransform.localScale = _oriIconScale * 1.15f;
            }else
            {
                // Deselected: the icon gets the default material back, along with its stored rest
                // position and scale.
                _icon.material = null;
                _icon.rectTransform.anchoredPosition3D = _oriIconPos;
                _icon.rectTransform.localScale = _oriIconScale;
            }
        }

        public void OnClick()
        {
            onClickEvent?.Invoke(this);
        }

        public void Init(S4ShopItemSetting shopItem)
        {
            _select = false;
            _shopItem = shopItem;
            // With a range of (-5, 5), each entry is tilted by a random angle between -5 and 5
            // degrees.
            _root.localRotation = Quaternion.Euler(0,0,UnityEngine.Random.Range(_rotateRage.x,_rotateRage.y));
            selectBorder.SetActive(false);

            // Starts from the configured quality; ShowItem may replace it for books and for
            // non-equipment.
            _itemQuality = _shopItem.quality;

            switch(shopItem.type)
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
            // Computed after the switch so that it uses the quality ShowItem settled on;
            // Color.clear is passed as the fallback.
            _bgColor = Vals.Inst._itemQuaColorDark.getVal((int)_itemQuality, Color.clear);
        }

        void ShowGold()
        {
            _icon.sprite = goldSprite;
            Vector2 size = Vector2.one * goldSize;
            _icon.SetNativeSize(size);
            _name.textSetLocal("s4_shop_gold",LangPack.rFontS);
        }

        void ShowGem()
        {
            _icon.sprite = gemSprite;
            Vector2 size = Vector2.one * gemSize;
            _icon.SetNativeSize(size);
            _name.textSetLocal("s4_shop_gem",LangPack.rFontS);
        }

        void ShowDungenCard()
        {
            var group = SingletonConfig<S4ShopConfig>.instance.GetDunShardGroup(_shopItem.itemName);

            _icon.sprite = group.icon;
            Vector2 size = Vector2.one * dungeonShardSize;
            _icon.SetNativeSize(size);
            _name.textSetLocal(group.nameKey,LangPack.rFontS);
        }

        void ShowS3BossCard()
        {
            var icon = _shopItem.GetS3BossIcon();

            _icon.sprite = icon;
            Vector2 size = Vector2.one * bossTicket;
            _icon.SetNativeSize(size);
            _name.textSetLocal(_shopItem.itemName, LangPack.rFontS);
        }

        void ShowItem()
        {
            // The configured item's loaded object must carry a Game_Item component.
            Game_Item item = _shopItem.item.loaded.GetComponent<Game_Item>();
            _item = item;
            _lv = (ObscuredInt)_shopItem.lv;
            _itemQuality = _shopItem.quality;

            //转换
            if (item.rType == eItemType.equip)
            {

            }
            else if (item.rType == eItemType.book)
            {
                // Books take their quality and level from the book prefab's generated item.
                // Without a Game_ItemBook prefab the quality drops to normal and the configured
                // level stays.
                Game_ItemBook pfb = Game_Item.getPfb(item.name) as Game_ItemBook;

                if (pfb == null)
                {
                    _itemQuality = eItemQuality.normal;
                }
                else
                {
                    _itemQuality = pfb.rGenItem._quality;
                    _lv = pfb.rGenItem._itemLv;
                }
            }
            else
            {
                // Items that are neither equipment nor books show at normal quality; equipment
                // keeps the configured quality and level.
                _itemQuality = eItemQuality.normal;
            }

            _icon.sprite = item.rIcon;
            _icon.SetNativeSize();

            _name.textSetLocal(item.rGameName, LangPack.rFontS);

            // Equipment gets a newly generated equip string built from its name, level and
            // quality; every other item uses its name as the string.
            if (item.rType == eItemType.equip)
            {
                _itemStr = Game_ItemEquip.genNewEquip(item.name, _lv, _itemQuality, "none", null,null,false,0,false,true);
            }
            else
            {
                _itemStr = item.name;
            }
        }
    }
}
