/*
 * Declares two singleton executors that platform adapters register handles with. MiniHeadline
 * forwards the sidebar launch check and sidebar navigation to the handle chosen by GetItemAsync.
 * MiniHeadlineExecutor only offers registration and a support check. IsSupport on each reads the
 * executor's IsEffective state.
 */
using FENNERA.LitJson;
using UnityEngine;
using UnityEngine.Scripting;

namespace FENNERA.Executor
{
    public class MiniHeadline : SingletonExecutor<MiniHeadline, MiniHeadline.Handle>
    {
        public interface Handle : Priority
        {
            SGPromise<bool> IsLaunchFromSiderbar();
            SGPromise<bool> NavigateToSiderbar();
        }

        public static void RegisterHandle(Handle handle)
        {
            Instance.Register(handle);
        }

        public static void RemoveHandle(Handle handle)
        {
            Instance.UnRegister(handle);
        }
        public static bool IsSupport
        {
            get
            {
                return Instance.IsEffective;
            }
        }
        public static SGPromise<bool> IsLaunchFromSiderbar()
        {
            // Both sidebar calls resolve a handle asynchronously with ExecuteType.ChainFlashback,
            // then chain the handle's own promise, so the result comes from the registered
            // platform code.
            return Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback)).Then(item => item.IsLaunchFromSiderbar(), true);
        }

        public static SGPromise<bool> NavigateToSiderbar()
        {
            return Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback)).Then(item => item.NavigateToSiderbar(), true);
        }
    }

    public class MiniHeadlineExecutor : SingletonExecutor<MiniHeadlineExecutor, MiniHeadlineExecutor.Handle>
    {
        /// <summary>
        /// An empty handle interface: registration carries only a priority.
        /// </summary>
        public interface Handle : Priority
        {

        }

        public static void RegisterHandle(Handle handle)
        {
            Instance.Register(handle);
        }

        public static void RemoveHandle(Handle handle)
        {
            Instance.UnRegister(handle);
        }
        public static bool IsSupport
        {
            get
            {
                return Instance.IsEffective;
            }
        }
    }



}
