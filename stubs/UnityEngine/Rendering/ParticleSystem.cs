// Stand-in for UnityEngine.ParticleSystem and its modules: the settings are kept, no particle is simulated or drawn.
namespace UnityEngine
{
    /// <summary>
    /// A particle system. Its modules are views onto the system, so a setting written through a
    /// copy of a module lands in the system, as in the engine.
    /// </summary>
    public class ParticleSystem : Component
    {
        [SerializeField] private float _duration = 5f;
        [SerializeField] private float _startDelay;
        [SerializeField] private float _startLifetime = 5f;
        [SerializeField] private float _rateOverTime = 10f;
        private MinMaxGradient _startColor;

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public float duration
            {
                get { return _system._duration; }
                set { _system._duration = value; }
            }

            public MinMaxCurve startDelay
            {
                get { return _system._startDelay; }
            }

            public MinMaxCurve startLifetime
            {
                get { return _system._startLifetime; }
            }

            public MinMaxGradient startColor
            {
                set { _system._startColor = value; }
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem _system;

            internal EmissionModule(ParticleSystem system)
            {
                _system = system;
            }

            public MinMaxCurve rateOverTime
            {
                set { _system._rateOverTime = value.constant; }
            }
        }

        /// <summary>
        /// A value that is a constant here.
        /// </summary>
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant)
            {
                this.constant = constant;
            }

            public float constant { get; set; }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        /// <summary>
        /// A gradient, with the way particles pick their colour from it.
        /// </summary>
        public struct MinMaxGradient
        {
            private readonly Gradient _gradient;

            public MinMaxGradient(Gradient gradient)
            {
                _gradient = gradient;
                mode = ParticleSystemGradientMode.Gradient;
            }

            public ParticleSystemGradientMode mode { get; set; }
        }
    }

    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }
}
