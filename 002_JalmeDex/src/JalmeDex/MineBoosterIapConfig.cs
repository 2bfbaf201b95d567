/*
 * Holds the data for a single mine booster purchase and applies its rewards. The asset loads
 * lazily on first access to instance, then a hot-update JSON text, when readable and parseable,
 * replaces its data; any exception there is swallowed and the asset values are kept. Purchase
 * checks that holes, the upgrade ore counter and the sweep count would each stay within their caps
 * before asking the purchaser to buy. The grant then adds to all three, adds ore to every ore
 * slot, saves, and calls the caller's callback.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    [CreateAssetMenu(fileName = "MineBoosterIapConfig", menuName = "Iap/MineBoosterIapConfig")]
    public class MineBoosterIapConfig : ScriptableObject
    {

        [System.Serializable]
        public class MineBoosterIapData
        {
            public string _productId;

            public string rIapId {
                get {
                    // For the CN_IOS version, a region segment is inserted after the shared prefix
                    // of the product id; every other version uses the id unchanged.
                    if (Vals.Inst._versionType._curVersion == versionType.CN_IOS)
                    {
                        return _productId.Replace("com.shimmer.", "com.shimmer.cn.");
                    }
                    return _productId;
                }
            }

            public int _addEachOreCount = 5000;
            public int _addHoleCount = 50;

            public float _upgradeOre = 1;

            /// <summary>
            /// Added to mineBoosterIapNum on each purchase and capped by the max. With 50 and 500,
            /// ten purchases reach exactly 500, and an eleventh is refused because 550 &gt; 500.
            /// </summary>
            public int _upgradeOreCount = 50;
            public int _upgradeOreMaxCount = 500;

            /// <summary>
            /// A purchase is refused when the current sweep count plus this amount would exceed
            /// _maxSweepCount.
            /// </summary>
            public int _addSweepCount = 50;
            public int _maxSweepCount = 500;
        }
        private static MineBoosterIapConfig _instance;

        [SerializeField]
        MineBoosterIapData _data;

        public static MineBoosterIapConfig instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = ResLoader.Load<MineBoosterIapConfig>("Config/Iap/MineBoosterIapConfig");
                    // Runs only on the first access, because _instance is set from then on.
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
            string content = SG_HotFix.Instance.SynRead("mineboosterIap.txt");
            if (Ex.isNotNull(content))
            {
                var data = JsonRW.loadStr<MineBoosterIapData>(content);
                // A text that fails to parse leaves the asset's data in place.
                if (data == null)
                {
                    return;
                }
                _data = data;
            }
        }



        /// <summary>
        /// Reading Data goes through instance, so the first read loads the config.
        /// </summary>
        public static MineBoosterIapData Data { get => instance._data; }

        public void Purchase(System.Action onSucceed = null)
        {
            // The cap test is strict, so reaching the cap exactly is allowed. Example: with max
            // 200 and 150 held, adding 50 gives 200, which passes.
            if (Season6.S6Data.Data.rwHole + Data._addHoleCount > SingletonConfig<Season6.S6Config>.instance.data.maxHole)
            {
                Ex.showTip("hint_mineBoosterIap_holeFull".local(), Color.red);
                return;
            }


            if (Season6.S6Data.Data.mineBoosterIapNum + Data._upgradeOreCount > Data._upgradeOreMaxCount)
            {
                Ex.showTip("hint_mineBoosterIap_upgradeOreCountFull".local(), Color.red);
                return;
            }


            if (Season6.S6Data.Data.rwSweepCount + Data._addSweepCount > Data._maxSweepCount)
            {
                Ex.showTip("hint_mineBoosterIap_sweepCountFull".local(), Color.red);
                return;
            }


            // Rewards are granted only inside the success callback passed to the purchaser.
            Purchaser.Instance.BuyProduct(Data.rIapId, () =>
            {
                PurchaseSucceed(onSucceed);
            });
        }

        public void PurchaseSucceed(System.Action onSucceed = null)
        {
            Ex.showTip("hint_mineBoosterIap_purchaseSucceed".local(), Color.green);
            Season6.S6Data.Data.rwHole += Data._addHoleCount;
            Season6.S6Data.Data.mineBoosterIapNum += Data._upgradeOreCount;
            Season6.S6Data.Data.rwSweepCount += Data._addSweepCount;
            // Adds _addEachOreCount to every ore index from 0 to oreLeng − 1.
            for (int i = 0; i < Season6.S6Data.Data.oreLeng; i++)
            {
                Season6.S6Data.Data.AddOreCount(i,Data._addEachOreCount);
            }
            // Progress is saved before the caller's callback runs.
            Game_SaveLoad.save();
            onSucceed?.Invoke();
        }
    }

}
