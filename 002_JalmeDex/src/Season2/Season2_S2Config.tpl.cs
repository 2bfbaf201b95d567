/*
 * The main season-two configuration asset, loaded as a singleton from the Config_S2 path. It nests
 * the tuning blocks for money, disputes, knights, talk, pages, ghost saving and the ghost bag
 * inside data, and keeps lists of department designs and special knight designs together with
 * icon, log icon and color settings. Name lookups go through dictionaries built lazily from those
 * lists on first use, while GetDeptDesign scans the department list by exact type.
 */
using CommonCode;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace Season2 {
    [ConfigPath("Config_S2/" + nameof(Season2Config))]
    [CreateAssetMenu(fileName = nameof(Season2Config), menuName = "Season/" + nameof(Season2Config))]
    public class Season2Config :SingletonConfig<Season2Config> {
        [Header("赛季版本号")]
        public int SeasonNum = 2;
        [System.Serializable]
        public class Season2ConfigData {
            [Tooltip("最大的日志条数")]
            public int maxLogCount = 100;
            [Tooltip("最大总成员数")]
            public DInt maxPersonCount = 100;
            [Tooltip("部门最大成员数")]
            public DInt maxDeptPersonCount = 9;
            [Tooltip("最大离线时间(小时)")]
            public float maxOffLineTime = 24;
            [Tooltip("计算物资与矛盾的时间间隔(秒)")]
            public int calMoneyAndDisputeInterval = 3600;


            public S2PageSetttingDomain pageSet = new S2PageSetttingDomain();
            public TalkSettingDomain talkSet = new TalkSettingDomain();
            public S2MoneySettingDomain moneySet = new S2MoneySettingDomain();
            public DisputeSettingDomain disputeSet = new DisputeSettingDomain();
            public CavalierSettingDomain cavalierSet = new CavalierSettingDomain();
            public GhostSaveCostSetting saveCost = new GhostSaveCostSetting();
            public GhostBagSetting bagSet = new GhostBagSetting();

        }
        /// <summary>
        /// Static, so Unity does not serialize it into the asset and it is the same for every
        /// instance.
        /// </summary>
        public static readonly int DEPT_MAX_LV = 6;
        public Season2ConfigData data = new Season2ConfigData();

        [Tooltip("所有的部门")]
        public List<ADeptDesign> depts = new List<ADeptDesign>();
        public List<SpecialCavalierDesign> specialCavaliers = new List<SpecialCavalierDesign>();

        public PersonIconsSetting personIcons = new PersonIconsSetting();
        public LogIconSetting logIconSet = new LogIconSetting();
        public DeptColorSetting deptColorSet = new DeptColorSetting();

        /// <summary>
        /// Both maps are filled from their lists only on first access, so later edits to depts or
        /// specialCavaliers are not reflected in maps already built. A repeated name keeps the last
        /// entry in list order.
        /// </summary>
        private Dictionary<string, ADeptDesign> _deptMap;
        private Dictionary<string, SpecialCavalierDesign> _specailMap;
        private Dictionary<string, SpecialCavalierDesign> specailMap {
            get {
                if (_specailMap == null) {
                    _specailMap = new Dictionary<string, SpecialCavalierDesign>();
                    foreach (var item in specialCavaliers) {
                        _specailMap[item.name] = item;
                    }
                }
                return _specailMap;
            }
        }
        private Dictionary<string, ADeptDesign> deptMap {
            get {
                if (_deptMap == null) {
                    _deptMap = new Dictionary<string, ADeptDesign>();
                    foreach (var item in depts) {
                        _deptMap[item.name] = item;
                    }
                }
                return _deptMap;
            }
        }
        /// <summary>
        /// Returns the icon at iconIndex from the list for the main property, the first icon when
        /// the index is past the end, and null when the list is empty. Only the upper bound is
        /// checked, so iconIndex is expected to be non-negative.
        /// </summary>
        public Sprite GetGhostIcon(int iconIndex, CavalierPropertyType mainP) {
            var list = personIcons.GetIconList(mainP);
            if (iconIndex < list.Count) {
                return list[iconIndex];
            }
            else if (list.Count > 0) {
                return list[0];
            }
            return null;
        }

        /// <summary>
        /// Logs an error and returns null when no special design has that name.
        /// </summary>
        public SpecialCavalierDesign GetSpecialDesignByName(string name) {
            SpecialCavalierDesign result = null;
            specailMap.TryGetValue(name, out result);
            if (result == null) {
                Debug.LogError("未找到特殊幽灵:" + name);
            }
            return result;
        }
        /// <summary>
        /// 获取部门内容,有多个重名的时候，最后配置的相同名字的设计将覆盖之前的设计
        /// </summary>
        public ADeptDesign GetDeptDesignByName(string deptName) {
            // Unlike GetSpecialDesignByName, a missing name returns null without logging.
            ADeptDesign result = null;
            deptMap.TryGetValue(deptName, out result);
            return result;
        }

        /// <summary>
        /// Matches the exact runtime type, so a subclass of T is not returned; the first match in
        /// list order wins and null means none.
        /// </summary>
        public T GetDeptDesign<T>() where T : ADeptDesign {
            foreach (var item in depts) {
                if (item.GetType() == typeof(T)) {
                    return item as T;
                }
            }
            return null;
        }
    }
    [System.Serializable]
    public class PersonIconsSetting {
        public List<Sprite> lead = new List<Sprite>();
        public List<Sprite> craft = new List<Sprite>();
        public List<Sprite> study = new List<Sprite>();
        public List<Sprite> strength = new List<Sprite>();
        public List<Sprite> agility = new List<Sprite>();
        public List<Sprite> iq = new List<Sprite>();
        /// <summary>
        /// Any property type not listed explicitly returns the iq list.
        /// </summary>
        public List<Sprite> GetIconList(CavalierPropertyType pType) {
            List<Sprite> list = null;
            switch (pType) {
                case CavalierPropertyType.Lead:
                    list = lead;
                    break;
                case CavalierPropertyType.Craft:
                    list = craft;
                    break;
                case CavalierPropertyType.Study:
                    list = study;
                    break;
                case CavalierPropertyType.Strength:
                    list = strength;
                    break;
                case CavalierPropertyType.Agility:
                    list = agility;
                    break;
                default:
                    list = iq;
                    break;
            }
            return list;
        }
    }
    [System.Serializable]
    public class LogIconSetting {
        public Sprite fullGhost;
        public Sprite highDispute;
        public Sprite lowDispute;
        public Sprite highMoney;
        public Sprite lowMoney;
    }
    [System.Serializable]
    public class S2PageSetttingDomain {
        public int maxPage = 2;
        public List<DInt> goldCosts = new List<DInt>();
        public List<DInt> gemCosts = new List<DInt>();
    }
    [System.Serializable]
    public class TalkSettingDomain {
        public float wordPanelShowTime = 2;
        public float wordPanelInterval = 2.5f;
        public float readyTime = 1;
        public float speekInterval = 120;
        public float singleChance = 50;
        public float leaderChance = 50;
        public float singleFreeMChance = 50;
        public float mulFreeMChance = 50;
        public float mulTreeChance = 50;
    }
}
