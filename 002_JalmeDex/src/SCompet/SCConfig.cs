/*
 * Holds the season competition settings and the classes that turn JSON text into them. SCConfig is
 * a singleton config asset. On init it reads "scompet_config.txt" through the hot-fix reader and,
 * when that text is non-empty, replaces its data with the parsed result. It also maps a cup mode
 * and version to an icon. Each Json* class mirrors a runtime class using strings for enums and
 * asset names, and its Parse resolves those strings into enum values and asset references. The
 * runtime classes for the endless mode split every setting into normal and hard variants and
 * choose one by difficulty.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using JsonFx.Json;
using JalmeDex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SCompet {
    [ConfigPath("Config_SCompet/SCConfig")]
    [CreateAssetMenu(fileName = "SCConfig", menuName = "SeasonCompet/SCConfig")]
    public class SCConfig : SingletonConfig<SCConfig> {
        [Header("竞赛版本号")]
        public int competVersion = 1;
        [Header("赛季编号")]
        public int seasonNum = 801;

        public RefGameObject collectEffect;

        public List<SCCupSetDomain> cups = new List<SCCupSetDomain>();

        public SCConfigData data = new SCConfigData();

        protected override void OnInit() {
            HotReadData();
        }

        /// <summary>
        /// When the file is missing or empty, data keeps whatever it already held, which starts out
        /// as a fresh SCConfigData with isTestMode false.
        /// </summary>
        private void HotReadData() {
            string txt = SingletonUnity<SG_HotFix>.Instance.SynRead("scompet_config.txt");
            if (!string.IsNullOrEmpty(txt)) {
                JsonSCConfigData json = JsonRW.loadStr<JsonSCConfigData>(txt,false);
                data = json.Parse();
            }
        }

        /// <summary>
        /// 获取杯赛图标
        /// </summary>
        public Sprite GetCupIcon(string competMode,int competVersion) {
            // A null or empty mode never matches, so no cup is searched.
            if (string.IsNullOrEmpty(competMode)) {
                return null;
            }
            // The first cup whose mode matches and whose competVersion array contains the
            // requested version supplies the icon. Cups with the right mode but other versions are
            // passed over, and null is returned when nothing matches.
            foreach (var item in cups) {
                if (item.mode == competMode) {
                    if(item.competVersion.findIndex(val=>val == competVersion) != -1) {
                        return item.icon;
                    }
                }
            }
            return null;
        }
    }
    [Serializable]
    public class SCCupSetDomain {
        public string mode;
        public int[] competVersion;
        public Sprite icon;
    }

    [Serializable]
    public class SCConfigData {

        public bool isTestMode;
    }
    [Serializable]
    public class JsonSCConfigData {
        public bool isTestMode;

        public SCConfigData Parse() {
            var data = new SCConfigData() {
                isTestMode = this.isTestMode
            };
            return data;
        }
    }


    /// <summary>
    /// Banned affixes are stored as global indices, with one list for Normal difficulty and one for
    /// Hard.
    /// </summary>
    [Serializable]
    public class SCEAffixBanData {
        public List<int> normal = new List<int>();
        public List<int> hard = new List<int>();


        /// <summary>
        /// Every difficulty other than Normal is checked against the hard list.
        /// </summary>
        public bool IsBan(int globalAffixIndex,SCDifficultyMode difMode) {
            if(difMode == SCDifficultyMode.Normal) {
                return normal.Contains(globalAffixIndex);
            }
            return hard.Contains(globalAffixIndex);
        }
        /// <summary>
        /// The list holds local indices inside one affix tier. Each banned global index is split
        /// into its tier and local index, and only bans of the requested tier remove anything.
        /// </summary>
        public void RemoveLocalList(List<int> list, SCDifficultyMode difMode, SCEndlessAffixType affixType) {
            var ban = normal;
            if (difMode == SCDifficultyMode.Hard) {
                ban = hard;
            }
            foreach(var gIndex in ban) {
                int lIndex;
                SCEndlessAffixType itemType;
                SCAffixUtil.ParseGlobalIndex(gIndex,out itemType,out lIndex);
                if (affixType == itemType) {
                    if (list.Contains(lIndex)) {
                        list.Remove(lIndex);
                    }
                }
            }
        }
        /// <summary>
        /// The list here holds global indices, so bans are removed from it directly, with no tier
        /// check.
        /// </summary>
        public void RemoveGlobalList(List<int> list, SCDifficultyMode difMode, SCEndlessAffixType affixType) {
            List<int> ban = normal;
            if(difMode == SCDifficultyMode.Hard) {
                ban = hard;
            }
            foreach(var item in ban) {
                if (list.Contains(item)) {
                    list.Remove(item);
                }
            }
        }
    }
    /// <summary>
    /// 无尽词缀奖励设置
    /// </summary>
    [Serializable]
    public class SCEFloorRewardSetting {
        /// <summary>
        /// Kept at 100 unless set on the asset or copied from the JSON form by
        /// JsonSCEFloorRewardSetting.Parse.
        /// </summary>
        public int cupFloor = 100;
        public SCEModeFloorRewardSetting normal = new SCEModeFloorRewardSetting();
        public SCEModeFloorRewardSetting hard = new SCEModeFloorRewardSetting();

        public SCEModeFloorRewardSetting GetRewardSet(SCDifficultyMode difMode) {
            if (difMode == SCDifficultyMode.Normal) {
                return normal;
            }
            return hard;
        }
    }
    [Serializable]
    public class SCEModeFloorRewardSetting {
        public List<SCERewardDomain> floorRewards = new List<SCERewardDomain>();
        public List<SCERewardDomain> boxPool = new List<SCERewardDomain>();

        /// <summary>
        /// One fixed reward per ten floors: floor 30 gives index 30/10-1 = 2, and floor 35 also
        /// gives 2 through integer division. Floors past the end of floorRewards draw a random
        /// entry from boxPool instead. For example, with 5 fixed rewards, floor 60 gives index 5
        /// and goes to the pool.
        /// </summary>
        public SCERewardDomain GetFloorReward(int floor) {
            int index = floor / 10 - 1;
            SCERewardDomain rd;
            if (index < floorRewards.Count) {
                rd = floorRewards[index];
            } else {
                int rdIndex = UnityEngine.Random.Range(0, boxPool.Count);
                rd = boxPool[rdIndex];
            }
            return rd;
        }
    }
    [Serializable]
    public class SCERewardDomain {
        public SCEFloorRewardType type;
        public RefGameObject itemRef;
        public DInt count;
        public eItemQuality quality;
        public int lv;
    }
    [Serializable]
    public class JsonSCERewardDomain {
        public string type;
        public string item;
        public string quality;
        public int lv;
        public int count;
        /// <summary>
        /// An empty type string defaults to Item. Any other name must match an SCEFloorRewardType
        /// member, because Enum.Parse throws on unknown names.
        /// </summary>
        public SCERewardDomain Parse() {
            SCERewardDomain itemData = new SCERewardDomain();
            if (string.IsNullOrEmpty(type)) {
                itemData.type = SCEFloorRewardType.Item;
            } else {
                itemData.type = (SCEFloorRewardType)Enum.Parse(typeof(SCEFloorRewardType), type);
            }
            // Only Item rewards get an item prefab, quality and level; count is copied for every
            // type.
            if (itemData.type == SCEFloorRewardType.Item) {
                string p = string.Format("pfb/item/{0}", item);
                var itemPre = ResLoader.Load<GameObject>(p);
                // A missing prefab is only logged. The reference is still built with the same
                // path.
                if (itemPre == null) {
                    Debug.LogError("未找到奖励物品:" + item);
                }
                var cRef = new RefGameObject();
                cRef.rwAssetPath = p;
                itemData.itemRef = cRef;
                // quality must name an eItemQuality member, or Enum.Parse throws.
                itemData.quality = (eItemQuality)Enum.Parse(typeof(eItemQuality), quality);
                itemData.lv = lv;
            }
            itemData.count = count;
            return itemData;
        }
    }

    [Serializable]
    public class JsonSCEModeFloorRewardSetting {
        public List<JsonSCERewardDomain> floorRewards = new List<JsonSCERewardDomain>();
        public List<JsonSCERewardDomain> boxPool = new List<JsonSCERewardDomain>();

        public SCEModeFloorRewardSetting Parse() {
            var setting = new SCEModeFloorRewardSetting();
            foreach (var rData in floorRewards) {
                setting.floorRewards.Add(rData.Parse());
            }
            foreach (var rData in boxPool) {
                setting.boxPool.Add(rData.Parse());
            }
            return setting;
        }
    }
    [Serializable]
    public class JsonSCEFloorRewardSetting {
        public int cupFloor = 100;
        public JsonSCEModeFloorRewardSetting normal = new JsonSCEModeFloorRewardSetting();
        public JsonSCEModeFloorRewardSetting hard = new JsonSCEModeFloorRewardSetting();

        public SCEFloorRewardSetting Parse() {
            return new SCEFloorRewardSetting() {
                cupFloor = cupFloor,
                normal = normal.Parse(),
                hard = hard.Parse()
            };
        }
    }

    [Serializable]
    public class SCEAffixDomain {
        /// <summary>
        /// 词缀引用
        /// </summary>
        public RefGameObject affix;
        /// <summary>
        /// 词缀对应的buff类型
        /// </summary>
        public SCAffixBuffType buffType;

        public int maxMultiply = 1000;

        public string tag;

        /// <summary>
        /// Looks for a description on the loaded prefab in the same order that
        /// JsonSCEAffixDomain.CreateRefObj searches folders: affix component first, then buff, then
        /// skill.
        /// </summary>
        public string GetDes() {
            var pre = affix.loaded;
            ASCAffix aff = pre.GetComponent<ASCAffix>();
            if (aff != null) {
                return aff.rDesc;
            }
            var buff = pre.GetComponent<Game_RoleBuff>();
            if (buff != null) {
                return buff.rDesc;
            }
            return pre.GetComponent<Game_RoleSkill>().rDesc;
        }
    }
    /// <summary>
    /// 词缀设置
    /// </summary>
    [Serializable]
    public class SCEndlessAffixSetting {



        public SCEModeAffixSetting normal = new SCEModeAffixSetting();
        public SCEModeAffixSetting hard = new SCEModeAffixSetting();

        /// <summary>
        /// Every difficulty other than Normal returns the hard settings.
        /// </summary>
        public SCEModeAffixSetting GetAffixSet(SCDifficultyMode difMode) {
            if (difMode == SCDifficultyMode.Normal) {
                return normal;
            }
            return hard;
        }
    }
    [Serializable]
    public class SCEModeAffixSetting {
        public SCAffixWeightSetting normalLvWeight = new SCAffixWeightSetting();
        public SCAffixWeightSetting bossLvWeight = new SCAffixWeightSetting();

        public List<SCEAffixDomain> lowAffixPool = new List<SCEAffixDomain>();
        public List<SCEAffixDomain> midAffixPool = new List<SCEAffixDomain>();
        public List<SCEAffixDomain> highAffixPool = new List<SCEAffixDomain>();


        /// <summary>
        /// Searches the low, mid and high pools in that order and stops at the first prefab name
        /// match. Entries whose prefab is not loaded are skipped. When nothing matches, the outputs
        /// stay Low, -1 and null.
        /// </summary>
        public void FindAffixByName(string affixName, out SCEndlessAffixType affixType, out int affixIndex, out SCEAffixDomain affixDomain) {
            affixType = SCEndlessAffixType.Low;
            affixIndex = -1;
            affixDomain = null;
            for(int i = 0; i < lowAffixPool.Count; i++) {
                var affInfo = lowAffixPool[i];
                if(affInfo.affix.loaded!=null && affInfo.affix.loaded.name == affixName) {
                    affixType = SCEndlessAffixType.Low;
                    affixIndex = i;
                    affixDomain = affInfo;
                    return;
                }
            }
            for (int i = 0; i < midAffixPool.Count; i++) {
                var affInfo = midAffixPool[i];
                if (affInfo.affix.loaded != null && affInfo.affix.loaded.name == affixName) {
                    affixType = SCEndlessAffixType.Mid;
                    affixIndex = i;
                    affixDomain = affInfo;
                    return;
                }
            }
            for (int i = 0; i < highAffixPool.Count; i++) {
                var affInfo = highAffixPool[i];
                if (affInfo.affix.loaded != null && affInfo.affix.loaded.name == affixName) {
                    affixType = SCEndlessAffixType.High;
                    affixIndex = i;
                    affixDomain = affInfo;
                    return;
                }
            }
        }
        public SCEAffixDomain FindAffixByGlobalIndex(int gIndex) {
            SCEndlessAffixType affixType;
            int index;
            // SCAffixUtil splits the global index into tier and position, which are then resolved
            // by FindAffixByIndex.
            SCAffixUtil.ParseGlobalIndex(gIndex, out affixType, out index );
            return FindAffixByIndex(affixType,index);
        }


        /// <summary>
        /// Any tier other than Mid or High selects the low pool. Negative or out-of-range indices
        /// return null rather than throwing.
        /// </summary>
        public SCEAffixDomain FindAffixByIndex(SCEndlessAffixType affixType,int index) {
            if(index < 0) {
                return null;
            }
            List<SCEAffixDomain> pool = lowAffixPool;
            if(affixType == SCEndlessAffixType.Mid) {
                pool = midAffixPool;
            } else if(affixType == SCEndlessAffixType.High) {
                pool = highAffixPool;
            }
            if(index < pool.Count) {
                return pool[index];
            }
            return null;
        }
    }
    [Serializable]
    public class SCAffixWeightSetting {
        public float lowBase = 1;
        public float midBase = 1;
        public float highBase = 1;
        public float lowStep = 1;
        public float midStep = 1;
        public float highStep = 1;

        /// <summary>
        /// Each tier's weight grows linearly from its base by its step per floor above 1. With all
        /// bases and steps at 1, floor 3 gives weights 3, 3 and 3, a total of 9. A roll below 3
        /// gives Low, below 6 gives Mid, and anything else gives High.
        /// </summary>
        public SCEndlessAffixType RandomAffixType(int floor) {
            float low = lowBase + lowStep * (floor - 1);
            float mid = midBase + midStep * (floor - 1);
            float high = highBase + highStep * (floor - 1);
            float allWeight = low + mid + high;
            float rand = UnityEngine.Random.Range(0, allWeight);
            float compareVal = low;
            if (rand < compareVal) {
                return SCEndlessAffixType.Low;
            }
            compareVal += mid;
            if (rand < compareVal) {
                return SCEndlessAffixType.Mid;
            }
            return SCEndlessAffixType.High;
        }
    }

    [Serializable]
    public class SCShopAffixSetting {
        public RefGameObject refObj;
        public DInt cost;
    }


    [Serializable]
    public class JsonSCEAffixDomain {
        public string affix;
        public string type;
        public string tag;
        public int maxMultiply = 1000;
        /// <summary>
        /// Returns null when the named affix cannot be found in any of the three asset folders.
        /// </summary>
        public SCEAffixDomain Parse() {
            var affixRef = CreateRefObj(affix);
            if (affixRef == null) {
                return null;
            }
            var data = new SCEAffixDomain() {
                affix = affixRef,
                tag = this.tag,
                maxMultiply = this.maxMultiply,
                buffType = SCAffixBuffType.None
            };
            // type is a comma-separated list of SCAffixBuffType names that are OR-ed into one flag
            // value. With no type given, buffType stays None.
            if (!string.IsNullOrEmpty(type)) {
                var typeNames = type.Split(',');
                foreach (var tn in typeNames) {
                    var btype = (SCAffixBuffType)Enum.Parse(typeof(SCAffixBuffType), tn);
                    data.buffType |= btype;
                }
            }
            return data;
        }

        /// <summary>
        /// Tries the affix folder, then buffs, then skills, each time checking that the asset loads
        /// with the matching component. The first hit fixes the stored path. If none loads, the
        /// error is logged and null is returned.
        /// </summary>
        private static RefGameObject CreateRefObj(string affixName) {
            string affPath = string.Format("Affix_SCompet/{0}", affixName);
            if (ResLoader.Load<ASCAffix>(affPath) == null) {
                affPath = string.Format("pfb/buff/{0}", affixName);
                if (ResLoader.Load<Game_RoleBuff>(affPath) == null) {
                    affPath = string.Format("pfb/skill/{0}", affixName);
                    if (ResLoader.Load<Game_RoleSkill>(affPath) == null) {
                        affPath = null;
                    }
                }
            }
            if (affPath != null) {
                return new RefGameObject {
                    rwAssetPath = affPath
                };
            }
            Debug.LogError("找不到赛季竞赛词缀:" + affixName);
            return null;
        }
    }


    [Serializable]
    public class JsonSCEndlessAffixSetting {
        public JsonSCEModeAffixSetting normal = new JsonSCEModeAffixSetting();
        public JsonSCEModeAffixSetting hard = new JsonSCEModeAffixSetting();
        


        /// <summary>
        /// Converts the normal and hard JSON settings separately into the runtime setting.
        /// </summary>
        public SCEndlessAffixSetting Parse() {
            return new  SCEndlessAffixSetting(){
                normal = normal.Parse(),
                hard = hard.Parse(),
            };
        }
    }
}
