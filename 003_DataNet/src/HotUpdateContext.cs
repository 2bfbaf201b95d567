/*
 * Shares the loaded resource package and a ready flag with code that runs after hot update.
 */
using YooAsset;

public static class HotUpdateContext
{
    public static bool IsReady { get; private set; }
    public static ResourcePackage Package { get; set; }

    public static void MarkReady(ResourcePackage package)
    {
        Package = package;
        IsReady = true;
    }
}
