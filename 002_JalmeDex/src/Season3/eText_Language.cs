namespace Season3
{
    /// <summary>
    /// Text keys of the message boxes; a member's name is its key in the language table.
    /// </summary>
    public enum eText_Language
    {
        error,
        retry,
        error_msgBox_getSeasonInfo_fail,
    }
}
