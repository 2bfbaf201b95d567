/*
 * States of the hot update process, from reading file info to completion or error.
 */
namespace HUpdate
{
    public enum HUpdateState
    {
        ReadingFileInfo,
        Error,
        Updating,
        Complete,
    }
}
