/*
 * Names four property tags, numbered 0 to 3 in declared order.
 */
namespace SeasonProperty
{
    public enum eSpTag
    {
        Attack,
        Defense,
        Skill,
        Special,
    }
}
