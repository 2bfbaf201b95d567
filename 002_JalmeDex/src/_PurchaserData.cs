/*
 * Converts the JSON-shaped purchase config into runtime data. Json_PurchaserData carries raw
 * strings and id/price pairs, and the PurchaserData constructor copies the version, parses the
 * store type and turns each entry into a KeyValF.
 */
using System;
using FENNERA;
using BRIVERA;
using UnityEngine;
using Object = System.Object;

[System.Serializable]
public class PurchaserData
{
    public string version;
    public IAPType iapType;
    public CommonCode.KeyValF[] purchaserIdWithPrice;
    public PurchaserData(Json_PurchaserData cfg)
    {
        // An empty version is only logged; construction continues with it.
        if (CommonCode.Ex.isNull(cfg.version))
        {
            Debug.LogError("Json_PurchaserData.version为空");
        }
        this.version = cfg.version;
        // A non-empty iapType must exactly match an IAPType name or Enum.Parse throws; an empty
        // one gives NoneIAP.
        this.iapType = CommonCode.Ex.isNotNull(cfg.iapType) ? (IAPType)Enum.Parse(typeof(IAPType), cfg.iapType) : IAPType.NoneIAP;
        this.purchaserIdWithPrice = new CommonCode.KeyValF[cfg.data.Length];
        // Entries keep their JSON order: data[i].id becomes the key and data[i].money the value.
        for (int i = 0; i < cfg.data.Length; i++)
        {
            CommonCode.KeyValF cfgData = new CommonCode.KeyValF();
            cfgData._key = cfg.data[i].id;
            cfgData._val = cfg.data[i].money;
            this.purchaserIdWithPrice[i] = cfgData;
        }
    }
}

public class Json_PurchaserData
{
    public string version;
    public string iapType;
    public PurchaserIdData[] data;

    public Json_PurchaserData()
    {
    }

    [System.Serializable]
    public class PurchaserIdData
    {
        public string id;
        public float money;

        public PurchaserIdData()
        {
        }
    }
}
