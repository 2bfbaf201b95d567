/*
 * Singleton executor for WeChat mini-game features: memory-warning callbacks, forced garbage
 * collection and storage-change notifications. Platform adapters register a Handle. Each static
 * call picks one with GetItem and ExecuteType.ChainFlashback and forwards to it.
 */
using System;
using UnityEngine;
using UnityEngine.Scripting;

namespace FENNERA.Executor
{
    /// <summary>
    /// 微信小游戏执行器
    /// </summary>
    public class MiniWechatExecutor : SingletonExecutor<MiniWechatExecutor, MiniWechatExecutor.Handle>
    {
        public interface Handle : Priority
        {
            void OnMemoryWarning(Action<double> action);
            void TriggerGC();
            void OnInteractiveStorageModified(Action<string> action);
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

        /// <summary>
        /// 设置内存警告回调
        /// </summary>
        public static void OnMemoryWarning(Action<double> action)
        {
            var item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            // The null-conditional call makes these forwards do nothing when GetItem yields no
            // handle. A callback set before any handle registers is not stored anywhere.
            item?.OnMemoryWarning(action);
        }

        /// <summary>
        /// 强制触发一次垃圾回收
        /// </summary>
        public static void TriggerGC()
        {
            var item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            item?.TriggerGC();
        }

        /// <summary>
        /// 设置native storage 修改回调 
        /// </summary>
        /// <param name="action">返回native storage中的key</param>
        public static void OnInteractiveStorageModified(Action<string> action)
        {
            var item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            item?.OnInteractiveStorageModified(action);
        }

    }
}
