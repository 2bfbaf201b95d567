/*
 * Affix whose GetValue reports dropRate; timeAdd and maxAddTime are kept as extra settings.
 */
namespace Season6
{
    public class S6DropFuelAffix : AS6Affix
    {
        public float dropRate = 0.05f;
        public float timeAdd = 5f;
        public float maxAddTime = 30f;

        public override float GetValue()
        {
            return dropRate;
        }
    }
}
