/*
 * Turns loot-table and extra-loot JSON records into runtime data. Data_Loot builds a weighted list
 * of item prefab paths under pfb/item. Data_Loot_ExGroup wraps each extra-loot entry in
 * Data_Loot_Ex and checks that boss-card entries name items starting with "bosscard_".
 */
using System;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    [Serializable]
    public class Json_Loot
    {
        public string _id = "";
        public int _unlockLevel;
        public string _type = "";          //Boss 非Boss。
        public string _itemList = "";
    }

    [Serializable]
    public class Data_Loot
    {
        [HideInInspector]public string _id;
        public int _unlockLevel;
        public LootType _type;          // 道具类型（决定掉落物品金光等）
        public RandRefPack _itemList = new RandRefPack() { };        // 掉落包

        public Data_Loot(Json_Loot jsonLoot)
        {
            _id = jsonLoot._id;
            _unlockLevel = jsonLoot._unlockLevel;
            // An empty type string leaves _type at the enum's default value.
            if (Ex.isNotNull(jsonLoot._type))
            {
                _type = jsonLoot._type.toEnum<LootType>("Data_Loot：" + jsonLoot._id); 
            }


            // Entries are "file weight", separated by commas and trimmed: "a 5, b 1" becomes
            // pfb/item/a with weight 5 and pfb/item/b with weight 1. The default empty string
            // still yields one entry with the path "pfb/item/".
            string[] params1 = jsonLoot._itemList.Split(',');
            _itemList._refList = new RandRef[params1.Length];
            for (int i = 0; i < params1.Length; i++)
            {
                string[] params2 = params1[i].Trim().Split(' ');
                var fileName = params2.getVal(0, "");
                var rate = params2.getVal(1, 1);
                string assetPath = string.Format("pfb/item/{0}", fileName);

                Ex.assert(assetPath, "loot " + _id + " no dropItem " + fileName);

                _itemList._refList[i] = new RandRef()
                {
                    _objType = { rwAssetPath = assetPath },
                    _rate = rate
                };
            }
        }
    }


    [Serializable]
    public class Json_Loot_ex
    {
        public float _rate;
        public string _type = "";   // gold  cards  cost
        public string _dropList = "";
    }

    [Serializable]
    public class Json_loot_exGroup
    {
        public string _id = "";
        public Json_Loot_ex[] _loots;
    }

    // 道具掉落包的 额外掉落内容
    [Serializable]
    public class Data_Loot_ExGroup
    {
        [HideInInspector] public string _id;

        public Data_Loot_Ex[] _loots;

        /// <summary>
        /// group._loots must be non-null. A BossCard drop not starting with "bosscard_" is logged
        /// as an error but kept.
        /// </summary>
        public Data_Loot_ExGroup(Json_loot_exGroup group)
        {
            _id = group._id;
            _loots = new Data_Loot_Ex[group._loots.Length];
            for(int i = 0; i < group._loots.Length; i++)
            {
                _loots[i] = new Data_Loot_Ex(group._loots[i]);

                if(_loots[i]._type == LootExType.BossCard)
                {
                    foreach(var val in _loots[i]._dropList._valList)
                    {
                        if (!val._val.StartsWith("bosscard_"))
                        {
                            Ex.logError("无尽楼层掉落boss门票配置错误：掉落物需要以bosscard_开头 @ " + _id);
                        }
                    }
                }
            }
        }
    }
}
