// Stand-in for UnityEngine.Events: UnityEvent and UnityAction, runtime listeners only, written for this project's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>
        /// There are no persistent listeners set in the Inspector, so only runtime listeners run,
        /// while Unity's Invoke calls both.
        /// </summary>
        [NonSerialized] internal List<Delegate> m_Listeners = new List<Delegate>();

        public void RemoveAllListeners() => m_Listeners.Clear();

        internal void Add(Delegate listener)
        {
            if (listener != null)
            {
                m_Listeners.Add(listener);
            }
        }

        internal void Remove(Delegate listener)
        {
            int index = m_Listeners.FindIndex(d => d.Equals(listener));
            if (index >= 0)
            {
                m_Listeners.RemoveAt(index);
            }
        }

        /// <summary>The listeners to call, taken before the call so that listeners may change the list.</summary>
        internal Delegate[] Snapshot() => m_Listeners.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke()
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction)d)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);

        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction<T0>)d)(arg0);
            }
        }
    }
}
