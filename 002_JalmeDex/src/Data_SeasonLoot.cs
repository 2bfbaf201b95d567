/*
 * Serializable season reward record with a season number, a loot string and a cost.
 */
using CommonCode;
using JalmeDex;
using System;
using UnityEngine;

#region 寻宝略

/// <summary>
/// 寻宝略奖励
/// </summary>
[Serializable]
public class Data_SeasonLoot 
{
    public int _seasonNum;
    public string _loot;
    public int _cost;
}

#endregion
