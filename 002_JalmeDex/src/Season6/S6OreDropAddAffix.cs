/*
 * Affix whose GetValue reports addMul, which is 0.5 by default.
 */
namespace Season6
{
    /**
     * 矿石掉落增高
     */
    public class S6OreDropAddAffix : AS6Affix
    {
        public float addMul = 0.5f;

        public override float GetValue()
        {
            return addMul;
        }
    }
}
