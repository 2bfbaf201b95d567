/*
 * Hands out one configured battle buff prefab. Subclasses set the stack count by overriding
 * GetBattleBuffMul, and the default is one stack.
 */
using UnityEngine;
namespace Season4
{
    public abstract class AS4BattleBuffNodeAffix : AS4NodeAffix
    {
        public CommonCode.RefGameObject buff;
        public AffixBuffType buffType;

        public override GameObject GetBattleBuff(int areaIndex, int pIndex, out AffixBuffType buffType, out int mul)
        {
            buffType = this.buffType;
            mul = GetBattleBuffMul(areaIndex, pIndex);
            // A count of zero or less means no buff at all, so null is returned.
            if (mul <= 0)
                return null;
            return buff.loaded;
        }

        protected virtual int GetBattleBuffMul(int areaIndex, int pIndex)
        {
            return 1;
        }
    }
}
