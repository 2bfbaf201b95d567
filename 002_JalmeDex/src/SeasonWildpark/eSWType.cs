/*
 * Numbers five levels, from Amateur at 0 to Master at 4.
 */
namespace SeasonWildpark
{
    public enum eSWType
    {
        Amateur,
        Skilled,
        Middle,
        Expert,
        Master,
    }
}
