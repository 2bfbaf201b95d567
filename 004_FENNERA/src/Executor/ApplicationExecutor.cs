/*
 * Tracks application focus changes and screen presses and passes them to registered listeners,
 * while restart and exit requests go to the highest-priority handler. Init registers an
 * ApplicationAdapter as the default handler and starts a timer that polls the primary mouse
 * button. Each handler registered through RegisterHandle receives this instance's show and hide
 * callbacks, and the isShowing flag turns repeated reports into single transitions.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Scripting;

namespace FENNERA.Executor
{
    /// <summary>
    /// 应用程序执行器
    /// </summary>
    public class ApplicationExecutor : SingletonExecutor<ApplicationExecutor, ApplicationExecutor.Handle>
    {
        /// <summary>
        /// 处理器
        /// </summary>
        public interface Handle: Priority
        {
            /// <summary>
            /// 监听周期回调
            /// </summary>
            /// <param name="onShow"></param>
            /// <param name="onHide"></param>
            void MonitorCycleListener(Action onShow, Action onHide);
            /// <summary>
            /// 重启游戏
            /// </summary>
            void RestartGame();
            /// <summary>
            /// 退出游戏
            /// </summary>
            void ExitGame();
        }
        /// <summary>
        /// 监听器
        /// </summary>
        public interface Listener : Priority
        {
            /// <summary>
            /// 当游戏回到焦点
            /// </summary>
            void OnApplicationShow();
            /// <summary>
            /// 当游戏失去焦点
            /// </summary>
            void OnApplicationHide();
            /// <summary>
            /// 当鼠标按下(手指触摸屏幕就相当于鼠标按下）
            /// </summary>
            void OnGameMouseButtonDown();
        }

        /// <summary>
        /// Starts true, so a first show report is ignored and a hide report is the first focus
        /// event listeners can see.
        /// </summary>
        private bool isShowing = true;

        /// <summary>
        /// Listeners are separate from handlers and are notified synchronously, highest priority
        /// first.
        /// </summary>
        private ListenerExecutor<Listener> ListenerExecutor = new ListenerExecutor<Listener>();
        /// <summary>
        /// 初始化执行器
        /// 请不要主动调用此方法
        /// </summary>
        [Preserve]
        protected override void Init()
        {
            // Going through RegisterHandle instead of Register also connects the adapter's show
            // and hide reports to this instance.
            RegisterHandle(new ApplicationAdapter());
            SGTimer.SetInterval((key) => {
                // GetMouseButtonDown is true only in the frame the button goes down; with
                // isTouching as a latch each press notifies listeners once, and a new press counts
                // only after a release has been seen.
                if (!isTouching && Input.GetMouseButtonDown(0))
                {
                    isTouching = true;
                    ListenerExecutor.SyncExecuteAll((listener) => {
                        listener.OnGameMouseButtonDown();
                    });
                }
                else if (isTouching && Input.GetMouseButtonUp(0))
                {
                    isTouching = false;
                }
            }, 0, 1);
        }

        /// <summary>
        /// Set on press and cleared on release by the polling timer, and read only there.
        /// </summary>
        private bool isTouching = false;

        private void OnCycleShow()
        {
            // Repeated show reports, for example from two registered handlers, are dropped while
            // already showing.
            if (isShowing) return;
            isShowing = true;
            ListenerExecutor.SyncExecuteAll((listener) => {
                listener.OnApplicationShow();
            });
        }

        private void OnCycleHide()
        {
            // Mirrors OnCycleShow: only a change from shown to hidden notifies listeners.
            if (!isShowing) return;
            isShowing = false;
            ListenerExecutor.SyncExecuteAll((listener) => {
                listener.OnApplicationHide();
            });
        }

        /// <summary>
        /// 注册处理
        /// </summary>
        /// <param name="handle"></param>
        public static void RegisterHandle(Handle handle)
        {
            Instance.Register(handle);
            // Every registered handler gets the callbacks, so several handlers may report focus,
            // and isShowing keeps listeners from hearing the same state twice. This also runs when
            // the handler was already registered, which connects it again.
            handle.MonitorCycleListener(Instance.OnCycleShow,Instance.OnCycleHide);
        }

        /// <summary>
        /// 移除处理
        /// </summary>
        /// <param name="handle"></param>
        public static void RemoveHandle(Handle handle)
        {
            // Only removes the handler from lookup; the show and hide callbacks passed at
            // registration are not taken back here.
            Instance.UnRegister(handle);
        }

        /// <summary>
        /// 注册监听
        /// </summary>
        /// <param name="listener"></param>
        public static void RegisterListener(Listener listener)
        {
            Instance.ListenerExecutor.Register(listener);
        }

        /// <summary>
        /// 移除监听
        /// </summary>
        /// <param name="listener"></param>
        public static void RemoveListener(Listener listener)
        {
            Instance.ListenerExecutor.UnRegister(listener);
        }

        /// <summary>
        /// 重启游戏
        /// </summary>
        public static void RestartGame()
        {
            // Uses the enabled handler with the highest priority; with none the call does nothing.
            var handle = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            if (handle == null) return;
            handle.RestartGame();
        }
        /// <summary>
        /// 退出游戏
        /// </summary>
        public static void ExitGame()
        {
            var handle = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            if (handle == null) return;
            handle.ExitGame();
        }
    }
}
