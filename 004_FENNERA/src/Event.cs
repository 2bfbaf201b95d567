/*
 * Wraps delegates in PriorityItem objects that carry a module name and a priority. The base class
 * falls back to the runtime type's name when no module name is given. Every wrapper subclass
 * passes null and 1, so each wrapper reports its own class name and priority 1. Each Invoke method
 * calls the stored delegate directly, so its return value or exception reaches the caller.
 */
using System;
using FENNERA.Executor;

namespace FENNERA
{
    public class PriorityItem : Priority
    {
        private string moduleName = null;
        public string ModuleName
        {
            // With null, ModuleName yields the concrete class name, e.g. "PriorityActionItem`1"
            // for the generic action wrapper.
            get { return this.moduleName ?? this.GetType().Name; }
        }

        private int priority = 1;
        public int Priority
        {
            get { return this.priority; }
        }

        public PriorityItem(string moduleName = null, int priority = 1)
        {
            this.moduleName = moduleName;
            this.priority = priority;
        }
    }

    public class PriorityActionItem : PriorityItem
    {
        private System.Action action;
        public PriorityActionItem(System.Action action) : base(null, 1)
        {
			this.action = action;
        }

        public void InvokeAction()
        {
            this.action.Invoke();
        }
    }

    public class PriorityActionItem<T> : PriorityItem
    {
        private Action<T> action;
        public PriorityActionItem(Action<T> action) : base(null, 1)
        {
			this.action = action;
        }

        public void InvokeAction(T value)
        {
            this.action.Invoke(value);
        }
    }

    public class PriorityFuncItem<R> : PriorityItem
    {
        private Func<R> func;
        public PriorityFuncItem(Func<R> func) : base(null, 1)
        {
			this.func = func;
        }

        public R InvokeFunc()
        {
            return this.func.Invoke();
        }
    }

    public class PriorityFuncItem<T, R> : PriorityItem
    {
        private Func<T, R> func;
        public PriorityFuncItem(Func<T, R> func) : base(null, 1)
        {
			this.func = func;
        }

        public R InvokeFunc(T value)
        {
            return this.func.Invoke(value);
        }
    }
}
