/*
 * Facade for key-value storage. Init registers a StorageAdapter as a default handle, and other
 * handles can be added or removed. Each operation asks GetItem with ChainFlashback for one handle
 * and forwards the call to it. When no handle is found, GetStorage returns null and the other
 * operations do nothing.
 */
using UnityEngine.Scripting;

namespace FENNERA.Executor
{
    public class StorageExecutor : SingletonExecutor<StorageExecutor, StorageExecutor.Handle>
    {


        #region Init

        /// <summary>
        /// Preserve keeps this override from being stripped. The adapter registered here means a
        /// handle exists from the start unless it is removed.
        /// </summary>
        [Preserve]
        protected override void Init()
        {
            Register(new StorageAdapter());
        }
        #endregion

        #region CallBack_Regsiter
        public static void RegisterHandle(StorageExecutor.Handle handle)
        {
            Instance.Register(handle);
        }

        public static void RemoveHandle(StorageExecutor.Handle handle)
        {
            Instance.UnRegister(handle);
        }
        #endregion
        
        public interface Handle : Priority
        {
            // 读取存储
            string GetStorage(string key);

            // 写入存储
            void SetStorage(string key, string value);

            // 移除存储
            void RmoveStorage(string key);
            // 清空存储
            void ClearStorage();
        }

        /// <summary>
        /// A null result means either that no handle was found or that the handle itself returned
        /// null for the key.
        /// </summary>
        public static string GetStorage(string key)
        {
            var item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            if (item == null) return null;
            return item.GetStorage(key);
        }

        public static void SetStorage(string key, string value)
        {
            var item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            if (item == null) return;
            item.SetStorage(key, value);
        }
        public static void RmoveStorage(string key)
        {
            var item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            if (item == null) return;
            item.RmoveStorage(key);
        }
        public static void ClearStorage()
        {
            var item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            if (item == null) return;
            item.ClearStorage();
        }
    }
}
