/*
 * Puts the application handle on top of Unity's Application class. It reports the module name and
 * priority, turns focus changes into show and hide callbacks, and ends the player through
 * Application.Quit.
 */
using System;
using UnityEngine;

namespace FENNERA.Executor
{
    class ApplicationAdapter : ApplicationExecutor.Handle
    {

        public string ModuleName
        {
            get
            {
                return GetType().Name;
            }
        }

        public int Priority
        {
            get
            {
                return 1;
            }
        }

        public void MonitorCycleListener(Action onShow, Action onHide)
        {

            // Gaining focus calls onShow and losing it calls onHide. Neither callback is
            // null-checked, so both must be supplied.
            void farcousChanged(bool hasFocus)
            {
                if (hasFocus)
                {
                    onShow();
                }
                else
                {
                    onHide();
                }
            }

            // quit is declared as null first so the lambda can refer to itself. That lets it
            // remove its own quitting subscription along with the focus handler.
            Action quit = null;
            quit = () =>
            {
                Application.focusChanged -= farcousChanged;
                Application.quitting -= quit;
            };

            Application.focusChanged += farcousChanged;
            Application.quitting += quit;
        }

        public void ExitGame()
        {
            Application.Quit();
        }

        public void RestartGame()
        {
            Application.Quit();
        }
    }
}
