/*
 * Affix that carries one integer, addCount, which its header allows to be negative.
 */
using UnityEngine;

namespace Season6
{
    /**
     * 哥布林攻击词缀
     */
    public class S6GoblinBattleCountAffix : AS6Affix
    {
        [Header("增加的数量，可以为负数")]
        public int addCount;
    }
}
