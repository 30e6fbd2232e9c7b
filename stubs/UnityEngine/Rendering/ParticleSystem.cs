// Stand-in for UnityEngine.ParticleSystem and its modules: the settings read back are kept, no particle is simulated or drawn.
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

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public EmissionModule emission
        {
            get { return new EmissionModule(); }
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
                set { }
            }
        }

        public struct EmissionModule
        {
            public MinMaxCurve rateOverTime
            {
                set { }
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
            public MinMaxGradient(Gradient gradient)
            {
                mode = ParticleSystemGradientMode.Gradient;
            }

            public ParticleSystemGradientMode mode { get; set; }
        }
    }

    public enum ParticleSystemGradientMode { Gradient = 1, RandomColor = 4 }
}
