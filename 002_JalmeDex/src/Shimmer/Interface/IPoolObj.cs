namespace Shimmer.Interface
{
    /// <summary>
    /// An object the class pool hands out (Begin) and takes back (End).
    /// </summary>
    public interface IPoolObj
    {
        void Begin();
        void End();
        bool IsRecycle();
        long GuidSH(bool ignore = false);
    }
}
