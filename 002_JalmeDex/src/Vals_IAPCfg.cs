/*
 * Holds in-app purchase configuration: pack definitions, per-platform purchaser entries, and a
 * dictionary of product IDs with prices. The first Inst access loads the asset, applies hot-fix
 * patch files over the serialized values, and then, for the cnGp version, rewrites product IDs for
 * that channel. rCurPurchaserType picks the purchaser entry for the running version, and that
 * entry builds its price list lazily from _purchaserIdDic.
 */
using System;
using CommonCode; using BRIVERA;

public class Vals_IAPCfg : UnityEngine.MonoBehaviour
{
    public Vals_IAPCfg()
    {
    }
    static private Vals_IAPCfg _buf;
    [UnityEngine.SerializeField] Vals_IAPCfg.PurchaserData[] allPurchaserType;
    [UnityEngine.SerializeField] public Vals_IAPCfg.PurchaserIdDic[] _purchaserIdDic;
    [UnityEngine.SerializeField] Vals_IAPCfg.IapCfg[] _iapCfgs;
    public IAPPackCfgs _IAPPackCfgs = new IAPPackCfgs();
    public JalmeDex.Data_IAP _IAPCfgs = new JalmeDex.Data_IAP();
    /// <summary>
    /// Order matters: _buf is assigned before HotUpdateCfg runs, so the Inst calls inside it return
    /// this same object instead of loading it again. RefreshIapId runs last, so it sees the patched
    /// IDs.
    /// </summary>
    public static Vals_IAPCfg Inst
    {
        get
        {
            if (_buf == null)
            {
                _buf = ResLoader.Load<Vals_IAPCfg>("Vals_IAPCfg");
                _buf.HotUpdateCfg();
                _buf.RefreshIapId();
            }
            return _buf;
        }
    }
    /// <summary>
    /// Acts only for cnGp. Gem packs take the ID of the gem config whose _num equals _addGem, and
    /// monthly-gift packs take the monthly config ID. Packs whose ID already contains
    /// "com.studio.cn." are left as they are.
    /// </summary>
    public void RefreshIapId()
    {
        if (Vals.Inst._versionType._curVersion == versionType.cnGp)
        {
            _IAPCfgs.refreshIDToCN();//国服渠道修改id
            for (int i = 0; i < _iapCfgs.Length; i++)
            {
                if (_iapCfgs[i]._addGem > 0)
                {
                    if (!_iapCfgs[i].productID.Contains("com.studio.cn."))
                    {
                        _iapCfgs[i].productID = _IAPCfgs._gemsCfg.find(cfg => cfg._num == _iapCfgs[i]._addGem)._iapProps._id;
                    }
                }
                else if (_iapCfgs[i]._monthlyGift.isNotNull() && !_iapCfgs[i].productID.Contains("com.studio.cn."))
                {
                    _iapCfgs[i].productID = _IAPCfgs._monthlyCfg._iapProps._id;
                }
            }
        }
    }

    //拉取补丁
    public void HotUpdateCfg()
    {
        // Each of the three patch files is applied only when its text is present; otherwise the
        // serialized values stay. iapcfg.txt replaces _IAPCfgs and re-derives gem and monthly pack
        // IDs from it, and a gem pack with no matching amount keeps its ID.
        string iapcfg = SG_HotFix.Instance.SynRead("iapcfg.txt");
        if (iapcfg.isNotNull())
        {
            _IAPCfgs = JsonRW.loadStr<JalmeDex.Data_IAP>(iapcfg);
            if (Vals.Inst._versionType._curVersion == versionType.cnGp)
            {
                _IAPCfgs.refreshIDToCN();//国服渠道修改id
            }
            for (int i = 0; i < _iapCfgs.Length; i++)
            {
                if (_iapCfgs[i]._addGem > 0)
                {
                    var cfg_ = _IAPCfgs._gemsCfg.find(cfg => cfg._num == _iapCfgs[i]._addGem);
                    if (cfg_ != null)
                    {
                        _iapCfgs[i].productID = cfg_._iapProps._id;
                    }
                }
                else if (_iapCfgs[i]._monthlyGift.isNotNull())
                {
                    _iapCfgs[i].productID = _IAPCfgs._monthlyCfg._iapProps._id;
                }
            }
        }

        iapcfg = SG_HotFix.Instance.SynRead("purchaser.txt");
        if (iapcfg.isNotNull())
        {
            Json_PurchaserData[] data_1 = JsonRW.loadStr<Json_PurchaserData[]>(iapcfg);
            // purchaser.txt replaces the whole purchaser list, with each JSON entry converted
            // through the PurchaserData constructor.
            Inst.allPurchaserType = new PurchaserData[data_1.Length];
            for (int i = 0; i < Inst.allPurchaserType.Length; i++)
            {
                Inst.allPurchaserType[i] = new PurchaserData(data_1[i]);
            }

        }

        iapcfg = SG_HotFix.Instance.SynRead("purchaserData.txt");
        if (iapcfg.isNotNull())
        {
            var data = JsonRW.loadStr<PurchaserIdDic[]>(iapcfg);
            // A parse that yields null keeps the existing dictionary.
            if (data != null) _purchaserIdDic = data;
        }
    }

