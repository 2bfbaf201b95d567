/*
 * Holds recommended builds, each pairing equipment ids with the rune ids suggested for them, and
 * answers which builds contain a given item. Inst loads the prefab once and at once replaces its
 * serialized config with a JSON copy read through SG_HotFix when one is available. Item ids arrive
 * as strings that toItemData splits; element 0 is resolved through Game_Item.getPfb to decide
 * whether the item is equipment or a rune. Several queries test against the build id saved in
 * Game_SaveLoad.rwCurBDRecommendation, while others search every build. ShowBuyUi hands a build id
 * to the purchase window.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Vals_BDRecommendation : MonoBehaviour
    {
        /// <summary>
        /// Cached instance, set only through Inst, which also applies the hot-fix config.
        /// </summary>
        static Vals_BDRecommendation _inst;

        /// <summary>
        /// The part of the configuration that HotFixUpCfg replaces as a whole. _tagIcon and _uiBuy
        /// are not inside it and keep their prefab values.
        /// </summary>
        [Serializable]
        public class InfoCfg
        {
            public DemoData _demoData;
            public PurchaseData _purchaseData;
            public BDRecommendationData[] _data;
        }

        [SerializeField]
        InfoCfg _cfg;

        // 展示tag的图标
        public TagData[] _tagIcon;
        [SerializeField] public CommonCode.RefGameObject _uiBuy;

        /// <summary>
        /// One recommended build. _order sets its position in GetDataList, with lower values first,
        /// and _id is the value rwCurBDRecommendation stores.
        /// </summary>
        [Serializable]
        public class BDRecommendationData
        {
            public string[] _tagLang;
            public int _order;
            public string _id;
            public string _nameLangId;
            public string _descLangId;
            public string[] _perks;
            public BDRecommendationEquipData[] _equipData;
        }

        /// <summary>
        /// One equipment slot of a build: the equipment id and the rune ids recommended on it.
        /// </summary>
        [Serializable]
        public class BDRecommendationEquipData
        {
            public string _equipId;
            public string[] _runeId;
        }

        [Serializable]
        public class PurchaseData
        {
            public int _equipQuality;
            public int _equipLv;
            public int _runeLv;
            public int _gem;
        }

        [Serializable]
        public class DemoData
        {
            public int _equipQuality;
            public int _equipLv;
            public int _runeLv;
        }

        [Serializable]
        public class TagData
        {
            public string _tagLang;
            public Sprite _icon;
        }

        /// <summary>
        /// Loading and hot-fixing happen together on first access, so callers going through Inst
        /// always see the patched config.
        /// </summary>
        public static Vals_BDRecommendation Inst
        {
            get
            {
                if (_inst == null)
                {
                    _inst = CommonCode.ResLoader.Load<Vals_BDRecommendation>("Vals_BDRecommendation");
                    _inst.HotFixUpCfg();
                }

                return _inst;
            }
        }

        public DemoData rDemoData
        {
            get { return _cfg._demoData; }
        }

        public PurchaseData rPurchaseData
        {
            get { return _cfg._purchaseData; }
        }

        public BDRecommendationData[] rCfgData
        {
            get { return _cfg._data; }
        }

        /// <summary>
        /// Returns the build whose _id equals id, or null for a missing id or no match.
        /// </summary>
        public BDRecommendationData GetData(string id)
        {
            if (id.isNull())
            {
                return null;
            }

            return _cfg._data.find(val => val._id == id);
        }

        /// <summary>
        /// Collects every build that lists this equipment, with the saved current build first and
        /// the rest in ascending _order. Returns null instead of an empty list when the item is not
        /// equipment or no build uses it.
        /// </summary>
        public List<BDRecommendationData> GetDataList(string equipID)
        {
            if (equipID.isNull())
            {
                return null;
            }

            // Element 0 of the parsed item string is the id matched against _equipId; any further
            // parts are ignored.
            string[] itemData = equipID.toItemData();
            var target = Game_Item.getPfb(itemData[0]);
            if (target == null)
            {
                return null;
            }
            if (target.rType != eItemType.equip)
            {
                return null;
            }

            var newList = new List<BDRecommendationData>();
            for (int i = 0; i < _cfg._data.Length; i++)
            {
                var curData = _cfg._data[i];
                var getData = curData._equipData.find(val => val._equipId == itemData[0]);
                if (getData != null)
                {
                    // -1 means append. The inner loop finds the first existing entry with a higher
                    // _order, so entries with equal _order keep config order. Example with current
                    // build C: A(2) gives [A]; B(1) goes before A, giving [B,A]; C jumps to index
                    // 0, giving [C,B,A]; D(0) skips C at index 0 and goes before B, giving
                    // [C,D,B,A].
                    int target2Add = -1;
                    for (int j = 0; j < newList.Count; j++)
                    {
                        // The current build always goes to index 0. When the list is still empty
                        // the loop body never runs, and Add puts it first anyway.
                        if (Game_SaveLoad.rwCurBDRecommendation == curData._id)
                        {
                            target2Add = 0;
                            break;
                        }

                        // The current build at the front keeps first place, so it is not compared
                        // by order.
                        if (j == 0 && newList[0]._id == Game_SaveLoad.rwCurBDRecommendation)
                        {
                            continue;
                        }

                        if (newList[j]._order > curData._order)
                        {
                            target2Add = j;
                            break;
                        }
                    }

                    if (target2Add == -1)
                    {
                        newList.Add(curData);
                    }
                    else
                    {
                        newList.Insert(target2Add, curData);
                    }
                }
            }

            if (newList.Count != 0)
            {
                return newList;
            }

            return null;
        }

        /// <summary>
        /// Returns the first build in config order that lists this equipment, whatever the saved
        /// current build is.
        /// </summary>
        public BDRecommendationData FindData(string equipID)
        {
            if (equipID.isNull())
            {
                return null;
            }

            string[] itemData = equipID.toItemData();
            var target = Game_Item.getPfb(itemData[0]);
            if (target == null)
            {
                return null;
            }
            if (target.rType != eItemType.equip)
            {
                return null;
            }

            for (int i = 0; i < _cfg._data.Length; i++)
            {
                var curData = _cfg._data[i];
                var getData = curData._equipData.find(val => val._equipId == itemData[0]);
                if (getData != null)
                {
                    return curData;
                }
            }

            return null;
        }

        /// <summary>
        /// True when a build with this id exists in the current config.
        /// </summary>
        public bool hasBDRecommendationID(string id)
        {
            if (id.isNull())
            {
                return false;
            }

            return _cfg._data.find(val => val._id == id) != null;
        }

        /// <summary>
        /// Within the saved current build, returns the slot for this equipment, or for a rune the
        /// first slot whose rune list contains it. Returns null for other item types, a missing
        /// build or no match.
        /// </summary>
        public BDRecommendationEquipData FindRecommendData(string itemID)
        {
            if (Game_SaveLoad.rwCurBDRecommendation.isNull())
            {
                return null;
            }

            // Goes through Inst rather than this instance, so the lookup uses the cached,
            // hot-fixed config.
            var info = Inst.GetData(Game_SaveLoad.rwCurBDRecommendation);
            if (info == null)
            {
                return null;
            }

            if (itemID.isNull())
            {
                return null;
            }

            string[] itemData = itemID.toItemData();
            var target = Game_Item.getPfb(itemData[0]);
            if (target == null)
            {
                return null;
            }
            if (target.rType != eItemType.equip && target.rType != eItemType.rune)
            {
                return null;
            }

            for (int i = 0; i < info._equipData.Length; i++)
            {
                var curData = info._equipData[i];
                if (target.rType == eItemType.equip)
                {
                    if (curData._equipId == itemData[0])
                    {
                        return curData;
                    }
                }
                else if (target.rType == eItemType.rune)
                {
                    foreach (var itemEntry in curData._runeId)
                    {
                        if (itemEntry == itemData[0])
                        {
                            return curData;
                        }
                    }
                }
            }

            return null;
        }

        // 是否是装备的推荐数据的一部分
        public bool hasRecommendEquip(string item)
        {
            // Searches every build, not just the current one. A rune id returns false because only
            // equipment is checked.
            var target = item;
            {
                if (target.isNull())
                {
                    return false;
                }

                string[] itemData = target.toItemData();
                var equip = Game_Item.getPfb(itemData[0]);
                if (equip == null)
                {
                    return false;
                }
                if (equip.rType == eItemType.equip)
                {
                    foreach (var data in _cfg._data)
                    {
                        if (data._equipData.findIndex(val => val._equipId == itemData[0]) != -1)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        // 是否是推荐的装备或者符文，前提条件是存在推荐id
        public bool isRecommendEquip(string item)
        {
            if (Game_SaveLoad.rwCurBDRecommendation.isNull())
            {
                return false;
            }

            var info = Inst.GetData(Game_SaveLoad.rwCurBDRecommendation);
            if (info == null)
            {
                return false;
            }

            var target = item;
            if (target.isNull())
            {
                return false;
            }

            string[] itemData = target.toItemData();
            var equip = Game_Item.getPfb(itemData[0]);
            if (equip == null)
            {
                return false;
            }
            // Equipment must appear as a slot of the current build; a rune counts if any slot of
            // that build recommends it.
            if (equip.rType == eItemType.equip)
            {
                return info._equipData.findIndex(val => val._equipId == itemData[0]) != -1;
            }

            if (equip.rType == eItemType.rune)
            {
                bool isMatch = false;
                foreach (var data in info._equipData)
                {
                    isMatch = data._runeId.findIndex(val => val == itemData[0]) != -1;
                    if (isMatch)
                    {
                        return isMatch;
                    }
                }

                return isMatch;
            }
            return false;
        }

        // 是否推荐了这个符文，前提条件是存在推荐id
        public bool isRecommendRune(string equip, string rune)
        {
            if (Game_SaveLoad.rwCurBDRecommendation.isNull())
            {
                return false;
            }

            var info = Inst.GetData(Game_SaveLoad.rwCurBDRecommendation);
            if (info == null)
            {
                return false;
            }

            if (equip.isNull() || rune.isNull())
            {
                return false;
            }

            string[] itemData = equip.toItemData();
            var equipRecommend = Game_Item.getPfb(itemData[0]);
            if (equipRecommend == null)
            {
                return false;
            }

            // The rune counts only when it is recommended on this particular equipment's slot.
            // Both ids must also resolve to item prefabs, though their item types are not checked.
            var dataFind = info._equipData.find(val => { return val._equipId == itemData[0]; });
            if (dataFind != null)
            {
                itemData = rune.toItemData();
                var runeRecommend = Game_Item.getPfb(itemData[0]);
                if (runeRecommend == null)
                {
                    return false;
                }

                return dataFind._runeId.findIndex(val => val == itemData[0]) != -1;
            }

            return false;
        }

        public void ShowBuyUi(string bdID)
        {
            // Passes the build id to Show on the Ui_BDRecommendation_Buy component of the object
            // that glbInst returns for the referenced prefab.
            _uiBuy.loaded.glbInst().GetComponent<Ui_BDRecommendation_Buy>().Show(bdID);
        }

        /// <summary>
        /// Reads BDRecommendation.txt through SG_HotFix. When it has content and parses as InfoCfg,
        /// that object replaces _cfg entirely, with no merge with the prefab values. Empty content
        /// or a failed parse leaves _cfg unchanged.
        /// </summary>
        public void HotFixUpCfg()
        {
            var content = SG_HotFix.Instance.SynRead("BDRecommendation.txt");
            if (content.isNotNull())
            {
                var cfgUp = CommonCode.JsonRW.loadStr<InfoCfg>(content);
                if (cfgUp != null)
                {
                    _cfg = cfgUp;
                }
            }
        }
    }
}
