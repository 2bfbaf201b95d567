/*
 * Parses shop configs whose lists are comma-separated entries of space-separated fields. The
 * constructor turns them into free and paid Data_ShopSale entries, linking each to an item prefab
 * when Game_Item finds one. randSales rolls a stock: maybe one free item, then a random number of
 * paid items picked by weight without repeats, skipping names in the saved ban list. Weights are
 * scaled by handlers attached to the static onCalItemWeightMulEvent. Each roll writes running
 * totals into the entries' shared _weightVal fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;
using CodeStage.AntiCheat.ObscuredTypes;

namespace JalmeDex
{
    #region Json ---------------------------------------------------- |
    [Serializable]
    public class Json_Shop
    {
        public string _id = "";
        public int _levelStart = 1;
        public string _freeList = "";
        public int _salesMin;
        public int _salesMax;
        public string _salesList = "";
    }
    #endregion

    #region DB_Shop ---------------------------------------------------- | ---------------------------
    [Serializable]
    public class Data_ShopSale
    {
        public string _itemID;
        [NoLabel]public RefGameObject _pfb = new RefGameObject();
        /// <summary>
        /// Holds the running weight total written during a roll; an entry is picked when the random
        /// value falls below it.
        /// </summary>
        [HideInInspector]public float _weightVal = -1f;//随机开关（用来计算随机值）不需要控制
        

        public int _weight;
        public int _lv = 1;
        public int _count = 1;

        public ObscuredInt _cost;
        public bool _costGem;

        public eItemQuality _quality;

        public Vector3[] _dropItemPowerCfg; //装备强化配置(3条)
       
    }

    [Serializable]
    public class Data_Shop
    {
        #region 数据
        /// <summary>
        /// Each handler returns an extra weight term for an item name; GetItemWeightMul adds all of
        /// them to a base of 1.
        /// </summary>
        public static event Func<string, float> onCalItemWeightMulEvent;

        public string _id;
        public int _levelStart;
        [SerializeField] Data_ShopSale[] _freeList;
        [SerializeField] public int _salesMin;
        [SerializeField] public int _salesMax;
        [SerializeField] Data_ShopSale[] _salesList;

        public Data_ShopSale[] freeList { get => _freeList; }
        public Data_ShopSale[] salesList { get => _salesList; }
        #endregion
        #region Json映射 --------------------------------------------------------------|
        public Data_Shop(Json_Shop jsonShop)
        {
            _id = jsonShop._id;
            _levelStart = jsonShop._levelStart;
            // Free entries read "id weight lv count quality powerCfg", with getVal fallbacks for
            // missing fields. For example, "potion 5" gives weight 5, lv 1, count 1 and quality
            // normal.
            string[] arrFree = jsonShop._freeList.Split(',');
            _freeList = new Data_ShopSale[arrFree.Length];
            for (int i = 0; i < arrFree.Length; i++)
            {
                string[] subStr = arrFree[i].Trim().Split(' ');
                string lootSaleId = subStr.getVal(0, "");
                int weight = subStr.getVal<int>(1, 1);
                int lv = subStr.getVal<int>(2, 1);
                int count = subStr.getVal<int>(3, 1);
                string itemQuality = subStr.getVal(4, "normal");
                Data_ShopSale data = new Data_ShopSale();
                // The prefab path is set only when Game_Item.getPfb finds the item. Otherwise _pfb
                // stays unset and the entry is matched by _itemID alone.
                if(Game_Item.getPfb(lootSaleId) != null)
                {
                    string pfbPath = $"pfb/item/{lootSaleId}";
                    pfbPath.assert($"shop {_id} no free Item {lootSaleId}");
                    data._pfb.rwAssetPath = pfbPath;
                }
                
                data._weight = weight;
                data._lv = lv;
                // Count goes through max(1), so a 0 or negative count still sells one.
                data._count = count.max(1);
                data._itemID = lootSaleId;

                if (itemQuality.isNotNull())
                {
                    data._quality = itemQuality.toEnum<eItemQuality>(_id);
                }

                string dropItemPowerCfg = subStr.getVal(5, "");

                data._dropItemPowerCfg = Game_ExFunc.phaseEquipPowerCfg(dropItemPowerCfg);


                _freeList[i] = data;
            }

            _salesMin = jsonShop._salesMin;
            _salesMax = jsonShop._salesMax;
            // Paid entries add cost and currency after the weight: "id weight cost currency lv
            // count quality powerCfg". The currency counts as gems only when it is exactly "gem".
            string[] arrSales = jsonShop._salesList.Split(',');
            _salesList = new Data_ShopSale[arrSales.Length];
            for (int i = 0; i < arrSales.Length; i++)
            {
                string[] subStr = arrSales[i].Trim().Split(' ');
                string lootSaleId = subStr.getVal(0, "");
                int weight = subStr.getVal<int>(1, 1);
                int cost = subStr.getVal<int>(2, 1);
                bool isGemCost = subStr.getVal(3, "") == "gem";
                int lv = subStr.getVal<int>(4, 1);
                int count = subStr.getVal<int>(5, 1);
                string itemQuality = subStr.getVal(6, "normal");
                Data_ShopSale data = new Data_ShopSale();
                if (Game_Item.getPfb(lootSaleId) != null)
                {
                    string pfbPath = $"pfb/item/{lootSaleId}";
                    pfbPath.assert($"shop {_id} no Item {lootSaleId}");
                    data._pfb.rwAssetPath = pfbPath;
                }
                    
                data._weight = weight;
                data._cost = cost;
                data._costGem = isGemCost;
                data._lv = lv;
                data._count = count.max(1);
                data._itemID = lootSaleId;
                if (itemQuality.isNotNull())
                {
                    data._quality = itemQuality.toEnum<eItemQuality>(_id);
                }

                string dropItemPowerCfg = subStr.getVal(7, "");
                data._dropItemPowerCfg = Game_ExFunc.phaseEquipPowerCfg(dropItemPowerCfg);

                _salesList[i] = data;
            }
        }
        #endregion
        #region 逻辑 -----------------------------------------------------------|
        /// <summary>
        /// Starts from 1 and adds each handler's result. Handlers returning 0.5 and 0.25 give 1.75;
        /// with none attached the weight is unchanged.
        /// </summary>
        private static float GetItemWeightMul(string itemName)
        {
            float result = 1;
            if (onCalItemWeightMulEvent != null)
            {
                foreach (Delegate d in onCalItemWeightMulEvent.GetInvocationList())
                {
                    result += (float)d.DynamicInvoke(new object[] { itemName });
                }
            }
            return result;
        }

        public List<Data_ShopSale> randSales(bool banFree)
        {
            List<Data_ShopSale> sales = new List<Data_ShopSale>();
            // Range(0, 2) on ints returns 0 or 1, so a free item is tried on about half of the
            // calls where free items are allowed.
            if (!banFree && UnityEngine.Random.Range(0, 2) == 1)
            {
                float totalWeight = 0;
                // Builds running totals. Weights below 1 count as 1. Weights 2 and 3 with
                // multiplier 1 give _weightVal 2 and 5, so a roll in [0, 5) below 2 picks the
                // first entry. The multiplier is looked up by the prefab's resource name when
                // loaded, otherwise by the item ID.
                foreach (Data_ShopSale dss in _freeList)
                {
                    if (dss._pfb.loaded != null)
                    {
                        totalWeight += Mathf.Max(dss._weight, 1) * GetItemWeightMul(dss._pfb.rResName);
                    }
                    else
                    {
                        totalWeight += Mathf.Max(dss._weight, 1) * GetItemWeightMul(dss._itemID);
                    }
                    dss._weightVal = totalWeight;
                }

                float randVal = UnityEngine.Random.Range(0f, totalWeight);
                foreach (Data_ShopSale dss in _freeList)
                {
                    if (randVal < dss._weightVal)
                    {
                        sales.Add(dss);
                        break;
                    }
                }
            }

            // Collects paid entries already placed in the stock, so they stay out when the pool is
            // rebuilt.
            List<Data_ShopSale> excludeList = new List<Data_ShopSale>();
            List<Data_ShopSale> oriList = new List<Data_ShopSale>(_salesList);
            
            // Names in the saved comma-separated ban list are removed from the pool. They match
            // the loaded prefab name, or the item ID when no prefab is loaded. Only the first
            // match for each name is removed.
            if(Game_SaveLoad.rwShopBanItme.isNotNull())
            {
                string[] banItems = Game_SaveLoad.rwShopBanItme.Split(',');
                for(int i = 0; i < banItems.Length; i++)
                {
                    string item = banItems[i];

                    Data_ShopSale data = oriList.Find(val =>
                    {
                        return (val._pfb.loaded == null ? val._itemID : val._pfb.loaded.name) == item;
                    });

                    if(data != null)
                    {
                        oriList.Remove(data);
                    }
                }
            }

            // A paid entry matching the chosen free item is taken out of the pool so the item
            // isn't offered twice.
            foreach (Data_ShopSale dss in sales)
            {
                for (int i = 0; i < oriList.Count; i++)
                {
                    if ((oriList[i]._pfb.loaded == null ? oriList[i]._itemID : oriList[i]._pfb.rResName).Equals(dss._pfb.loaded == null ? dss._itemID : dss._pfb.rResName))
                    {
                        excludeList.Add(oriList[i]);
                        oriList.RemoveAt(i);
                        break;
                    }
                }
            }

            // The free item counts toward the total. With min 3, max 5 and one free item, 2 to 4
            // paid items are drawn; the +1 is needed because int Range excludes its max.
            int randNum = UnityEngine.Random.Range(_salesMin, _salesMax + 1) - sales.Count;
            for (int i = 0; i < randNum; i++)
            {
                float totalWeight = 0;

                // When the pool runs dry, it is rebuilt from all paid entries minus those already
                // chosen, and the saved ban list is cleared before excludeList is emptied.
                if(oriList.Count <= 0)
                {
                    oriList = new List<Data_ShopSale>(_salesList);
                    Game_SaveLoad.rwShopBanItme = string.Empty;
                    foreach(Data_ShopSale dss in excludeList)
                    {
                        oriList.Remove(dss);
                    }
                    excludeList.Clear();
                }

                // Totals are recomputed on every pick because the pool shrinks after each one.
                foreach (Data_ShopSale dss in oriList)
                {
                    totalWeight += Mathf.Max(dss._weight, 1) * GetItemWeightMul(dss._pfb.loaded == null ? dss._itemID : dss._pfb.rResName);
                    dss._weightVal = totalWeight;
                }

                float randVal = UnityEngine.Random.Range(0f, totalWeight);
                foreach (Data_ShopSale dss in oriList)
                {
                    if (randVal < dss._weightVal)
                    {
                        sales.Add(dss);
                        // The break right after this removal ends the foreach before it enumerates
                        // the changed list again.
                        oriList.Remove(dss);
                        excludeList.Add(dss);
                        break;
                    }
                }
            }

            return sales;
        }
        #endregion
    }
    #endregion
}
