// Stand-in for UnityEngine coroutines and yield instructions: the scheduler that resumes them within the player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Coroutines keeps every running Coroutine in a list, each with a stack of nested enumerators.
    /// Start runs a routine at once until its first yield. Advance pushes yielded enumerators and
    /// pops finished ones, and Wait records what the top one waits for and the frame it yielded on.
    /// ResumeFrame resumes each coroutine whose wait Ready reports over, and ResumeEndOfFrame
    /// resumes those waiting for the frame's end. A coroutine whose owner is destroyed, or whose
    /// step throws, is dropped. Invokes queued by AddInvoke run from RunInvokes once Time.time
    /// reaches their due time, by method name through SendMessage.
    /// </summary>
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal int m_WaitFrame;
        internal float m_WaitUntil;
        internal bool m_Done;

        internal Coroutine()
        {
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    /// <summary>Runs coroutines and delayed invokes for MonoBehaviours.</summary>
    internal static class Coroutines
    {
        static readonly List<Coroutine> s_Running = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, string method, float time)> s_Invokes = new List<(MonoBehaviour, string, float)>();
        static readonly object s_EndOfFrame = new object();
        static bool s_InEndOfFrame;

        internal static void Reset()
        {
            s_Running.Clear();
            s_Invokes.Clear();
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { m_Owner = owner, m_Root = routine, m_MethodName = methodName };
            co.m_Stack.Push(routine);
            s_Running.Add(co);
            Advance(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine co in s_Running.ToArray())
            {
                if (co.m_Owner == (object)owner && !co.m_Done && match(co))
                {
                    Finish(co);
                }
            }
        }

        internal static void Forget(MonoBehaviour owner)
        {
            Stop(owner, c => true);
            s_Invokes.RemoveAll(i => i.owner == (object)owner);
        }

        static void Finish(Coroutine co)
        {
            co.m_Done = true;
            co.m_Stack.Clear();
            s_Running.Remove(co);
        }

        /// <summary>Moves a coroutine on until it waits for something or ends.</summary>
        static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                if (co.m_Stack.Count == 0)
                {
                    Finish(co);
                    return;
                }
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (co.m_Done)
                {
                    return;
                }
                if (!moved)
                {
                    co.m_Stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    co.m_Stack.Push(nested);
                    continue;
                }
                Wait(co, current);
                return;
            }
        }

        static void Wait(Coroutine co, object instruction)
        {
            co.m_WaitFrame = Time.frameCount;
            switch (instruction)
            {
                case WaitForSeconds seconds:
                    co.m_Wait = seconds;
                    co.m_WaitUntil = Time.time + seconds.m_Seconds;
                    break;
                case WaitForEndOfFrame _:
                    co.m_Wait = s_EndOfFrame;
                    co.m_WaitFrame = s_InEndOfFrame ? Time.frameCount : Time.frameCount - 1;
                    break;
                default:
                    co.m_Wait = instruction;
                    break;
            }
        }

        static bool Ready(Coroutine co)
        {
            switch (co.m_Wait)
            {
                case WaitForSeconds _:
                    return Time.time >= co.m_WaitUntil && Time.frameCount > co.m_WaitFrame;
                case Coroutine other:
                    return other.m_Done;
                case AsyncOperation op:
                    return op.isDone;
                default:
                    return Time.frameCount > co.m_WaitFrame;
            }
        }

        internal static void ResumeFrame()
        {
            foreach (Coroutine co in s_Running.ToArray())
            {
                if (!co.m_Done && co.m_Wait != s_EndOfFrame && Ready(co) && IsRunnable(co))
                {
                    Advance(co);
                }
            }
        }

        internal static void ResumeEndOfFrame()
        {
            s_InEndOfFrame = true;
            try
            {
                foreach (Coroutine co in s_Running.ToArray())
                {
                    if (!co.m_Done && co.m_Wait == s_EndOfFrame && co.m_WaitFrame < Time.frameCount && IsRunnable(co))
                    {
                        Advance(co);
                    }
                }
            }
            finally
            {
                s_InEndOfFrame = false;
            }
        }

        static bool IsRunnable(Coroutine co)
        {
            if (co.m_Owner.m_Destroyed)
            {
                Finish(co);
                return false;
            }
            return true;
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay)
        {
            s_Invokes.Add((owner, method, Time.time + delay));
        }

        internal static void RunInvokes()
        {
            if (s_Invokes.Count == 0)
            {
                return;
            }
            var due = new List<(MonoBehaviour owner, string method, float time)>();
            s_Invokes.RemoveAll(i =>
            {
                if (i.time <= Time.time)
                {
                    due.Add(i);
                    return true;
                }
                return false;
            });
            foreach (var invoke in due)
            {
                if (invoke.owner.m_Destroyed)
                {
                    continue;
                }
                MethodInfo method = PlayerLoop.FindMethod(invoke.owner.GetType(), invoke.method, 0);
                if (method == null)
                {
                    Debug.LogError($"Trying to Invoke method: {invoke.owner.GetType().Name}.{invoke.method} couldn't be called.");
                    continue;
                }
                PlayerLoop.SendMessage(invoke.owner, invoke.method);
            }
        }
    }
}
