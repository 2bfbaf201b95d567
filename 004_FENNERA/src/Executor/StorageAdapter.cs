/*
 * Default storage handler backed by Unity PlayerPrefs. Each write, delete or clear is saved to
 * disk right away. Missing keys read as PlayerPrefs' default empty string.
 */
using UnityEngine;

namespace FENNERA.Executor
{
    /*
     * 用户存储接口默认实现 
     * */
    internal class StorageAdapter : StorageExecutor.Handle
    {
        public string ModuleName { get { return this.GetType().Name; } }

        public int Priority
        {
            get { return 1; }
        }

        public virtual string GetStorage(string key)
        {
            return PlayerPrefs.GetString(key);
        }
        public virtual void SetStorage(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
            // Saving right after each change persists it at once, without waiting for an
            // application quit.
            PlayerPrefs.Save();
        }

        public virtual void RmoveStorage(string key)
        {
            PlayerPrefs.DeleteKey(key);
            PlayerPrefs.Save();
        }

        public virtual void ClearStorage()
        {
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();
        }
    }
}
