// Test helper: a fresh engine stand-in per test, and coroutines of the game's own code run on its frames.
using System.Collections;
using UnityEngine;
using UnityStandIn;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public class CoroutineHost : MonoBehaviour { }

public static class Frames
{
    public static void Fresh()
    {
        Player.Reset();
        PlayerPrefs.DeleteAll();
    }

    // Runs a coroutine to its end; false when it has not ended within maxFrames.
    public static bool Run(IEnumerator routine, int maxFrames = 20000)
    {
        var host = new GameObject("CoroutineHost").AddComponent<CoroutineHost>();
        var c = host.StartCoroutine(routine);
        bool done = false;
        host.StartCoroutine(Wait(c, () => done = true));
        return Player.RunUntil(() => done, maxFrames);
    }

    static IEnumerator Wait(Coroutine c, System.Action onDone)
    {
        yield return c;
        onDone();
    }
}

public static class GameAssets
{
    // Opens the game's resource package as the launcher does and hands it to the game's loader (once a run).
    public static void Open()
    {
        if (CommonCode.ResLoader.IsInitialized) return;
        var init = new YooAssetInitializer(new HotUpdateCallbacks(), null, null);
        Xunit.Assert.True(Frames.Run(init.Initialize()));
        Xunit.Assert.NotNull(init.Package);
        CommonCode.ResLoader.MarkInitialized(init.Package);
    }
}
