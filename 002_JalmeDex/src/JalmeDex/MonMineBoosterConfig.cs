/*
 * Holds the data for a monthly mine booster purchase. It loads the same way as the other booster
 * config: a lazily loaded resource asset whose data a hot-update JSON text can replace, with
 * exceptions swallowed. Purchase refuses the buy if holes, drill bits or bombs plus this package's
 * counts would exceed the season caps. A successful buy activates the "s6MonGift" monthly gift and
 * saves, rather than adding those counts directly.
 */
using CommonCode;
using Season6;
using UnityEngine;

namespace JalmeDex
{
    [CreateAssetMenu(fileName = "MonMineBoosterConfig", menuName = "Iap/MonMineBoosterConfig")]
    public class MonMineBoosterConfig : ScriptableObject
    {
        [System.Serializable]
        public class MonMineBoosterData
        {
            public string _productId;
            /// <summary>
            /// Gives the same CN_IOS product id rewrite as the other booster config.
            /// </summary>
            public string rIapId {
                get {
                    if (Vals.Inst._versionType._curVersion == versionType.CN_IOS)
                    {
                        return _productId.Replace("com.shimmer.", "com.shimmer.cn.");
                    }
                    return _productId;
                }
            }
            /// <summary>
            /// In the code here, these counts are used only for the cap checks in Purchase.
            /// </summary>
            public int _holeCount;

            public int _drillBitCount;

            public int _bombCount;
        }
        private static MonMineBoosterConfig _instance;

        [SerializeField]
        MonMineBoosterData _data;

        public static MonMineBoosterConfig instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = ResLoader.Load<MonMineBoosterConfig>("Config/Iap/MonMineBoosterConfig");
                    // Runs only once, when the asset is first loaded.
                    _instance.Init();
                }
                return _instance;
            }
        }

        private void Init()
        {
            try
            {
                HotReadData();
            }
            catch { }
        }

        private void HotReadData()
        {
            string content = SG_HotFix.Instance.SynRead("monMinebooster.txt");
            if (Ex.isNotNull(content)) {
                var data = JsonRW.loadStr<MonMineBoosterData>(content);
                // A text that fails to parse leaves the asset's data in place.
                if (data == null) {
                    return;
                }
                _data = data;
            }
        }

        public static MonMineBoosterData Data { get => instance._data; }

        public void Purchase(System.Action onSucceed = null)
        {
            // Each check is strict, so filling a stock exactly to its cap still passes; each
            // refusal shows a yellow tip and stops before any purchase.
            if (S6Data.Data.rwHole + Data._holeCount > SingletonConfig<S6Config>.instance.data.maxHole)
            {
                Ex.showTip("ui_tip_shop_s6HoleFull".local(), Color.yellow, true);
                return;
            }


            if (S6Data.Data.rwDrillBit + Data._drillBitCount > SingletonConfig<S6Config>.instance.data.maxDrillBit)
            {
                Ex.showTip("ui_tip_shop_s6DrillBitFull".local(), Color.yellow, true);
                return;
            }


            if (S6Data.Data.rwBomb + Data._bombCount > SingletonConfig<S6Config>.instance.data.maxBomb)
            {
                Ex.showTip("ui_tip_shop_s6BombFull".local(), Color.yellow, true);
                return;
            }

            // The gift is activated only from the purchaser's success callback.
            Purchaser.Instance.BuyProduct(Data.rIapId, () => 
            {
                PurchaseSucceed(onSucceed);
            });
        }

        public void PurchaseSucceed(System.Action onSucceed = null)
        {
            // Activates the monthly gift entry, then saves before the caller's callback runs.
            Game_SaveLoad.activeMonthlyGift("s6MonGift");
            Game_SaveLoad.save();
            onSucceed?.Invoke();
        }
    }

}
