/*
 * Parses skin shop configs into free and paid Data_ShopSkinSale entries, each pointing at a prefab
 * under pfb/skin/. The lists are comma-separated entries of space-separated fields, as in the item
 * shop. randSales rolls a stock from these entries by weight. Unlike the item shop, every entry
 * holds a cost and currency, the free list may be absent, and there is no ban list or pool refill.
 * Weight multipliers come from this class's own static onCalItemWeightMulEvent, not the item
 * shop's.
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
    public class Json_Shop_Skin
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
    public class Data_ShopSkinSale
    {
        public int _weight;
        public CommonCode.RefGameObject _pfb = new RefGameObject();
        [HideInInspector] public float _weightVal = -1f;//随机开关（用来计算随机值）不需要控制

        public ObscuredInt _cost;
        public ObscuredBool _costGem;
    }

    [Serializable]
    public class Data_Shop_Skin
    {
        #region 数据
        public static event Func<string, float> onCalItemWeightMulEvent;

        public string _id;
        public int _levelStart;

        [SerializeField] Data_ShopSkinSale[] _freeList;
        [SerializeField] public int _salesMin;
        [SerializeField] public int _salesMax;
        [SerializeField] Data_ShopSkinSale[] _salesList;

        public Data_ShopSkinSale[] freeList { get => _freeList; }
        public Data_ShopSkinSale[] salesList { get => _salesList; }
        #endregion
        #region Json映射 --------------------------------------------------------------|
        public Data_Shop_Skin(Json_Shop_Skin jsonShop)
        {
            _id = jsonShop._id;
            _levelStart = jsonShop._levelStart;
            // An empty free-list string leaves _freeList null, which randSales checks before
            // offering a free skin.
            if (jsonShop._freeList != "")
            {
                string[] arrFree = jsonShop._freeList.Split(',');
                _freeList = new Data_ShopSkinSale[arrFree.Length];
                for (int i = 0; i < arrFree.Length; i++)
                {
                    // Free entries read "id weight cost currency". Cost falls back to 1, and the
                    // currency is gems only for the exact word "gem".
                    string[] subStr = arrFree[i].Trim().Split(' ');
                    string lootSaleId = subStr.getVal(0, "");
                    int weight = subStr.getVal<int>(1, 1);
                    int cost = subStr.getVal<int>(2, 1);
                    bool isGemCost = subStr.getVal(3, "") == "gem";
                    Data_ShopSkinSale data = new Data_ShopSkinSale();

                    // Unlike item entries, the prefab path is always set from the id, with no
                    // lookup first.
                    string pfbPath = $"pfb/skin/{lootSaleId}";
                    pfbPath.assert($"shop {_id} no free Item {lootSaleId}");
                    data._pfb.rwAssetPath = pfbPath;

                    data._weight = weight;
                    data._cost = cost;
                    data._costGem = isGemCost;
                    _freeList[i] = data;
                }
            }


            _salesMin = jsonShop._salesMin;
            _salesMax = jsonShop._salesMax;
            // There is no empty check here; splitting an empty string gives one entry built from
            // an empty string.
            string[] arrSales = jsonShop._salesList.Split(',');
            _salesList = new Data_ShopSkinSale[arrSales.Length];
            for (int i = 0; i < arrSales.Length; i++)
            {
                string[] subStr = arrSales[i].Trim().Split(' ');
                string lootSaleId = subStr.getVal(0, "");
                int weight = subStr.getVal<int>(1, 1);
                int cost = subStr.getVal<int>(2, 1);
                bool isGemCost = subStr.getVal(3, "") == "gem";

                string pfbPath = $"pfb/skin/{lootSaleId}";
                pfbPath.assert($"shop {_id} no Itemskin itemId");
                Data_ShopSkinSale data = new Data_ShopSkinSale();
                data._pfb.rwAssetPath = pfbPath;

                data._weight = weight;
                data._cost = cost;
                data._costGem = isGemCost;
                _salesList[i] = data;
            }

        }
        #endregion
        #region 逻辑 -----------------------------------------------------------|
        /// <summary>
        /// Returns 1 plus the sum of every handler's value for the skin's resource name.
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
        public List<Data_ShopSkinSale> randSales(bool banFree)
        {
            List<Data_ShopSkinSale> sales = new List<Data_ShopSkinSale>();
            // A free skin is tried only when free items aren't banned, a free list exists and
            // Range(0, 2) returns 1.
            if (!banFree && _freeList != null && UnityEngine.Random.Range(0, 2) == 1)
            {
                float totalWeight = 0;
                // Running totals: weights 1 and 4 give 1 and 5, so with no handlers a roll in [0,
                // 5) picks the second skin four times in five.
                foreach (Data_ShopSkinSale dss in _freeList)
                {
                    totalWeight += Mathf.Max(dss._weight, 1) * GetItemWeightMul(dss._pfb.rResName);
                    dss._weightVal = totalWeight;
                }

                float randVal = UnityEngine.Random.Range(0f, totalWeight);
                foreach (Data_ShopSkinSale dss in _freeList)
                {
                    if (randVal < dss._weightVal)
                    {
                        sales.Add(dss);
                        break;
                    }
                }
            }

            List<Data_ShopSkinSale> oriList = new List<Data_ShopSkinSale>(_salesList);
            // The paid copy of the chosen free skin, matched by resource name, is removed so it
            // isn't sold twice.
            foreach (Data_ShopSkinSale dss in sales)
            {
                for (int i = 0; i < oriList.Count; i++)
                {
                    if (oriList[i]._pfb.rResName.Equals(dss._pfb.rResName))
                    {
                        oriList.RemoveAt(i);
                        break;
                    }
                }
            }

            // Paid picks fill the random total minus any free skin. The pool isn't refilled, so
            // once it is empty the total is 0, the pick loop finds no entry, and nothing more is
            // added.
            int randNum = UnityEngine.Random.Range(_salesMin, _salesMax + 1) - sales.Count;
            for (int i = 0; i < randNum; i++)
            {
                float totalWeight = 0;
                foreach (Data_ShopSkinSale dss in oriList)
                {
                    totalWeight += Mathf.Max(dss._weight, 1) * GetItemWeightMul(dss._pfb.rResName);
                    dss._weightVal = totalWeight;
                }

                float randVal = UnityEngine.Random.Range(0f, totalWeight);
                foreach (Data_ShopSkinSale dss in oriList)
                {
                    if (randVal < dss._weightVal)
                    {
                        sales.Add(dss);
                        // Removing inside the foreach is followed at once by break, so the loop
                        // never enumerates the changed list.
                        oriList.Remove(dss);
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