    public IAPType rCurIAPType { get { return rCurPurchaserType.iapType; } }
    public KeyValF[] kPurchaserIdListWithPrice { get { return rCurPurchaserType.purchaserIdWithPrice; } }

    /// <summary>
    /// Starts from the entry whose version is exactly the buff name, as a fallback. It then takes
    /// the first entry whose comma-separated version list contains the current version name; for
    /// example, "GooglePlay,cnGp" matches when running cnGp.
    /// </summary>
    public PurchaserData rCurPurchaserType
    {
        get
        {
            var rt = allPurchaserType.find(val => val.version == versionType.buff.ToString());
            for (int i = 0; i < allPurchaserType.Length; i++)
            {
                if (allPurchaserType[i].version.Split(',').findIndex(val => val == Vals.Inst._versionType._curVersion.ToString()) >= 0)
                {
                    rt = allPurchaserType[i];
                    break;
                }
            }
            return rt;
        }
    }

    public IapCfg getIapCfg(string id)
    {
        return _iapCfgs.find(val => val._tag == id);
    }

    public IapCfg getIapCfgByProductId(string pId)
    {
        return _iapCfgs.find(val => val.productID == pId);
    }

    /// <summary>
    /// Prices always come from the first entry whose version contains "GooglePlay", whatever
    /// version is running. Returns 0 if that entry or the product ID is not found.
    /// </summary>
    public float getPriceOfUSD(string pId)
    {
        var GPData = allPurchaserType.find(val => val.version.Contains("GooglePlay"));
        if (GPData == null) return 0;
        var cfg = GPData.purchaserIdWithPrice.find(kv => kv._key == pId);
        if (cfg == null) return 0;
        return cfg._val;
    }

    [System.Serializable]
    public class IapCfg
    {
        public string _tag;
        public string productID;
        public int _addGold;
        public int _addGem;
        public ItemAdd[] _addItemList;
        public string _monthlyGift;
    }

    [System.Serializable]
    public class PurchaserData
    {
        public string version;
        public IAPType iapType;
        public string purchaserId;

        protected KeyValF[] _purchaserIdWithPrice;
        public KeyValF[] purchaserIdWithPrice
        {
            // Built once and cached, and rebuilt while null or empty. Each id/money pair from the
            // _purchaserIdDic entry keyed by purchaserId becomes a KeyValF. For a cnGp entry, an
            // ID "com.studio.x" becomes "com.studio.cn.x".
            get
            {
                if (_purchaserIdWithPrice == null || _purchaserIdWithPrice.Length == 0)
                {
                    var cfg = Vals_IAPCfg.Inst._purchaserIdDic.find(val => purchaserId == val.key);
                    KeyValF[] tempDatas = new KeyValF[cfg.val.Length];
                    for (int i = 0; i < cfg.val.Length; i++)
                    {
                        KeyValF TempData = new KeyValF();
                        string tempId = cfg.val[i].id;
                        if (version == versionType.cnGp.ToString())//国服需要修改id
                        {
                            tempId = tempId.Replace("com.studio.", "com.studio.cn.");
                        }
                        TempData._key = tempId;
                        TempData._val = cfg.val[i].money;
                        tempDatas[i] = TempData;
                    }

                    _purchaserIdWithPrice = tempDatas;
                }
                return _purchaserIdWithPrice;
            }
        }

        public PurchaserData(Json_PurchaserData cfg)
        {
            // An empty version is only logged, and construction goes on. A missing iapType
            // defaults to IAP_Unity, while a name not defined in IAPType makes Enum.Parse throw.
            if (cfg.version.isNull())
            {
                UnityEngine.Debug.LogError("Json_PurchaserData.version为空");
            }
            version = cfg.version;
            iapType = cfg.iapType.isNotNull() ? (IAPType)Enum.Parse(typeof(IAPType), cfg.iapType) : IAPType.IAP_Unity;
            purchaserId = cfg.purchaserId;
        }
    }

    public class Json_PurchaserData
    {
        public string version;
        public string iapType;
        public string purchaserId;
        public class PurchaserIdData
        {
            public string id;
            public float money;
        }
    }

    [System.Serializable]
    public class PurchaserIdDic
    {
        public string key;
        /// <summary>
        /// global:: resolves to the nested type of the top-level Json_PurchaserData, not to the
        /// class nested above.
        /// </summary>
        public global::Json_PurchaserData.PurchaserIdData[] val;
    }
}
