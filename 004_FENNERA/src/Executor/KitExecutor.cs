/*
 * Shows loading indicators, toasts, modals, information flows and selection menus. Each method
 * asks GetItem with ExecuteType.ChainFlashback for a handle. If one is found, the call goes to it
 * and returns early; otherwise the built-in SGKitPop version runs, so exactly one of the two
 * displays anything. SetFont is the exception and always goes to SGKitPop.
 */
using FENNERA.Kit;
using System;
using UnityEngine;

namespace FENNERA.Executor
{
    public class KitExecutor : SingletonExecutor<KitExecutor, KitExecutor.Handle>
    {
        public interface Handle : Priority
        {
            void StartLoading(string message = null);
            void StopLoading();
            void ShowToast(string message, int duration = 1000, ToastType type = ToastType.White);
            void ShowModal(string title, string content, string[] btns, Action<int> onClick);
            Action<string> ShowInformationFlow(string title, string[] contents = null, bool isAllowSearch = false);
            void ShowSelectMenu(string title, string[] contents, int selecteIndex, Action<int> action, bool isAllowSearch = false);
        }

        public static void RegisterHandle(Handle handle)
        {
            Instance.Register(handle);
        }

        public static void RemoveHandle(Handle handle)
        {
            Instance.UnRegister(handle);
        }

        public static void SetFont(Font font)
        {
            // The font reaches only SGKitPop, so it has no effect on UI drawn by a registered
            // handle.
            SGKitPop.SetFont(font);
        }

        public static void StartLoading(string message = null)
        {
            // The handle is looked up on every call. If a handle is registered or removed between
            // StartLoading and StopLoading, the stop can reach a different implementation than the
            // start did.
            Handle item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            if (item != null)
            {
                item.StartLoading(message);
                return;
            }
            SGKitPop.StartLoading(message);
        }

        public static void StopLoading()
        {
            Handle item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            if (item != null)
            {
                item.StopLoading();
                return;
            }
            SGKitPop.StopLoading();
        }

        public static void ShowToast(string message, int duration = 1000, ToastType type = ToastType.White)
        {
            Handle item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            if (item != null)
            {
                item.ShowToast(message, duration, type);
                return;
            }
            SGKitPop.ShowToast(message, duration, type);
        }

        public static void ShowModal(string title, string content, string[] btns, Action<int> onClick)
        {
            Handle item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            if (item != null)
            {
                item.ShowModal(title, content, btns, onClick);
                return;
            }
            SGKitPop.ShowModal(title, content, btns, onClick);
        }

        public static Action<string> ShowInformationFlow(string title, string[] contents = null, bool isAllowSearch = false)
        {
            Handle item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            if (item != null)
            {
                // The returned Action<string> belongs to whichever side opened the view, handle or
                // SGKitPop.
                return item.ShowInformationFlow(title, contents, isAllowSearch);
            }
            return SGKitPop.ShowInformationFlow(title, contents, isAllowSearch);
        }

        public static void ShowSelectMenu(string title, string[] contents, int selecteIndex, Action<int> action, bool isAllowSearch = false)
        {
            Handle item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            if (item != null)
            {
                item.ShowSelectMenu(title, contents, selecteIndex, action, isAllowSearch);
                return;
            }
            SGKitPop.ShowSelectMenu(title, contents, selecteIndex, action, isAllowSearch);
        }
    }
}
