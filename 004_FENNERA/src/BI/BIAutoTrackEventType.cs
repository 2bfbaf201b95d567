namespace FENNERA.BI
{
    /// <summary>
    /// Events that are tracked automatically.
    /// </summary>
    internal enum BIAutoTrackEventType
    {
        /// <summary>
        /// Each value is a single bit, so the values can be combined as flags; All is 63, which is
        /// 1+2+4+8+16+32.
        /// </summary>
        None = 0,
        AppInstall = 1,
        AppStart = 2,
        AppEnd = 4,
        AppCrash = 8,
        AppSceneLoad = 16,
        AppSceneUnload = 32,
        All = 63,
    }
}
