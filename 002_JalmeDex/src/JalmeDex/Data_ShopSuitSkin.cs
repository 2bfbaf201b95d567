/*
 * Parses suit skin shop configs, a JSON array of suits. Each suit has a name, one-draw and
 * ten-draw gem prices and a comma-separated list of "skinId weight" entries. The constructor turns
 * each suit into a Data_ShopSuitSkinSale holding one Data_ShopSuitSkinSingle per skin. randSales
 * finds a suit by id and draws skins from it by weight, with repeats allowed. The nested
 * Data_Shop_SuitSkinIap holds a suit's gift bundles: it points its skins at pfb/skin/ prefabs and
 * rewrites purchase ids for one build version.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace JalmeDex
{
    #region Json -------------------------------|

    //一条套装肯能有多套长连皮肤配置，全局暂时只能通过编号来区分套装是属于一个人的
    [Serializable]
    public class Json_Shop_SuitSkin
    {
        public string _id = "";
        public string _suitname;
        public string _skinlist = "";
        public int _OneCostGem;
        public int _TenCostGem;
    }
    #endregion

    #region DB_Shop ---------------------|

    /// <summary>
    /// 先应策划要求需文档上每一套皮肤需要拆分开独立注入商店  之前_saleList废弃
    /// </summary>
    [Serializable]
    public class Data_ShopSuitSkinSingle
    {
        public RefGameObject _pfb = new RefGameObject();
        [HideInInspector] public float _weightVal = -1f;//随机开关（用来计算随机值）不需要控制
        public int _weight;
    }

    /// <summary>
    /// 逻辑层所需根据需求描述，多次抽取皮肤
    /// </summary>
    [Serializable]
    public class Data_ShopSuitSkinSale
    {
        public string _id;
        public string _suitname;
        public ObscuredInt _OneCostGem;
        public ObscuredInt _TenCostGem;
        public float _offNumber;
        public Data_ShopSuitSkinSingle[] _skinlist;
    }

    [Serializable]
    public class Data_Shop_SuitSkin
    {

        #region 数据
        public static event Func<string, float> onCalItemWeightMulEvent;

        [SerializeField] Data_ShopSuitSkinSale[] _salesList;

        public Data_ShopSuitSkinSale[] salesList { get => _salesList; }
        #endregion

        #region Json映射 -------------------|
        public Data_Shop_SuitSkin(Json_Shop_SuitSkin[] jsonShop)
        {
     
            // A null array logs an error and returns early, leaving _salesList unset.
            if(jsonShop==null)
            {
                "皮肤套装商店配置异常".logError();
                return;
            }
            _salesList = new Data_ShopSuitSkinSale[jsonShop.Length];
            for (int j = 0; j < jsonShop.Length; j++)
            {
                var suitData = jsonShop[j];
                var dataSuit = new Data_ShopSuitSkinSale();
                dataSuit._id = suitData._id;
                dataSuit._suitname = suitData._suitname;
                dataSuit._OneCostGem = suitData._OneCostGem;
                dataSuit._TenCostGem = suitData._TenCostGem;
                string[] arrsuSales = suitData._skinlist.Split(',');
                dataSuit._skinlist = new Data_ShopSuitSkinSingle[arrsuSales.Length];
                for (int i = 0; i < arrsuSales.Length; i++)
                {
                    // Each skin entry reads "id weight", with weight falling back to 1: "a 3, b"
                    // gives a weight 3 and b weight 1.
                    string[] subStr = arrsuSales[i].Trim().Split(' ');
                    string lootSaleId = subStr.getVal(0, "");
                    int weight = subStr.getVal<int>(1, 1);

                    var data = new Data_ShopSuitSkinSingle();
                    string pfbPath = $"pfb/skin/{lootSaleId}";
                    pfbPath.assert($"shop {suitData._id} no free Item {lootSaleId}");
                    data._pfb.rwAssetPath = pfbPath;

                    data._weight = weight;
                    dataSuit._skinlist[i] = data;
                }

                _salesList[j] = dataSuit;
            }

        }
        #endregion

        #region 逻辑 ------------------------|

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

        /// <summary>
        /// Returns the first suit with a matching _id; randSales treats a null result as an unknown
        /// suit.
        /// </summary>
        public Data_ShopSuitSkinSale GetSuitSkinSale(string _id) => salesList.find(val => val._id == _id);

        /// <summary>
        /// Draws _randomnumber skins independently. Nothing is removed, so a skin can repeat, and
        /// totals are rebuilt on each draw. With weights 1 and 3 and no handlers, each draw picks
        /// the second skin three times in four. An unknown id returns null; a zero or negative
        /// count returns an empty list.
        /// </summary>
        public List<Data_ShopSuitSkinSingle> randSales(string _id, int _randomnumber  )
        {
            Data_ShopSuitSkinSale dataSale = GetSuitSkinSale(_id);
            if (dataSale == null)
                return null;

            List<Data_ShopSuitSkinSingle> sales = new List<Data_ShopSuitSkinSingle>();

            for (int i = 0; i < _randomnumber; i++)
            {
                float totalWeight = 0;
                foreach (Data_ShopSuitSkinSingle dss in dataSale._skinlist)
                {
                    totalWeight += Mathf.Max(dss._weight, 1) * GetItemWeightMul(dss._pfb.rResName);
                    dss._weightVal = totalWeight;
                }
                float randVal = UnityEngine.Random.Range(0f, totalWeight);
                foreach (Data_ShopSuitSkinSingle dss in dataSale._skinlist)
                {
                    if (randVal < dss._weightVal)
                    {
                        sales.Add(dss);
                        break;
                    }
                } 
            }
            return sales;
        }

        #endregion

			#region 套装皮肤礼包
		[Serializable]
		public class Data_Shop_SuitSkinIap
		{
			public string _id;
			public string _suitname;
			public RefGameObject[] _refSkins;
			public Data_Shop_SuitSkinIapInfo _normalGift;
			public Data_Shop_SuitSkinIapInfo _highGift;

			public Data_Shop_SuitSkinIap(Json_Shop_SuitSkinIap jsonShop)
			{
				_id = jsonShop._id;
				_suitname = jsonShop._suitname;
				// One RefGameObject per skin name, each pointing at pfb/skin/ plus the name.
				_refSkins = new RefGameObject[jsonShop._refSkins.Length];
				for(int i = 0; i < jsonShop._refSkins.Length; i++)
				{
					_refSkins[i] = new RefGameObject();
					string pfbPath = $"pfb/skin/{jsonShop._refSkins[i]}";
					pfbPath.assert($"shop {jsonShop._id} no free Item {jsonShop._refSkins[i]}");
					_refSkins[i].rwAssetPath = pfbPath;
				}

				// Gift infos are class instances assigned by reference, so the purchase-id rewrite
				// below also changes the objects held by jsonShop.
				_normalGift = jsonShop._normalGift;
				_highGift = jsonShop._highGift;
				// Only in the CN_Other version, a cn segment is inserted after the purchase-id
				// prefix of both gifts.
				if(Vals.Inst._versionType._curVersion == versionType.CN_Other)
				{
					_normalGift._iapId = jsonShop._normalGift._iapId.Replace("com.studio.", "com.studio.cn.");
					_highGift._iapId = jsonShop._highGift._iapId.Replace("com.studio.", "com.studio.cn.");
				}
			}
		}

		public class Json_Shop_SuitSkinIap
		{
			public string _id;
			public string _suitname;
			public string[] _refSkins;
			public Data_Shop_SuitSkinIapInfo _normalGift;
			public Data_Shop_SuitSkinIapInfo _highGift;
		}

		/// <summary>
		/// Purchase id and extra bundled items for one gift tier.
		/// </summary>
		[Serializable]
		public class Data_Shop_SuitSkinIapInfo
		{
			public string _iapId;
			public CompositeItemData[] _exItem;
		}

		#endregion
	}
    #endregion
}
