/*
 * Config asset for preset roles used by the season activity. It holds three arrays: role data,
 * loot lists that group prefab ids under a loot id, and mode entries that pair a mode name with a
 * loot id. On init, hot-fix text files may replace each array independently. GetSelfRoleInfo takes
 * a snapshot of the player's current perks and equipment as an SARolePrefabData. That type's
 * GetPerks and GetEquip rebuild the perk table and six-slot equipment array from it.
 */
using System.Collections;
using System.Collections.Generic;
using JalmeDex;
using UnityEngine;
using CommonCode;
using Ex = CommonCode.Ex;

namespace SeasonActivity
{
    [ConfigPath("Config/SARolePrefabInfo")]
    [CreateAssetMenu(fileName = "SARolePrefabInfo", menuName = "SeasonActivity/SARolePrefabInfo")]
    public class SARolePrefabInfo : SingletonConfig<SARolePrefabInfo>
    {
        public SARolePrefabMode[] _modeData;
        public SARolePrefabData[] _data;
        public SARolePrefabLoot[] _loot;

        protected override void OnInit()
        {
            HotReadData();
        }

        /// <summary>
        /// Each file is optional. A missing or empty read, or JSON that parses to null, keeps the
        /// array already in the asset, so one bad file does not affect the other two.
        /// </summary>
        void HotReadData()
        {
            string data = SingletonUnity<SG_HotFix>.Instance.SynRead("rolePrefabInfoCfg.txt");
            if (Ex.isNotNull(data))
            {
                var dataTemp = JsonRW.loadStr<SARolePrefabData[]>(data);
                if (dataTemp != null)
                {
                    _data = dataTemp;
                }
            }

            data = SingletonUnity<SG_HotFix>.Instance.SynRead("rolePrefabLootCfg.txt");
            if (Ex.isNotNull(data))
            {
                var dataTemp = JsonRW.loadStr<SARolePrefabLoot[]>(data);
                if (dataTemp != null)
                {
                    _loot = dataTemp;
                }
            }

            data = SingletonUnity<SG_HotFix>.Instance.SynRead("rolePrefabModeData.txt");
            if (Ex.isNotNull(data))
            {
                var dataTemp = JsonRW.loadStr<SARolePrefabMode[]>(data);
                if (dataTemp != null)
                {
                    _modeData = dataTemp;
                }
            }
        }

        /// <summary>
        /// Only perks that Vals knows are kept. Empty equipment slots and entries that toItemData
        /// cannot split are skipped, so the result can hold fewer equips than there are slots.
        /// </summary>
        public SARolePrefabData GetSelfRoleInfo()
        {
            var data = new SARolePrefabData();

            // 特性
            var selfPerks = Game_SaveLoad.getPerks();
            var perksList = new List<string>();
            if (selfPerks != null && selfPerks.Count > 0)
            {
                foreach (DictionaryEntry pair in selfPerks)
                {
                    if (Vals.Inst.getPerk(pair.Key as string) != null)
                    {
                        perksList.Add(pair.Key as string);
                    }
                }
            }
            data._perks = perksList.ToArray();

            // 装备
            object[] selfEquip = Game_SaveLoad.rEquips;
            var equipList = new List<SARolePrefabEquipData>();
            for (int i = 0; i < selfEquip.Length; i++)
            {
                var itemData = selfEquip[i] as string;
                if (itemData.isNull())
                {
                    continue;
                }

                string[] equipData = itemData.toItemData();
                if (equipData == null)
                {
                    continue;
                }

                var tmpEquip = new SARolePrefabEquipData();
                tmpEquip._equipId = equipData[0];
                Game_ItemEquip_Save equipSave = Game_ItemEquip_Save.loadStr(equipData[1]);

                // 符文
                var runeData = equipSave._rune;
                var equip = Game_Item.getPfb(equipData[0]) as Game_ItemEquip;
                int initNum = Check.getSlotInitNum(equip, equipSave);
                int maxNum_ = Check.getSlotMaxNum(equip, equipSave);
                // Keeps only the unlocked rune slots: quality plus initial slots, capped at the
                // maximum. Example: quality 2, 1 initial slot and a maximum of 4 give 3; quality 4
                // with the same slots gives 4.
                int newRuneCnt = Mathf.Min(((int)equipSave._quality) + initNum, maxNum_);

                tmpEquip._quality = (int)equipSave._quality;
                tmpEquip._lv = equipSave._lv;
                tmpEquip._rune = new SARolePrefabRuneData[newRuneCnt];

                for (int j = 0; j < newRuneCnt; j++)
                {
                    // Empty rune slots stay null in the array, so the slot positions match the
                    // saved equipment.
                    if (runeData[j] != null)
                    {
                        tmpEquip._rune[j] = new SARolePrefabRuneData();
                        Game_ItemRune_Save tmpSave = new Game_ItemRune_Save(runeData[j]);
                        tmpEquip._rune[j]._runeId = tmpSave._runeId;
                        tmpEquip._rune[j]._lv = (int)tmpSave._lv;
                    }
                }

                equipList.Add(tmpEquip);
            }

            data._equips = equipList.ToArray();

            return data;
        }
    }

