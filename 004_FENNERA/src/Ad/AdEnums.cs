namespace FENNERA.Ad
{
    /// <summary>
    /// Stage of an ad's life cycle.
    /// </summary>
    public enum CycleType
    {
        /// <summary>
        /// Close and Fail share the value 15, so a value of 15 cannot tell them apart, and
        /// converting 15 back to a name yields only one of them.
        /// </summary>
        WaitShow = 10,
        Showed = 12,
        Click = 13,
        Skip = 14,
        Close = 15,
        Fail = 15,
    }

    /// <summary>
    /// How an ad is loaded.
    /// </summary>
    public enum LoadType
    {
        ordinary = 1,
        preload = 2,
    }

    /// <summary>
    /// When a reward is granted.
    /// </summary>
    public enum RewardType
    {
        show,
        click,
        closeNotSkip,
    }
}
