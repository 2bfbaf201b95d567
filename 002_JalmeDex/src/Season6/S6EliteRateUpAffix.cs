/*
 * Affix whose GetValue reports addMul, the elite chance multiplier named in its header, which
 * defaults to 1.
 */
using UnityEngine;

namespace Season6
{
    /**
     * 精英怪上浮
     */
    public class S6EliteRateUpAffix : AS6Affix
    {
        [Header("精英怪概率提升倍数")]
        public float addMul = 1f;
        public override float GetValue()
        {
            return addMul;
        }
    }
}
