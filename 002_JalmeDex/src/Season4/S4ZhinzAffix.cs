/*
 * Node affix adding a percent of current battle progress: 50 turns 20 into +10.
 */
using UnityEngine;

namespace Season4
{
    public class S4ZhinzAffix : AS4NodeAffix
    {
        public float bpAddPercent = 50f;

        public override float CalBattleProgressAdd(int areaIndex, int pIndex, float nowBPValue)
        {
            return nowBPValue * bpAddPercent * 0.01f;
        }
    }
}
