/*
 * Returns the enter and launch options from a registered Handle synchronously. Each getter picks a
 * handle through GetItem with ExecuteType.ChainFlashback and returns null when no handle is
 * registered. It does not wait for a handle to appear. IsSupport mirrors the base's IsEffective
 * flag.
 */
using FENNERA.LitJson;
using UnityEngine;
using UnityEngine.Scripting;

namespace FENNERA.Executor
{
    public class MinigameExecutor : SingletonExecutor<MinigameExecutor, MinigameExecutor.Handle>
    {
        public interface Handle : Priority
        {
            JsonData GetEnterOptionsSync();
            JsonData GetLaunchOptionsSync();
        }

        public static void RegisterHandle(Handle handle)
        {
            Instance.Register(handle);
        }

        public static void RemoveHandle(Handle handle)
        {
            Instance.UnRegister(handle);
        }

        public static bool IsSupport => Instance.IsEffective;
        
        public static JsonData GetEnterOptionsSync()
        {
            // The null-conditional call turns a missing handle into a null result instead of an
            // exception.
            var item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            return item?.GetEnterOptionsSync();
        }
        
        public static JsonData GetLaunchOptionsSync()
        {
            var item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            return item?.GetLaunchOptionsSync();
        }
        
    }
}
