/*
 * Serializable in-app purchase configuration. Each IapCfg ties a tag and product ID to gold, gem
 * and item rewards, and each ItemAdd gives one item's quality, level and count.
 */
using System;
using UnityEngine;
using JalmeDex;


[Serializable]
public class ItemAdd 
{
    public CommonCode.RefGameObject _item = null;
    public JalmeDex.eItemQuality            _qua;
    public int                          _lv;
    public int                          _addNum;

    public Vector3[] _equipPowerCfg = new Vector3[0];

}
[Serializable]
public class IapCfg
{
    public string           _tag;
    public string           productID;
    public int              _addGold    = 0;
    public int              _addGem     = 0;
    public ItemAdd[]        _addItemList;
    public string           _monthlyGift;
}
