// Stand-in for Unity's coroutines and yield instructions, run on the frame clock.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) => m_Seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntilTime = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) => waitTime = time;

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0f) m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntilTime;
                if (!wait) m_WaitUntilTime = -1f;
                return wait;
            }
        }

        public override void Reset() => m_WaitUntilTime = -1f;
    }

    public class AsyncOperation : YieldInstruction
    {
        bool m_isDone;
        float m_progress;
        public event Action<AsyncOperation> completed;
        public bool allowSceneActivation { get; set; } = true;

        public virtual bool isDone => m_isDone;
        public virtual float progress => m_isDone ? 1f : m_progress;

        protected internal void SetProgress(float p) => m_progress = p;

        protected internal void Complete()
        {
            if (m_isDone) return;
            m_isDone = true;
            completed?.Invoke(this);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        static readonly List<Coroutine> s_running = new List<Coroutine>();

        internal MonoBehaviour m_owner;
        internal IEnumerator m_root;
        internal string m_methodName;
        internal string m_invoke;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        object m_wait;
        float m_waitUntil;
        int m_lastFrame;
        internal bool m_done;

        internal static void Reset() => s_running.Clear();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { m_owner = owner, m_root = routine };
            c.m_stack.Push(routine);
            s_running.Add(c);
            c.m_lastFrame = Time.frameCount;
            c.Advance();
            return c;
        }

        internal static void StartInvoke(MonoBehaviour owner, string name, IEnumerator routine)
        {
            var c = new Coroutine { m_owner = owner, m_root = routine, m_invoke = name };
            c.m_stack.Push(routine);
            s_running.Add(c);
            c.m_lastFrame = Time.frameCount;
            c.Advance();
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var c in s_running.ToArray())
                if (c.m_owner == (object)owner && match(c)) c.Finish();
        }

        void Finish()
        {
            m_done = true;
            s_running.Remove(this);
        }

        // endOfFrame: true in the pass after LateUpdate, which only resumes WaitForEndOfFrame.
        internal static void Tick(bool endOfFrame)
        {
            foreach (var c in s_running.ToArray())
            {
                if (c.m_done) continue;
                if (c.m_owner.m_destroyed) { c.Finish(); continue; }
                if ((c.m_wait is WaitForEndOfFrame) != endOfFrame) continue;
                if (c.m_lastFrame == Time.frameCount && !(c.m_wait is WaitForEndOfFrame)) continue;
                if (!c.Ready()) continue;
                c.m_lastFrame = Time.frameCount;
                c.Advance();
            }
        }

        bool Ready()
        {
            switch (m_wait)
            {
                case null: return true;
                case WaitForSeconds _: return Time.time >= m_waitUntil;
                case Coroutine other: return other.m_done;
                case AsyncOperation op: return op.isDone;
                // WaitForFixedUpdate and any other unknown yield fall through to here and resume
                // in the next frame's ordinary pass, while Unity resumes WaitForFixedUpdate after
                // a physics step.
                default: return true;
            }
        }

        void Advance()
        {
            m_wait = null;
            while (m_stack.Count > 0)
            {
                var top = m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish();
                    return;
                }
                if (m_done) return;
                if (!moved) { m_stack.Pop(); continue; }
                var y = top.Current;
                switch (y)
                {
                    case IEnumerator nested:
                        m_stack.Push(nested);
                        continue;
                    case WaitForSeconds w:
                        m_wait = w;
                        m_waitUntil = Time.time + w.m_Seconds;
                        return;
                    case Coroutine other when other.m_done:
                        continue;
                    case AsyncOperation op when op.isDone:
                        m_wait = null;
                        return;
                    default:
                        m_wait = y;
                        return;
                }
            }
            Finish();
            // A coroutine that waits on this one goes on in the same frame, as Unity's does.
            foreach (var c in s_running.ToArray())
                if (c.m_wait == (object)this && !c.m_done && !c.m_owner.m_destroyed)
                {
                    c.m_lastFrame = Time.frameCount;
                    c.Advance();
                }
        }
    }
}