    [System.Serializable]
    public class SARolePrefabMode
    {
        public string _modeType;
        public string _lootId;

        /// <summary>
        /// Parses _modeType into eSAGameMode each time it is read.
        /// </summary>
        public eSAGameMode rModeType { get { return _modeType.toEnum<eSAGameMode>(); } }
    }

    [System.Serializable]
    public class SARolePrefabData
    {
        public string _id;
        public string _nameLangId;
        public string _descLangId;
        public string[] _perks;
        public SARolePrefabEquipData[] _equips;

        /// <summary>
        /// Each perk id maps to 1. A repeated id in _perks makes Hashtable.Add throw
        /// ArgumentException.
        /// </summary>
        public Hashtable GetPerks()
        {
            var table = new Hashtable();

            foreach (var pair in _perks)
            {
                table.Add(pair, 1);
            }

            return table;
        }

        /// <summary>
        /// Returns six slots, indexed by equip type. Equips whose prefab is not found are skipped
        /// and leave their slot null. A later equip of the same type overwrites an earlier one.
        /// </summary>
        public object[] GetEquip()
        {
            var tempItems = new object[6];

            for (int i = 0; i < _equips.Length; i++)
            {
                var equip = Game_Item.getPfb(_equips[i]._equipId) as Game_ItemEquip;

                if(equip == null)
                {
                    continue;
                }

                // A fresh item is generated at the stored level and quality. Its save data is then
                // parsed so runes can be written into it.
                string itemId = Game_ItemEquip.genNewEquip(_equips[i]._equipId, _equips[i]._lv, (eItemQuality)_equips[i]._quality);
                var itemData = Game_ItemEquip_Save.loadStr(JalmeDex.Ex.toItemData(itemId)[1]);
                int realIndex = 0;
                // Null or unknown runes are skipped, and the rest are packed to the front. For
                // example, runes [A, null, B] fill slots 0 and 1 with A and B.
                for (int j = 0; j < _equips[i]._rune.Length; j++)
                {
                    if (_equips[i]._rune[j] == null || Game_Item.getPfb(_equips[i]._rune[j]._runeId) == null)
                    {
                        continue;
                    }

                    itemData._rune[realIndex++] = Game_ItemRune.genNewRune(_equips[i]._rune[j]._runeId, _equips[i]._rune[j]._lv);
                }

                itemId = Game_ItemEquip.updateSaveData(itemId, itemData);

                // A two-handed item is written to slots 0 and 1 with the same id, so it fills both
                // hand slots.
                if (equip.rEquipType == eItemEquipType.hand_two)
                {
                    tempItems[0] = itemId;
                    tempItems[1] = itemId;
                }
                else
                {
                    tempItems[(int)equip.rEquipType] = itemId;
                }
            }

            return tempItems;
        }
    }

    [System.Serializable]
    public class SARolePrefabEquipData
    {
        public string _equipId;
        public int _lv;
        public int _quality;
        public SARolePrefabRuneData[] _rune;
    }

    [System.Serializable]
    public class SARolePrefabRuneData
    {
        public string _runeId;
        public int _lv;
    }

    [System.Serializable]
    public class SARolePrefabLoot
    {
        public string _lootId;
        public string[] _prefabId;
    }
}
