/*
 * Holds a rate and an equipment prefab reference whose asset path the constructor builds as
 * "pfb/item/" followed by the given equipment name.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

[System.Serializable]
public class variantCfg
{
    public int _rate;
    public RefGameObject _variantEquip = new RefGameObject();

    public variantCfg(string equipName, int rate)
    {
        _variantEquip.rwAssetPath = "pfb/item/" + equipName;
        this._rate = rate;
    }
}
