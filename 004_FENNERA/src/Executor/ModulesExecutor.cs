/*
 * Starts every registered SGModuleBase once and reports when they have all finished. Modules are
 * registered through RegisterModule. The static StartWork then calls SetStart, which runs each
 * module's StartWork through the shared BaseExecutor. When that run completes, it resolves
 * loadCompletePromise, which SDKExecutor waits on before running its own init handlers. The
 * instance also registers itself as a debugger listener. Its panel shows whether startup has begun
 * and lists each module's configuration state.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FENNERA.Executor
{
    /**
     * 模块控制器
     * */
    public class ModulesExecutor : SGSingleton<ModulesExecutor>, DebuggerListener
    {
        private static readonly string TAG = "ModulesExecutor";

        /// <summary>
        /// Holds the registered modules. Both the async startup run and the sync config-message run
        /// read from it.
        /// </summary>
        private readonly BaseExecutor<SGModuleBase> moduleExecutor = new BaseExecutor<SGModuleBase>();

        /// <summary>
        /// Created in Init and resolved at most once, after the module startup run completes. It
        /// carries the error text, or null when no error reached WhenComplete.
        /// </summary>
        private SGPromise<string> loadCompletePromise;

        private bool isStart = false;

        [UnityEngine.Scripting.Preserve]
        protected override void Init()
        {
            loadCompletePromise = new SGPromise<string>();
            DebuggerExecutor.RegisterListener(this);
        }

        private void SetStart(bool start)
        {
            // Only the first call with true does any work. A call with false, or any later call,
            // returns at once, so modules are never started twice from here.
            if (isStart || !start) { return; }
            isStart = true;

            AsyncParam<SGModuleBase, bool> asyncParam = new AsyncParam<SGModuleBase, bool>(ExecuteType.ChainFlashback)
        .SetEndType(EndType.All)
        .SetHandle((SGModuleBase item, bool result) =>
        {
            SGLog.Info(TAG, "startWork.module:" + item.ModuleName);
            // Each module's failure is logged here. The chained Then logs success and passes the
            // module's result on unchanged.
            return item.StartWork()
                       .Catch(err =>
                       {
                           SGLog.Error(TAG, "startWork.module:" + item.ModuleName + " error:" + err);
                       }, true)
                       .Then(res =>
                       {
                           SGLog.Info(TAG, "startWork.module:" + item.ModuleName + " success");
                           return res;
                       }, true);
        });

            moduleExecutor.ExecuteAsync(asyncParam).WhenComplete((res, err) =>
            {
                SGLog.Info(TAG, "startWork.OnModulesLoadComplete");
                // Consumers read a null value as "no error". Any error is turned into a string and
                // not rejected, so waiters always continue.
                loadCompletePromise.resolve(err != null ? err.ToString() : null);
            }, true);
        }

        private string[] GetModulesConfigMessage()
        {
            // One List instance is passed through every handler call. Each module appends one
            // "name : state" line to it, for example "LoginModule : 初始化成功".
            SyncParam<SGModuleBase, List<string>> syncParam = new SyncParam<SGModuleBase, List<string>>(ExecuteType.ChainFlashback)
        .SetDefaultValue(new List<string>())
        .SetEndType(EndType.All)
        .SetHandle((SGModuleBase item, List<string> res) =>
        {
            res.Add(string.Format("{0} : {1}", item.ModuleName, item.GetConfigMsg()));
            return res;
        });
            return moduleExecutor.ExecuteSync(syncParam).ToArray();
        }

        DebuggerBlock DebuggerListener.GetDebuggerBlock()
        {
            return new DebuggerBlock("Unity 模块信息",
        Debugger.BuildSwitch("是否初始化").SetValue(isStart),
        Debugger.BuildButton("初始化信息").SetValue("展示").SetListener(() =>
        {
            // The lines are built when the button is pressed, so they show each module's state at
            // that moment.
            KitExecutor.ShowInformationFlow("初始化信息", GetModulesConfigMessage());
        }));
        }

        //////////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////////

        public static void StartWork()
        {
            SGLog.Info(TAG, "StartWork");
            SGSingleton<ModulesExecutor>.Instance.SetStart(true);
        }

        public static void RegisterModule(SGModuleBase moduleBase)
        {
            // Modules registered after the startup run has begun may not be part of that run,
            // because SetStart runs only once.
            SGSingleton<ModulesExecutor>.Instance.moduleExecutor.Register(moduleBase);
        }

        public static SGPromise<string> GetLoadCompletePromise()
        {
            return SGSingleton<ModulesExecutor>.Instance.loadCompletePromise;
        }
    }
}
