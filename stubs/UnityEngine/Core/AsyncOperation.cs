// Stand-in for UnityEngine.AsyncOperation: an operation finished by the engine over later frames, with a completed event raised by the loop.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        static readonly List<AsyncOperation> s_Pending = new List<AsyncOperation>();

        volatile bool m_Done;
        bool m_Fired;
        Action<AsyncOperation> m_Completed;

        public AsyncOperation()
        {
            lock (s_Pending)
            {
                s_Pending.Add(this);
            }
        }

        /// <summary>Whether the work is over; a subclass whose work finishes elsewhere overrides this.</summary>
        internal virtual bool IsDoneCore() => m_Done;

        /// <summary>Marks the operation finished; completed is raised by the next frame (or at once when handlers are added later).</summary>
        internal void SetDone() => m_Done = true;

        public bool isDone => m_Done || (m_Done = IsDoneCore());

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (m_Fired)
                {
                    value?.Invoke(this);
                }
                else
                {
                    m_Completed += value;
                }
            }
            remove => m_Completed -= value;
        }

        internal static void PollAll()
        {
            AsyncOperation[] pending;
            lock (s_Pending)
            {
                pending = s_Pending.ToArray();
            }
            foreach (AsyncOperation op in pending)
            {
                if (!op.isDone)
                {
                    continue;
                }
                lock (s_Pending)
                {
                    s_Pending.Remove(op);
                }
                op.m_Fired = true;
                Action<AsyncOperation> handlers = op.m_Completed;
                op.m_Completed = null;
                try
                {
                    handlers?.Invoke(op);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>Sleeps up to <paramref name="milliseconds"/> while some operation is still running and none has finished.</summary>
        internal static void WaitForPending(int milliseconds)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                lock (s_Pending)
                {
                    if (s_Pending.Count == 0 || s_Pending.Exists(op => op.isDone))
                    {
                        return;
                    }
                }
                System.Threading.Thread.Sleep(1);
            }
        }

        internal static void Reset()
        {
            lock (s_Pending)
            {
                s_Pending.Clear();
            }
        }
    }
}
