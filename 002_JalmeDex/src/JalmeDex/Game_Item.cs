/*
 * Base component for item prefabs: it holds serialized display data (type, name, description,
 * icons, sort order, dismantle and smelt bonus strings) and exposes it through read-only
 * properties. Static helpers load prefabs by name from resources with a per-name cache. They also
 * compare item strings by their prefabs' sort order and hand out numeric ids derived from clock
 * ticks. Item strings are split with Ex.toItemData: element 0 is used as the prefab name, and the
 * second element is passed to getSortOrder as save data.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_Item : MonoBehaviour
    {
        public const string _key_icon = "icon";

        public const string _smelt_bonus_str_ref       = "str_ref";
        public const string _smelt_bonus_str_max       = "str_max";
        public const string _smelt_bonus_str_powerRate = "str_power_rate";
        public const string _smelt_bonus_str_suitNew   = "str_suit_new";
        public const string _smelt_bonus_str_golden    = "str_golden";
        public const string _smelt_bonus_rebuildNew    = "rebuild_new";
        public const string _smelt_bonus_rebuildMax    = "rebuild_max";
        public const string _smelt_bonus_rebuildDouble = "rebuild_double";
        public const string _smelt_bonus_copy          = "copy";
        public const string _smelt_bonus_copy_adv      = "copy_adv";
        public const string _smelt_bonus_exp      = "exp";
        public const string _smelt_bonus_swap          = "swap";
        public const string _smelt_bonus_legendEssence = "legendEssence";

        public const string _smelt_bonus_add               = "add";
        public const string _smelt_bonus_refresh           = "ref";
        public const string _smelt_bonus_refresh_select    = "ref_sel";
        public const string _smelt_bonus_upgrade           = "upg";
        public const string _smelt_bonus_max               = "max";
        public const string _smelt_bonus_new               = "new";
        public const string _smelt_bonus_refValSel         = "sel_refVal";
        public const string _smelt_bonus_refSel            = "sel_ref";
        public const string _smelt_bonus_silverSel         = "sel_silver";
        public const string _smelt_bonus_goldenSel         = "sel_golden";
        public const string _smelt_bonus_maxSel            = "sel_max";
        public const string _smelt_bonus_powerAdd          = "add_power";
        public const string _smelt_bonus_powerRate         = "power_rate";
        public const string _smelt_bonus_suitAdd           = "add_suit";
        public const string _smelt_bonus_suitRefresh       = "refresh_suit";
        public const string _smelt_bonus_upLvAdd           = "up_lvAdd";
        public const string _smelt_bonus_upQuality         = "up_quality";
        public const string _smelt_bonus_upRuneLv          = "up_runeLv";
        public const string _smelt_bonus_randomProp        = "sel_randomProp";
        public const string _smelt_bonus_rebuild           = "rebuild";

        [SerializeField] private       eItemType  _type;
        [SerializeField] private       string     _gameName    = "none";
        [SerializeField] [Multiline()] private string _desc    = "";
        [SerializeField] private       Sprite     _icon;
        [SerializeField] private       Sprite     _iconTiny;
        [SerializeField] private       int        _sortOrder;
        [SerializeField] private       string     _matBonus;   // 分解奖励 mat
        [SerializeField] private       string     _smeltBonus; // 熔炼奖励 ref

        [SerializeField]
        private bool _seasonLimit;

        #region 生成装备唯一Id相关

        /// <summary>
        /// _nowTick is the tick of the last id issued. _idAdd counts ids issued within that tick,
        /// starting from 0.
        /// </summary>
        private static long _nowTick = -1;
        private static long _idAdd   = -1;

        /// <summary>
        /// Returns the current DateTime.Now tick count plus a counter that restarts at each new
        /// tick value. Example: three calls within tick 1000 return 1000, 1001 and 1002, and a
        /// later call at tick 1005 returns 1005.
        /// </summary>
        public static long genId()
        {
            var nowTick = System.DateTime.Now.Ticks;
            if (_nowTick != nowTick)
            {
                _nowTick = nowTick;
                _idAdd = -1;
            }

            ++_idAdd;
            return _nowTick + _idAdd;
        }

        #endregion

        #region item加载

        /// <summary>
        /// Caches loaded prefabs by name, including null results, so a missing prefab is looked up
        /// in resources only once until clearItemBuffer runs.
        /// </summary>
        private static Dictionary<string, Game_Item> _itemBuffer = new Dictionary<string, Game_Item>();
        public static void clearItemBuffer() { _itemBuffer.Clear(); }
        /// <summary>
        /// Names starting with "skin_" load from pfb/skin/; all others load from pfb/item/.
        /// </summary>
        static string getItemPath(string pfbName)
        {
            if (pfbName.StartsWith("skin_")) 
                return "pfb/skin/" + pfbName;
            else
                return "pfb/item/" + pfbName;
        }

        /// <summary>
        /// Names that isNull rejects return null without touching the cache. A cached name returns
        /// its stored result, which may be null.
        /// </summary>
        public static Game_Item getPfb(string pfbName)
        {
            if (pfbName.isNull())
            {
                return null;
            }

            if (_itemBuffer.ContainsKey(pfbName))
            {
                return _itemBuffer[pfbName];
            }

            // Names starting with "potion_buff_" are never loaded; null is cached for them.
            Game_Item item = pfbName.StartsWith("potion_buff_") ? null : ResLoader.Load<Game_Item>(getItemPath(pfbName));
            _itemBuffer.Add(pfbName, item);

            return item;
        }

        #endregion



        /// <summary>
        /// Ascending by sort order. Entries with no prefab sort first, and when both are missing
        /// they compare as equal.
        /// </summary>
        public static int sortCmp(string l, string r)
        {
            var ld = Ex.toItemData(l);
            var rd = Ex.toItemData(r);
            var it1 = getPfb(ld[0]);
            var it2 = getPfb(rd[0]);
            if (it1 == null)
            {
                return it2 == null ? 0 : -1;
            }

            if (it2 == null)
            {
                return 1;
            }

            // getSortOrder is virtual, so equipment prefabs order by quality and level as well as
            // by _sortOrder.
            return it1.getSortOrder(ld.getVal(1)) - it2.getSortOrder(rd.getVal(1));
        }

        /// <summary>
        /// Returns what sortCmp(second, first) would, giving descending order. Items whose prefab
        /// is missing end up last.
        /// </summary>
        public static int sortCmpRev(string r, string l)
        {
            var ld = Ex.toItemData(l);
            var rd = Ex.toItemData(r);
            var it1 = getPfb(ld[0]);
            var it2 = getPfb(rd[0]);
            if (it1 == null)
            {
                return it2 == null ? 0 : -1;
            }

            if (it2 == null)
            {
                return 1;
            }

            return it1.getSortOrder(ld.getVal(1)) - it2.getSortOrder(rd.getVal(1));
        }

        public eItemType rType
        {
            get { return _type; }
        }

        public string rGameName
        {
            get { return _gameName; }
        }

        /// <summary>
        /// Returns the plain name here; unlike rGameName, it can be overridden.
        /// </summary>
        public virtual string getWrapGameName()
        {
            return _gameName;
        }

        public string rDesc
        {
            get { return _desc; }
        }

        public Sprite rIcon
        {
            get { return _icon; }
        }

        public Sprite rIconTiny
        {
            get { return _iconTiny; }
        }

        // value 排序
        public virtual int getSortOrder(string saveStr)
        {
            // The base order ignores saveStr; overrides may read it.
            return _sortOrder;
        }

        public string rMatBonus
        {
            get { return _matBonus; }
        }

        public string rSmeltBonus
        {
            get { return _smeltBonus; }
        }

        public bool rSeasonLimit
        {
            get { return _seasonLimit; }
        }
    }
}
