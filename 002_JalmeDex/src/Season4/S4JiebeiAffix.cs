/*
 * Stacks its buff once per consecutive battle at one point. If this point is the player's
 * lastBattleP, mul is continueSameBPCount; otherwise there is no buff.
 */
using JalmeDex;
using UnityEngine;
namespace Season4{
    /// <summary>
    /// 接备 旅途中走相同路线且狩猎同一个据点，每持续一步狩猎，怪物战力增加#
    /// </summary>
    public class S4JiebeiAffix : AS4BattleBuffNodeAffix{
        protected override int GetBattleBuffMul(int areaIndex, int pIndex)
        {
            if (MapData.GetGlobalPosIndex(pIndex, areaIndex) == Season4Data.Data.self.lastBattleP)
                return Season4Data.Data.self.continueSameBPCount;
            return 0;
        }
    }
}
