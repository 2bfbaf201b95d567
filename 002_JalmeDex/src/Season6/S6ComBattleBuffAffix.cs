/*
 * Affix that hands one set buff prefab and its type to a battle. GetBattleBuff returns null
 * whenever the multiplier from the overridable GetBattleBuffMul is zero or less; by default that
 * multiplier is 1.
 */
using CommonCode;
using JalmeDex;
using UnityEngine;

namespace Season6
{
    /**
     * 对战的玩家BUFF类的词缀
     */
    public class S6ComBattleBuffAffix : AS6Affix
    {
        public RefGameObject buff;
        public S6AffixBuffType buffType;

        public override GameObject GetBattleBuff(Vector2Int pos, out S6AffixBuffType buffType, out int mul)
        {
            buffType = this.buffType;
            mul = GetBattleBuffMul(pos);
            if (mul <= 0)
            {
                return null;
            }
            return buff.loaded;
        }

        protected virtual int GetBattleBuffMul(Vector2Int pos)
        {
            return 1;
        }
    }
}
