/*
 * Records floor completion and keeps one trial run's state, including how often an affix was
 * picked on the floors reached so far.
 */
using JalmeDex;
using System.Collections.Generic;
using UnityEngine;
using System;
using SCompet;
using CommonCode;
namespace SCTrial {
public class SCTrialDao
{
    /// <summary>
    /// Finishing floor 4 sets the current floor to 5, and also raises maxFloorRecord to 5 if it was
    /// lower.
    /// </summary>
    public static void FinishFloor(int floor)
    {
        SCData.Data.trialData.floor = floor+1;

        if (floor+1  > SCData.Data.trialData.maxFloorRecord)
        {
            SCData.Data.trialData.maxFloorRecord = floor + 1;
        }
    }

    
}
[Serializable]
public class SCTrialEnity
{
    public int seed;
    public DInt money;
    public DInt floor;
    public List<int> affixes = new List<int>();
    public float shieldProgress;//0-1
    public int maxFloorRecord;
    public int dieCount;
    /// <summary>
    /// Resets the run; money and maxFloorRecord are kept.
    /// </summary>
    public void ClearFloor()
    {
        seed = 0;
        floor = 0;
        shieldProgress = 0;
        dieCount = 0;
        affixes.Clear();
    }
    /// <summary>
    /// Counts matches only among the first nowFloor entries: affixes [3,1,3,2] with nowFloor 3
    /// gives 2 for affix 3, and nowFloor 0 or less gives 0.
    /// </summary>
    public int GetAffixCount(int affixIndex, int nowFloor)
    {
        int re = 0;
        for(int i=0;i < affixes.Count; ++i)
        {
            if (i >= nowFloor)
            {
                break;
            } 
            if (affixes[i] == affixIndex)
            {
                re++;
            }
        }
        return re;
    }
}
}
