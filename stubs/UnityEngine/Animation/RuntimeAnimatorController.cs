// Stand-in for UnityEngine.RuntimeAnimatorController: an animator's state machine, built in code by the host.
//
// Building a controller (one layer, "Base Layer"):
//   var c = new RuntimeAnimatorController("Screens");
//   c.AddParameter("GoToHome", AnimatorControllerParameterType.Trigger);
//   c.AddParameter("PreviousState", AnimatorControllerParameterType.Int);
//   var home = c.AddState("Home", smb1, smb2);     // the first state added is the default state
//   home.length = 0.5f;                            // seconds for normalizedTime 0 -> 1 (default 1)
//   home.AddEvent(1f, "OnAnimateIn");              // at normalizedTime 1, sends OnAnimateIn to the object's scripts
//   home.AddEvent(0f, "ShowLayer", 2);             // at normalizedTime 0, calls ShowLayer(2), a method taking an int
//   home.AddActive("Panel", true);                 // the state's clip keys the child "Panel" active
//   home.rotation = 180f;                          // the state's clip turns the animator's object to 180 degrees about z
//   c.AddTransition(null, "Home", "GoToHome");     // null = from any state
//   c.AddTransition("Home", "Camera", "GoToCamera", "!Locked", "Count==2");
//   c.AddTransition("In", "Idle").exitTime = 1f;   // fires once normalizedTime reaches 1
//   animator.runtimeAnimatorController = c;
// Conditions: "P" = trigger set or bool true; "!P" = bool false; "P==n", "P!=n", "P>n", "P<n" for ints.
// A transition fires when all its conditions hold (and its exit time is reached, if set); triggers it names are
// consumed. Any-state transitions are tried first, then the current state's, in the order they were added.
// A state's behaviours are templates: each Animator runs its own copies.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>The type of an animator parameter (values as Unity's).</summary>
    public enum AnimatorControllerParameterType
    {
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    /// <summary>A state machine of named states, parameters and conditional transitions.</summary>
    public class RuntimeAnimatorController : Object
    {
        public const string LayerName = "Base Layer";

        internal readonly List<Parameter> m_Parameters = new List<Parameter>();
        internal readonly List<State> m_States = new List<State>();
        internal readonly List<Transition> m_AnyStateTransitions = new List<Transition>();

        public RuntimeAnimatorController(string name)
        {
            this.name = name;
        }

        public void AddParameter(string name, AnimatorControllerParameterType type)
        {
            m_Parameters.Add(new Parameter { name = name, hash = Animator.StringToHash(name), type = type });
        }

        public State AddState(string name, params StateMachineBehaviour[] behaviours)
        {
            var state = new State(name, behaviours);
            m_States.Add(state);
            return state;
        }

        /// <summary>Adds a transition from the named state (null: from any state) to the named state.</summary>
        public Transition AddTransition(string from, string to, params string[] conditions)
        {
            State target = FindState(to) ?? throw new ArgumentException("No state named " + to, nameof(to));
            var transition = new Transition { destination = target };
            foreach (string text in conditions)
            {
                transition.conditions.Add(ParseCondition(text));
            }
            if (from == null)
            {
                m_AnyStateTransitions.Add(transition);
            }
            else
            {
                State source = FindState(from) ?? throw new ArgumentException("No state named " + from, nameof(from));
                source.transitions.Add(transition);
            }
            return transition;
        }

        internal State FindState(string name)
        {
            return m_States.Find(s => s.name == name);
        }

        /// <summary>The state whose full path hash or short name hash is given.</summary>
        internal State FindState(int hash)
        {
            return m_States.Find(s => s.fullPathHash == hash || s.shortNameHash == hash);
        }

        private Condition ParseCondition(string text)
        {
            var condition = new Condition();
            string name = text.Trim();
            string[] operators = { "==", "!=", ">", "<" };
            foreach (string op in operators)
            {
                int at = name.IndexOf(op, StringComparison.Ordinal);
                if (at > 0)
                {
                    condition.mode = op;
                    condition.threshold = double.Parse(name.Substring(at + op.Length).Trim(), CultureInfo.InvariantCulture);
                    name = name.Substring(0, at).Trim();
                    break;
                }
            }
            if (condition.mode == null)
            {
                condition.mode = name.StartsWith("!", StringComparison.Ordinal) ? "false" : "true";
                name = name.TrimStart('!').Trim();
            }
            if (m_Parameters.Find(p => p.name == name) == null)
            {
                throw new ArgumentException("No parameter named " + name, nameof(text));
            }
            condition.parameterHash = Animator.StringToHash(name);
            return condition;
        }

        internal class Parameter
        {
            public string name;
            public int hash;
            public AnimatorControllerParameterType type;
        }

        internal class Condition
        {
            public int parameterHash;
            public string mode;
            public double threshold;
        }

        /// <summary>A state of the controller.</summary>
        public class State
        {
            internal readonly StateMachineBehaviour[] behaviours;
            internal readonly List<Transition> transitions = new List<Transition>();
            internal readonly List<(float time, string functionName, object[] args)> events = new List<(float, string, object[])>();
            internal readonly List<KeyValuePair<string, bool>> actives = new List<KeyValuePair<string, bool>>();

            internal State(string name, StateMachineBehaviour[] behaviours)
            {
                this.name = name;
                this.behaviours = behaviours ?? new StateMachineBehaviour[0];
                shortNameHash = Animator.StringToHash(name);
                fullPathHash = Animator.StringToHash(LayerName + "." + name);
            }

            public string name { get; }
            public int shortNameHash { get; }
            public int fullPathHash { get; }

            /// <summary>Seconds for normalizedTime to go from 0 to 1.</summary>
            public float length = 1f;

            /// <summary>
            /// Degrees about z that the state's clip turns the animator's object to, as a clip's rotation curve does;
            /// the animator applies it on entering the state. Null: the clip leaves the rotation alone.
            /// </summary>
            public float? rotation;

            /// <summary>
            /// Sends functionName, with intParameter if given, to the animator object's scripts when normalizedTime
            /// passes time.
            /// </summary>
            public State AddEvent(float time, string functionName, int? intParameter = null)
            {
                events.Add((time, functionName, intParameter == null ? new object[0] : new object[] { intParameter.Value }));
                return this;
            }

            /// <summary>
            /// Keys the object at path (below the animator's object) active or inactive, as a clip's IsActive curve
            /// does; the animator applies it on entering the state.
            /// </summary>
            public State AddActive(string path, bool active)
            {
                actives.Add(new KeyValuePair<string, bool>(path, active));
                return this;
            }
        }

        /// <summary>A transition to a state.</summary>
        public class Transition
        {
            internal State destination;
            internal readonly List<Condition> conditions = new List<Condition>();

            /// <summary>Normalized time of the source state before which the transition cannot fire; negative: none.</summary>
            public float exitTime = -1f;
        }
    }
}
