namespace FENNERA
{
    /// <summary>
    /// Values are declared without explicit numbers, so inserting a member shifts the integer value
    /// of every later one.
    /// </summary>
    public enum GAResourceFlowType
    {
        Undefined,
        Source, // materials, e.g. iron, coal - of which unlimited amount may exist. Typically generated from time. Collect lumber by chopping trees.
        Sink // items, e.g. a gun, an axe - which exists only one of, given an instance in time. Broken when it reaches zero. Buy an axe in a store.
    }

    /// <summary>
    /// Undefined is the default value of a field of this type, so an unset status reads as
    /// Undefined rather than Start.
    /// </summary>
    public enum GAProgressionStatus
    {
        Undefined,
        Start,
        Complete,
        Fail
    }
    
    public enum GAAdError
    {
        Undefined,
        Unknown,
        Offline,
        NoFill,
        InternalError,
        InvalidRequest,
        UnableToPrecache
    }

    public enum GAAdType
    {
        Undefined,
        Video,
        RewardedVideo,
        Playable,
        Interstitial,
        OfferWall,
        Banner
    }

    public enum GAAdAction
    {
        Undefined,
        Clicked,
        Show,
        FailedShow,
        RewardReceived,
        Request,
        Loaded
    }

    /// <summary>
    /// Members rise in order from Debug to Critical, so a higher integer value means a more severe
    /// error.
    /// </summary>
    public enum ErrorSeverity
    {
        Undefined,
        Debug,
        Info,
        Warning,
        Error,
        Critical
    }
}
