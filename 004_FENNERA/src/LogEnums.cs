namespace FENNERA
{
    /// <summary>
    /// Scene in which a log entry was written.
    /// </summary>
    public enum LogScene
    {
        /// <summary>
        /// Values are explicit and skip from 6 to 12, so stored or sent numbers stay stable when
        /// members are added.
        /// </summary>
        None = 0,
        Loading = 1,
        Battle = 2,
        Skill = 3,
        Shop = 4,
        Pack = 5,
        IAP = 6,
        cheatCheck = 12,
        testMod = 13,
    }

    /// <summary>
    /// Resource a log entry refers to.
    /// </summary>
    public enum LogSourceType
    {
        None,
        Gems,
        Golds,
    }

    /// <summary>
    /// Category of a log entry.
    /// </summary>
    public enum LogTag
    {
        Info,
        Resource,
        Error,
        Action,
        Process,
        Data,
    }
}
