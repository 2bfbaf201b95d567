/*
 * Raises battle rewards by percent of the current value; with the default 20, a reward of 50 gains
 * 10.
 */
using UnityEngine;
using JalmeDex;
namespace Season4
{
    /// <summary>
    /// 藏宝：战斗奖励额外增加#%
    /// </summary>
    public class S4CangbcAffix : AS4NodeAffix
    {
        public float percent = 20;
        public override float CalBattleRewardAdd(int areaIndex, int pIndex, float nowValue)
        {
            return nowValue * percent * 0.01f;
        }
    }
}
