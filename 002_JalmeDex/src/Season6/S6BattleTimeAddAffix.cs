/*
 * Affix whose GetValue reports timeAdd, which is 5 by default.
 */
namespace Season6
{
    /**
     * 战斗时间提高
     */
    public class S6BattleTimeAddAffix : AS6Affix
    {
        public float timeAdd = 5f;
        public override float GetValue()
        {
            return timeAdd;
        }
    }
}
