using System;
using System.Collections.Generic;
using JalmeDex;
using Season3;
using UnityEngine;

[Serializable]
public class S3ExDropItem
{
    public string itemName;
    public float rate;
}

/// <summary>
/// One boss of the void boss tree: its layer and place in the tree, the tickets it costs and
/// drops, and its level.
/// </summary>
[Serializable]
public class S3BossDataLevel
{
    public string _bossName;
    [Header("层 0:底层 1:中层 2:高层 3以上:最终")]
    public int _layer;
    [Header("隐藏BOSS的排序")]
    public int _order;
    public bool _isHideBoss;
    [Header("挑战消耗的门票数量")]
    public int _cost = 1;
    [Header("前置BOSS")]
    public List<string> _linkBosses = new List<string>();
    public string _ticketItem;
    public string _ticketItemDes;
    public string _exclusiveDropLoot;
    public S3ExDropItem _exDropItem = new S3ExDropItem();
    public Data_Level _levelData;

    /// <summary>
    /// The ticket art of the boss's layer; hidden bosses drop the hidden-boss ticket.
    /// </summary>
    public Sprite GetIcon()
    {
        var set = SingletonConfig<Season3Config>.instance.ticketSet;
        if (_isHideBoss)
        {
            return set.hideBossDrop;
        }

        switch (_layer)
        {
            case 0:
                return set.low;
            case 1:
                return set.mid;
            default:
                return set.high;
        }
    }
}
