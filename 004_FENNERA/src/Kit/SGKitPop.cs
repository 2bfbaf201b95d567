/*
 * Static entry points for overlays, each living in a lazily created SGWindow ordered by
 * WindowLevel: loading at 1000, toasts at 200 and dialogs at 100. Modal, information-flow and
 * select-menu screens share one dimmed dialog window. When its last controller closes, that window
 * is destroyed and its field nulled, so the next request builds a fresh one. The cached fields are
 * the only shared state.
 */
using System;
using FENNERA.Kit.render;
using UnityEngine;

namespace FENNERA.Kit
{
    internal static class SGKitPop
    {
        private static SGLoadingVC loadingVC;

        private static SGLoadingVC LoadingVC
        {
            get
            {
                if (loadingVC == null)
                {
                    SGWindow sgWindow = new SGWindow();
                    sgWindow.WindowLevel = 1000;
                    // The loading window is created with user interaction disabled.
                    sgWindow.UserInteractionEnabled = false;
                    sgWindow.MakeKeyAndVisible();
                    loadingVC = new SGLoadingVC();
                    sgWindow.PushViewController(loadingVC,SGPopViewControllerStyle.Default);
                }

                return loadingVC;
            }
        }

        public static void StartLoading(string message = null)
        {
            LoadingVC.StartLoading(message);
        }

        public static void StopLoading()
        {
            if (loadingVC == null)
            {
                return;
            }
            
            // Destroying the window and clearing the field means the next StartLoading builds a
            // new window.
            loadingVC.Window?.Destroy();
            loadingVC = null;
        }


        private static SGToastVC toastVC;

        private static SGToastVC ToastVC
        {
            get
            {
                if (toastVC == null)
                {
                    SGWindow window = new SGWindow();
                    window.UserInteractionEnabled = false;
                    window.WindowLevel = 200;
                    window.MakeKeyAndVisible();
                    toastVC = new SGToastVC();
                    // When the toast controller signals it is cleared, its window is resigned and
                    // destroyed and the field reset, so the next toast recreates it.
                    toastVC.OnClearAction(() =>
                    {
                        window.ResignKeyWindow();
                        window.Destroy();
                        toastVC = null;
                    });
                    window.PushViewController(toastVC,SGPopViewControllerStyle.Default);
                }

                return toastVC;
            }
        }

        public static void ShowToast(string message, int duration = 1000, ToastType type = ToastType.White)
        {
           
            ToastVC.ShowToastMessage(message, duration, type);
        }


        private static SGWindow dialogWindow;

        private static SGWindow DialogWindow
        {
            get
            {
                if (dialogWindow == null)
                {
                    dialogWindow = new SGWindow();
                    // Black at 0.2 alpha dims whatever lies beneath while dialogs are shown.
                    dialogWindow.BackgroundColor = SGColor.RGBA(0, 0, 0, 0.2f);
                    dialogWindow.WindowLevel = 100;
                    dialogWindow.MakeKeyAndVisible();
                }

                return dialogWindow;
            }


        }

        public static void ShowModal(string title, string content, string[] btns, Action<int> onClick)
        {
            SGModalVC modalVC = null;
            modalVC = new SGModalVC(title, content, btns, (index) =>
            {
                // If this modal is the dialog window's only controller, the whole window is
                // destroyed; otherwise only this modal is popped and the window stays for the
                // others. onClick runs afterwards with the pressed button index.
                if (dialogWindow.ViewControllers.Length==1)
                {
                    dialogWindow.Destroy();
                    dialogWindow = null;
                }
                else
                {
                    modalVC.PopFromWindow();
                    modalVC = null;
                }
                onClick.Invoke(index);
            });

            DialogWindow.PushViewController(modalVC, SGPopViewControllerStyle.Default);

        }
        /// <summary>
        /// 已知内容输出
        /// </summary>
        /// <param name="title"></param>
        /// <param name="contents"></param>
        /// <returns></returns>
        public static Action<string> ShowInformationFlow(string title, string[] contents = null, bool isAllowSearch = false)
        {
            SGSearchVC searchVC = null;
            searchVC = new SGSearchVC(title, (index) =>
            {
                // The dialog window may already have been torn down, in which case there is
                // nothing left to close.
                if (dialogWindow == null)
                {
                    return;
                }
                searchVC.Destroy();
                searchVC = null;
                // After this screen is destroyed, an empty dialog window is destroyed and cleared
                // as well.
                if (dialogWindow.ViewControllers.Length == 0)
                {
                    dialogWindow.Destroy();
                    dialogWindow = null;
                }
              
            }, isAllowSearch, false);

            // The controller is pushed before the initial contents are sent to it.
            DialogWindow.PushViewController(searchVC, SGPopViewControllerStyle.Default);
            if (contents != null)
            {
                searchVC.SendMessages(contents);
            }
            // The returned appender adds one message. Once the screen has closed, the captured
            // controller is null and further calls do nothing.
            return (content) =>
               {
                   if (searchVC == null)
                   {
                       return; 
                   }
                   searchVC.SendMessage(content);
               };
        }

        /// <summary>
        /// 显示选择菜单
        /// </summary>
        /// <param name="title"></param>
        /// <param name="contents"></param>
        /// <param name="action"></param>
        public static void ShowSelectMenu(string title, string[] contents, int selecteIndex, Action<int> action,bool isAllowSearch = false)
        {


            SGSearchVC searchVC = null;
            searchVC = new SGSearchVC(title, (index) =>
            {
                if (dialogWindow == null)
                {
                    return;
                }
                searchVC.Destroy();
                searchVC = null;
                if (dialogWindow.ViewControllers.Length == 0)
                {
                    dialogWindow.Destroy();
                    dialogWindow = null;
                }
            },isAllowSearch,true);
            // The initial selection and the callback for a chosen index are set before the menu is
            // shown.
            searchVC.SelecteIndex = selecteIndex;
            searchVC.IndexAction = action;

            DialogWindow.PushViewController(searchVC, SGPopViewControllerStyle.Default);
            if (contents != null)
            {
                searchVC.SendMessages(contents);
            }
        }

        /// <summary>
        /// 设置字体
        /// </summary>
        /// <param name="font"></param>
        public static void SetFont(Font font)
        {
            // Replaces the global font face that every SGFont measures with.
            SGFontAdapter.Font = font;
        }

    }
}
