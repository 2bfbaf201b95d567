/*
 * Configures the season shop: a fixed common list, four random lists, and how many items each
 * random shop shows. OnInit loads these lists from a hot-fix JSON file through S4ShopJson.ParseTo,
 * converting each JSON item into a setting. A map stores only a shop seed from CreateRandShops.
 * CreateRandItem later turns that seed into distinct item indices for one list, and
 * GetRandShopGIndex, ChangeRandShopGToLocal and GetItem pack, unpack and resolve those list and
 * item pairs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Season4
{
    /// <summary>
    /// S4 商店配置
    /// </summary>
    [ConfigPath("Config_S4/S4ShopConfig")]
    [CreateAssetMenu(fileName = "S4ShopConfig", menuName = "Season/S4ShopConfig")]
    public class S4ShopConfig : SingletonConfig<S4ShopConfig>
    {

        public string s3NormalTicket = "ticket_s3_normal";
        public string s3HideTicket = "ticket_s3_hide";
        /// <summary>
        /// Number of items each random shop draws. CreateRandItem never returns more indices than
        /// its list holds.
        /// </summary>
        public int rand0Count = 3;
        public int rand1Count = 3;
        public int rand2Count = 3;
        public int rand3Count = 3;
        public int comShopVersion = 1;
        public List<S4ShopItemSetting> comShops = new List<S4ShopItemSetting>();
        public List<S4ShopItemSetting> rand0 = new List<S4ShopItemSetting>();
        public List<S4ShopItemSetting> rand1 = new List<S4ShopItemSetting>();
        public List<S4ShopItemSetting> rand2 = new List<S4ShopItemSetting>();
        public List<S4ShopItemSetting> rand3 = new List<S4ShopItemSetting>();

        public const string GOLD = "gold";
        public const string GEM = "gem";

        /// <summary>
        /// Loads the shard group asset named by name from the Item_S4 resource folder.
        /// </summary>
        public S4DungeonShardGroup GetDunShardGroup(string name)
        {
            return CommonCode.ResLoader.Load<S4DungeonShardGroup>("Item_S4/" + name);
        }
        protected override void OnInit()
        {
            // When the file is missing or empty, the serialized lists are kept.
            var str = SG_HotFix.Instance.SynRead("s4_shop.txt");
            if (!string.IsNullOrEmpty(str))
            {
                S4ShopJson json = CommonCode.JsonRW.loadStr<S4ShopJson>(str);
                json.ParseTo(this);
            }
        }
        /// <summary>
        /// Packs a list index and an item index into one int: list 2, item 15 gives 2015, and
        /// ChangeRandShopGToLocal splits that back into 2 and 15. The round trip holds only while
        /// itemIndex stays below 1000.
        /// </summary>
        public static int GetRandShopGIndex(int listIndex, int itemIndex)
        {
            return listIndex * 1000 + itemIndex;
        }
        public static void ChangeRandShopGToLocal(int gIndex, out int listIndex, out int itemIndex)
        {
            listIndex = gIndex / 1000;
            itemIndex = gIndex % 1000;
        }
        /// <summary>
        /// Resolves a random-shop pair. Item indices past the list end, and any list index outside
        /// 0 to 3, return null instead of throwing.
        /// </summary>
        public S4ShopItemSetting GetItem(int listIndex, int itemIndex)
        {
            if (listIndex == 0)
            {
                if (itemIndex < rand0.Count)
                {
                    return rand0[itemIndex];
                }
                return null;
            }
            else if (listIndex == 1)
            {
                if (itemIndex < rand1.Count)
                {
                    return rand1[itemIndex];
                }
                return null;
            }
            else if (listIndex == 2)
            {
                if (itemIndex < rand2.Count)
                {
                    return rand2[itemIndex];
                }
                return null;
            }
            else if (listIndex == 3)
            {
                if (itemIndex < rand3.Count)
                {
                    return rand3[itemIndex];
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Only the seed is stored on the map; the items for each random list are regenerated from
        /// it by CreateRandItem.
        /// </summary>
        public void CreateRandShops(MapData data)
        {
            var seed = UnityEngine.Random.Range(-100000, 100000);
            data.shopSeed = seed;
        }
        /// <summary>
        /// listIndex 0 to 2 select their own list, and any other value selects rand3. Adding the
        /// list index to the seed gives each list its own sequence from a single shop seed.
        /// </summary>
        public List<int> CreateRandItem(int listIndex, int seed)
        {
            List<S4ShopItemSetting> items = null;
            int count = 0;
            int seed2 = seed;
            if (listIndex == 0)
            {
                items = rand0;
                count = rand0Count;
                seed2 += 0;
            }
            else if (listIndex == 1)
            {
                items = rand1;
                count = rand1Count;
                seed2 += 1;
            }
            else if (listIndex == 2)
            {
                items = rand2;
                count = rand2Count;
                seed2 += 2;
            }
            else
            {
                items = rand3;
                count = rand3Count;
                seed2 += 3;
            }
            var res = new List<int>();

            var r = new MyRandom(seed2);
            // Each pick rolls a start index and walks forward, wrapping around, to the first index
            // not yet chosen. Example: with 5 items, count 3 and starts 4, 4, 1, the picks are 4,
            // then 0 (since 4 is taken), then 1. When count exceeds the list length, the extra
            // picks find nothing free and add nothing.
            for (int i = 0; i < count; i++)
            {
                var start = r.Rand(0, items.Count);
                for (int j = 0; j < items.Count; j++)
                {
                    //寻找第一个没有重复的物品
                    var index = (start + j) % items.Count;
                    if (!res.Contains(index))
                    {
                        res.Add(index);
                        break;
                    }
                }
            }

            return res;
        }
    }
    [Serializable]
    public class S4ShopItemSetting
    {
        public CommonCode.RefGameObject item;
        public string itemName;//不是链接，可能是特殊物品
        public JalmeDex.eItemQuality quality;
        public S4ShopItemType type;
        public int lv;
        public DInt cost;
        public DInt count;


        /// <summary>
        /// The two configured ticket names map to Season 3 ticket sprites. Any other name is looked
        /// up as a Season 3 boss drop ticket, and that boss's icon is returned.
        /// </summary>
        public Sprite GetS3BossIcon()
        {
            if (itemName == SingletonConfig<S4ShopConfig>.instance.s3NormalTicket)
            {
                return SingletonConfig<Season3.Season3Config>.instance.ticketSet.normal;
            }
            else if (itemName == SingletonConfig<S4ShopConfig>.instance.s3HideTicket)
            {
                return SingletonConfig<Season3.Season3Config>.instance.ticketSet.hideBossNeed;
            }
            else
            {
                var set = SingletonConfig<Season3.Season3BattleConfig>.instance;
                return set.GetBossDataLevelByDropTicketItem(itemName).GetIcon();
            }
        }

    }
    [Serializable]
    public class S4ShopItemJson
    {
        /// <summary>
        /// An empty type string defaults to Item. Only Item entries get a prefab reference, at
        /// pfb/item/&lt;name&gt;; other types keep only itemName. Enum.Parse throws on a type or
        /// quality name the enum does not define.
        /// </summary>
        public S4ShopItemSetting Parse()
        {
            var t = new S4ShopItemSetting();
            if (string.IsNullOrEmpty(type))
            {
                t.type = S4ShopItemType.Item;
            }
            else
            {
                t.type = (S4ShopItemType)Enum.Parse(typeof(S4ShopItemType), type);
            }
            t.itemName = item;
            if (t.type == S4ShopItemType.Item)
            {
                var path = string.Format("pfb/item/{0}", item);
                var o = new CommonCode.RefGameObject();
                o.rwAssetPath = path;
                t.item = o;
            }
            t.quality = (JalmeDex.eItemQuality)Enum.Parse(typeof(JalmeDex.eItemQuality), qulity);
            t.lv = lv;
            t.cost = cost;
            t.count = count;
            return t;
        }


        public string item;
        public string type;
        public string qulity;
        public int lv;
        public int cost;
        public int count;

    }
    [Serializable]
    public class S4ShopJson
    {
        public int comShopBuyCount = 10;
        public int randShopBuyCount = 10;
        public int rand0Count = 3;
        public int rand1Count = 3;
        public int rand2Count = 3;
        public int rand3Count = 3;
        public int comShopVersion = 1;
        public List<S4ShopItemJson> comShops = new List<S4ShopItemJson>();
        public List<S4ShopItemJson> rand0 = new List<S4ShopItemJson>();
        public List<S4ShopItemJson> rand1 = new List<S4ShopItemJson>();
        public List<S4ShopItemJson> rand2 = new List<S4ShopItemJson>();
        public List<S4ShopItemJson> rand3 = new List<S4ShopItemJson>();
        /// <summary>
        /// Clears the target first so the config list ends up matching the JSON list exactly.
        /// </summary>
        private void Parse(List<S4ShopItemSetting> toList, List<S4ShopItemJson> fromList)
        {
            toList.Clear();
            foreach (var t in fromList)
            {
                toList.Add(t.Parse());
            }
        }
        /// <summary>
        /// Copies the per-list counts and the version, then rebuilds the common list and all four
        /// random lists.
        /// </summary>
        public void ParseTo(S4ShopConfig config)
        {
            config.rand0Count = rand0Count;
            config.rand1Count = rand1Count;
            config.rand2Count = rand2Count;
            config.rand3Count = rand3Count;
            config.comShopVersion = comShopVersion;
            Parse(config.comShops, comShops);
            Parse(config.rand0, rand0);
            Parse(config.rand1, rand1);
            Parse(config.rand2, rand2);
            Parse(config.rand3, rand3);
        }

    }
}
