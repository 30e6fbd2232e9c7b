// Stand-in for UnityEngine.Animator and UnityEngine.AnimatorStateInfo: runs a RuntimeAnimatorController's states, parameters and behaviours, written for this project's callers.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Animations;

namespace UnityEngine
{
    /// <summary>What the animator reports about a state it plays.</summary>
    public struct AnimatorStateInfo
    {
        private int m_FullPath;
        private int m_Name;
        private float m_Length;

        internal AnimatorStateInfo(RuntimeAnimatorController.State state)
        {
            m_FullPath = state.fullPathHash;
            m_Name = state.shortNameHash;
            m_Length = state.length;
        }

        public int fullPathHash => m_FullPath;
        public int shortNameHash => m_Name;
        public float length => m_Length;

        /// <summary>True for the state's name, with or without the layer ("Base Layer.Home" or "Home").</summary>
        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return m_FullPath != 0 && (hash == m_FullPath || hash == m_Name);
        }
    }

    /// <summary>
    /// Plays the states of its controller: on each update it enters the default state if none plays yet, advances
    /// normalizedTime, sends state events, fires at most one transition and calls the behaviours' callbacks.
    /// Disabling it (or its object) forgets the state and parameters.
    /// </summary>
    public class Animator : Behaviour
    {
        [SerializeField] private RuntimeAnimatorController m_Controller;

        [NonSerialized] private Dictionary<int, double> m_Values = new Dictionary<int, double>();
        [NonSerialized] private Dictionary<RuntimeAnimatorController.State, StateMachineBehaviour[]> m_Behaviours =
            new Dictionary<RuntimeAnimatorController.State, StateMachineBehaviour[]>();
        [NonSerialized] private RuntimeAnimatorController.State m_Current;
        [NonSerialized] private float m_Time;
        [NonSerialized] private RuntimeAnimatorController.State m_PendingState;
        [NonSerialized] private float m_PendingTime;

        public float speed = 1f;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set
            {
                m_Controller = value;
                Bind();
            }
        }

        /// <summary>Unity's name hash: the CRC-32 of the UTF-8 string.</summary>
        public static int StringToHash(string name)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(name ?? string.Empty);
            return unchecked((int)ImageConversion.Crc32(bytes, 0, bytes.Length));
        }

        public void SetTrigger(string name) => SetValue(StringToHash(name), 1f, name);
        public void SetTrigger(int id) => SetValue(id, 1f, null);
        public void ResetTrigger(string name) => SetValue(StringToHash(name), 0f, name);
        public void ResetTrigger(int id) => SetValue(id, 0f, null);
        public void SetBool(string name, bool value) => SetValue(StringToHash(name), value ? 1f : 0f, name);
        public void SetBool(int id, bool value) => SetValue(id, value ? 1f : 0f, null);
        public bool GetBool(string name) => GetValue(StringToHash(name), name) != 0f;
        public bool GetBool(int id) => GetValue(id, null) != 0f;
        public void SetInteger(string name, int value) => SetValue(StringToHash(name), value, name);
        public int GetInteger(string name) => (int)GetValue(StringToHash(name), name);

        /// <summary>Values are kept as doubles so that any int (such as a state hash) is kept exactly.</summary>
        private void SetValue(int id, double value, string name)
        {
            RuntimeAnimatorController.Parameter parameter = FindParameter(id, name);
            if (parameter == null)
            {
                return;
            }
            if (parameter.type == AnimatorControllerParameterType.Int)
            {
                value = Math.Truncate(value);
            }
            m_Values[id] = value;
        }

        private double GetValue(int id, string name)
        {
            return FindParameter(id, name) != null && m_Values.TryGetValue(id, out double value) ? value : 0.0;
        }

        private RuntimeAnimatorController.Parameter FindParameter(int id, string name)
        {
            if (ReferenceEquals(m_Controller, null))
            {
                Debug.LogWarning("Animator is not playing an AnimatorController");
                return null;
            }
            RuntimeAnimatorController.Parameter parameter = m_Controller.m_Parameters.Find(p => p.hash == id);
            if (parameter == null)
            {
                Debug.LogWarning("Parameter '" + (name ?? "Hash " + id) + "' does not exist.");
            }
            return parameter;
        }

        /// <summary>Switches to the state at the next update; the hash may be of the full path or the short name.</summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            // The layer argument is ignored in this stub, where a controller has only its Base
            // Layer, while Unity looks the state up in the layer given.
            RuntimeAnimatorController.State state = ReferenceEquals(m_Controller, null) ? null : m_Controller.FindState(stateNameHash);
            if (state == null)
            {
                Debug.LogWarning("Animator.GotoState: State could not be found");
                return;
            }
            m_PendingState = state;
            m_PendingTime = normalizedTime;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            // The layerIndex is ignored in this stub, and the info carries only the hashes and
            // length, while Unity reads the given layer and also reports values such as
            // normalizedTime.
            return m_Current == null ? default : new AnimatorStateInfo(m_Current);
        }

        /// <summary>Leaves recorder playback; the animator never records, so there is nothing to stop.</summary>
        public void StopPlayback()
        {
        }

        /// <summary>Starts over: parameters back to their defaults, the default state entered at the next update.</summary>
        public void Rebind()
        {
            Bind();
        }

        /// <summary>Evaluates the animator now, advancing by deltaTime seconds.</summary>
        public void Update(float deltaTime)
        {
            if (isActiveAndEnabled)
            {
                Step(deltaTime);
            }
        }

        private void Update()
        {
            Step(Time.deltaTime);
        }

        private void OnDisable()
        {
            ResetState();
        }

        private void Bind()
        {
            foreach (StateMachineBehaviour[] copies in m_Behaviours.Values)
            {
                foreach (StateMachineBehaviour copy in copies)
                {
                    Destroy(copy);
                }
            }
            m_Behaviours.Clear();
            ResetState();
        }

        private void ResetState()
        {
            m_Current = null;
            m_Time = 0f;
            m_PendingState = null;
            m_Values.Clear();
        }

        private void Step(float deltaTime)
        {
            if (ReferenceEquals(m_Controller, null) || m_Controller.m_States.Count == 0)
            {
                return;
            }
            if (m_PendingState != null)
            {
                RuntimeAnimatorController.State state = m_PendingState;
                float time = m_PendingTime;
                m_PendingState = null;
                if (state != m_Current || !float.IsNegativeInfinity(time))
                {
                    ChangeState(state, float.IsNegativeInfinity(time) ? 0f : time);
                    return;
                }
            }
            bool entered = m_Current == null;
            if (entered)
            {
                // The default state is entered and its transitions tried in the same update.
                CreateBehaviours();
                ChangeState(m_Controller.m_States[0], 0f);
            }
            else
            {
                float previous = m_Time;
                m_Time += deltaTime * speed / Math.Max(m_Current.length, 1e-5f);
                SendEvents(m_Current, previous, m_Time);
            }
            if (m_Current == null || !isActiveAndEnabled)
            {
                // A callback or an event switched the animator off.
                return;
            }

            RuntimeAnimatorController.Transition transition = FindTransition();
            if (transition != null)
            {
                foreach (RuntimeAnimatorController.Condition condition in transition.conditions)
                {
                    RuntimeAnimatorController.Parameter parameter = m_Controller.m_Parameters.Find(p => p.hash == condition.parameterHash);
                    if (parameter.type == AnimatorControllerParameterType.Trigger)
                    {
                        m_Values[parameter.hash] = 0f;
                    }
                }
                // The destination takes over at once in this stub, whereas Unity blends a
                // transition over its duration while both states play.
                ChangeState(transition.destination, 0f);
                return;
            }
            if (entered)
            {
                return;
            }

            var info = new AnimatorStateInfo(m_Current);
            foreach (StateMachineBehaviour behaviour in BehavioursOf(m_Current))
            {
                behaviour.OnStateUpdate(this, info, 0);
                behaviour.OnStateUpdate(this, info, 0, default(AnimatorControllerPlayable));
            }
        }

        private RuntimeAnimatorController.Transition FindTransition()
        {
            foreach (RuntimeAnimatorController.Transition transition in m_Controller.m_AnyStateTransitions)
            {
                if (CanFire(transition))
                {
                    return transition;
                }
            }
            foreach (RuntimeAnimatorController.Transition transition in m_Current.transitions)
            {
                if (CanFire(transition))
                {
                    return transition;
                }
            }
            return null;
        }

        private bool CanFire(RuntimeAnimatorController.Transition transition)
        {
            if (transition.exitTime >= 0f && m_Time < transition.exitTime)
            {
                return false;
            }
            foreach (RuntimeAnimatorController.Condition condition in transition.conditions)
            {
                m_Values.TryGetValue(condition.parameterHash, out double value);
                bool holds;
                switch (condition.mode)
                {
                    case "true": holds = value != 0f; break;
                    case "false": holds = value == 0f; break;
                    case "==": holds = value == condition.threshold; break;
                    case "!=": holds = value != condition.threshold; break;
                    case ">": holds = value > condition.threshold; break;
                    default: holds = value < condition.threshold; break;
                }
                if (!holds)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Enters the new state, then leaves the old one, as Unity orders the callbacks of a transition.</summary>
        private void ChangeState(RuntimeAnimatorController.State state, float normalizedTime)
        {
            RuntimeAnimatorController.State old = m_Current;
            var oldInfo = old == null ? default : new AnimatorStateInfo(old);
            m_Current = state;
            m_Time = normalizedTime;
            foreach (KeyValuePair<string, bool> key in state.actives)
            {
                transform.Find(key.Key)?.gameObject.SetActive(key.Value);
            }
            if (state.rotation.HasValue)
            {
                transform.localEulerAngles = new Vector3(0f, 0f, state.rotation.Value);
            }
            var info = new AnimatorStateInfo(state);
            foreach (StateMachineBehaviour behaviour in BehavioursOf(state))
            {
                behaviour.OnStateEnter(this, info, 0);
            }
            if (old != null)
            {
                foreach (StateMachineBehaviour behaviour in BehavioursOf(old))
                {
                    behaviour.OnStateExit(this, oldInfo, 0);
                    behaviour.OnStateExit(this, oldInfo, 0, default(AnimatorControllerPlayable));
                }
            }
            if (m_Current == state)
            {
                SendEvents(state, float.NegativeInfinity, normalizedTime);
            }
        }

        /// <summary>Sends the state's events whose time lies in (from, to].</summary>
        private void SendEvents(RuntimeAnimatorController.State state, float from, float to)
        {
            foreach ((float time, string functionName, object[] args) in state.events)
            {
                if (time > from && time <= to)
                {
                    SendEvent(functionName, args);
                }
            }
        }

        private void SendEvent(string functionName, object[] args)
        {
            bool received = false;
            foreach (MonoBehaviour script in gameObject.GetComponents<MonoBehaviour>())
            {
                if (PlayerLoop.FindMethod(script.GetType(), functionName, args.Length) != null)
                {
                    received = true;
                    PlayerLoop.SendMessage(script, functionName, args);
                }
            }
            if (!received)
            {
                Debug.LogError("AnimationEvent '" + functionName + "' has no receiver!");
            }
        }

        /// <summary>Makes this animator's copies of every state's behaviours, once per binding.</summary>
        private void CreateBehaviours()
        {
            foreach (RuntimeAnimatorController.State state in m_Controller.m_States)
            {
                if (!m_Behaviours.ContainsKey(state))
                {
                    var copies = new StateMachineBehaviour[state.behaviours.Length];
                    for (int i = 0; i < copies.Length; i++)
                    {
                        copies[i] = Instantiate(state.behaviours[i]);
                    }
                    m_Behaviours[state] = copies;
                }
            }
        }

        private StateMachineBehaviour[] BehavioursOf(RuntimeAnimatorController.State state)
        {
            if (!m_Behaviours.TryGetValue(state, out StateMachineBehaviour[] copies))
            {
                CreateBehaviours();
                copies = m_Behaviours[state];
            }
            return copies;
        }
    }
}
