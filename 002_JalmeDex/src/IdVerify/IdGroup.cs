/*
 * Age groups an identity check can place a player in, guest first.
 */
namespace IdVerify
{
    public enum IdGroup
    {
        guest,
        child,
        teenage,
        juvenile,
        adult,
    }
}
