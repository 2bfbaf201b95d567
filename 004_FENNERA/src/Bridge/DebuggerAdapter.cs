/*
 * Provides a Unity-side debugger view. A caller first registers a function that produces
 * DebuggerBlocks, and ShowDebugger later opens a window with an exit cell followed by one lazily
 * filled cell per block.
 */
using FENNERA.Bridge.Debugger;
using FENNERA.Executor;
using FENNERA.Kit;
using System;
using System.Collections.Generic;

namespace FENNERA.Bridge
{
    class DebuggerAdapter : DebuggerExecutor.Handle, Priority
    {
        /// <summary>
        /// Set by SetDebuggerBlocksFunc and invoked only when the debugger is shown, so the blocks
        /// reflect the state at that moment.
        /// </summary>
        Func<DebuggerBlock[]> func;
        public string ModuleName => "DebuggerAdapter";

        public int Priority => 1;

        public void SetDebuggerBlocksFunc(Func<DebuggerBlock[]> func)
        {
            this.func = func;
        }

        public void ShowDebugger(Action onHide)
        {
            var win = new SGWindow { WindowLevel = 0 };

            //第一个cell:退出
            var infos = new List<DebuggerCell>() { 
                new DebuggerCell("退出")
                .OnLazyLoad(view=>{
                    // The exit action destroys the window before calling onHide. A null onHide
                    // throws only at that point.
                    win.Destroy();
                    onHide();
                })
            };

            //剩余的信息cell
            var blocks = func?.Invoke();
            if (blocks != null)
            {
                foreach (var block in blocks)
                {
                    // The foreach variable is scoped to each iteration, so each cell's lambda
                    // captures its own block.
                    infos.Add(new DebuggerCell(block.name).OnLazyLoad(view => view.AddStackItem(block.items)));
                }
            }

            //创建界面
            var vc = new Bridge.Debugger.DebugVC(infos.ToArray());
            win.MakeKeyAndVisible();
            win.PushViewController(vc, SGPopViewControllerStyle.Default);
        }
    }
}
