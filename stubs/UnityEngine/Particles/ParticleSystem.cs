// Stand-in for Unity's ParticleSystem: emits nothing visible, but "plays" on the frame clock for its duration (or until stopped when looping), its particles living startLifetime longer; modules hold what is set.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemGradientMode { Color, Gradient }

    public sealed class ParticleSystem : Component
    {
        /// <summary>
        /// This curve has no public mode, constant or curve properties in this stub, unlike Unity's
        /// MinMaxCurve; only a float can set it.
        /// </summary>
        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] ParticleSystemCurveMode m_Mode;
            [SerializeField] float m_ConstantMin;
            [SerializeField] float m_ConstantMax;
            [SerializeField] AnimationCurve m_CurveMax;

            public MinMaxCurve(float constant) { m_Mode = ParticleSystemCurveMode.Constant; m_ConstantMin = m_ConstantMax = constant; m_CurveMax = null; }
            // The largest value the curve gives, used for lifetimes.
            internal float Max => m_Mode switch
            {
                ParticleSystemCurveMode.TwoConstants => Math.Max(m_ConstantMin, m_ConstantMax),
                ParticleSystemCurveMode.Curve or ParticleSystemCurveMode.TwoCurves when m_CurveMax != null && m_CurveMax.length > 0 => m_CurveMax.keys.Max(k => k.value) * m_ConstantMax,
                _ => m_ConstantMax,
            };
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        /// <summary>
        /// Only the gradient can be read back in this stub; Unity's MinMaxGradient also exposes
        /// color, mode and the min values.
        /// </summary>
        [Serializable]
        public struct MinMaxGradient
        {
            [SerializeField] ParticleSystemGradientMode m_Mode;
            [SerializeField] Gradient m_GradientMax;
            [SerializeField] Color m_ColorMax;

            public MinMaxGradient(Color color) : this() { m_Mode = ParticleSystemGradientMode.Color; m_ColorMax = color; }
            public MinMaxGradient(Gradient gradient) : this() { m_Mode = ParticleSystemGradientMode.Gradient; m_GradientMax = gradient; }
            public Gradient gradient { get => m_GradientMax; set => m_GradientMax = value; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        // Modules are views on the system, as in Unity: setting a value on a copy sets it on the system.
        public struct MainModule
        {
            /// <summary>
            /// This module exposes only four settings in this stub; duration, loop, simulationSpeed
            /// and useUnscaledTime live in fields but can't be set through it, unlike Unity's
            /// MainModule.
            /// </summary>
            readonly ParticleSystem m_ps;
            internal MainModule(ParticleSystem ps) => m_ps = ps;
            public bool playOnAwake { get => m_ps.m_playOnAwake; set => m_ps.m_playOnAwake = value; }
            public MinMaxCurve startLifetime { get => m_ps.m_startLifetime; set => m_ps.m_startLifetime = value; }
            public MinMaxGradient startColor { get => m_ps.m_startColor; set => m_ps.m_startColor = value; }
            public int maxParticles { get => m_ps.m_maxParticles; set => m_ps.m_maxParticles = Math.Max(0, value); }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem m_ps;
            internal ColorOverLifetimeModule(ParticleSystem ps) => m_ps = ps;
            public bool enabled { get => m_ps.m_colorOverLifetimeEnabled; set => m_ps.m_colorOverLifetimeEnabled = value; }
            public MinMaxGradient color { get => m_ps.m_colorOverLifetime; set => m_ps.m_colorOverLifetime = value; }
        }

        public struct SubEmittersModule
        {
            readonly ParticleSystem m_ps;
            internal SubEmittersModule(ParticleSystem ps) => m_ps = ps;
            public bool enabled { get => m_ps.m_subEmittersEnabled; set => m_ps.m_subEmittersEnabled = value; }
        }

        [SerializeField] float m_duration = 5f;
        [SerializeField] bool m_looping = true;
        [SerializeField] bool m_playOnAwake = true;
        [SerializeField] MinMaxCurve m_startLifetime = 5f;
        [SerializeField] MinMaxGradient m_startColor = Color.white;
        [SerializeField] int m_maxParticles = 1000;
        [SerializeField] float m_simulationSpeed = 1f;
        [SerializeField] bool m_useUnscaledTime;
        [SerializeField] bool m_colorOverLifetimeEnabled;
        [SerializeField] MinMaxGradient m_colorOverLifetime = Color.white;
        [SerializeField] bool m_subEmittersEnabled;

        public MainModule main => new MainModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public SubEmittersModule subEmitters => new SubEmittersModule(this);
        public bool loop { get => m_looping; set => m_looping = value; }

        // Play state on the frame clock. It lives in one object, so an instantiated copy starts afresh.
        sealed class Run
        {
            public ParticleSystem owner;
            public bool started, stopped, paused, cleared;
            public float anchorElapsed, anchorClock, stopElapsed;
        }

        Run m_run;
        Run R
        {
            get
            {
                if (m_run != null && ReferenceEquals(m_run.owner, this)) return m_run;
                m_run = new Run { owner = this };
                // Play On Awake: a system on an active object is playing from the first time it is looked at.
                if (m_playOnAwake && gameObject != null && gameObject.activeInHierarchy) Begin(m_run, 0f);
                return m_run;
            }
        }

        float Clock => m_useUnscaledTime ? Time.unscaledTime : Time.time;
        float Elapsed { get { var r = R; return r.paused || !r.started ? r.anchorElapsed : r.anchorElapsed + (Clock - r.anchorClock) * m_simulationSpeed; } }
        void Anchor(Run r, float elapsed) { r.anchorElapsed = elapsed; r.anchorClock = Clock; }
        void Begin(Run r, float elapsed) { r.started = true; r.stopped = r.paused = r.cleared = false; Anchor(r, elapsed); }

        float EmitEnd => R.stopped ? R.stopElapsed : m_looping ? float.PositiveInfinity : m_duration;
        float Lifetime => Math.Max(0, m_startLifetime.Max);

        bool Alive { get { var r = R; return r.started && !r.cleared && Elapsed < EmitEnd + Lifetime; } }

        public bool isPlaying { get { var r = R; return r.started && !r.stopped && !r.paused && Alive; } }

        const float EmissionRate = 10f;

        // An estimate of the living particles: Unity's default 10 per second over the lifetime, capped by maxParticles.
        public int particleCount
        {
            get
            {
                if (!Alive) return 0;
                float e = Elapsed, end = EmitEnd;
                float span = Math.Min(Math.Min(e, end), Lifetime) - Math.Max(0, e - end);
                int n = (int)Math.Ceiling(EmissionRate * Math.Max(0, span));
                return Math.Min(m_maxParticles, Math.Max(1, n));
            }
        }

        ParticleSystem[] Children => GetComponentsInChildren<ParticleSystem>(true).Where(p => p != this).ToArray();

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            var r = R;
            if (r.paused && r.started) { r.paused = false; r.stopped = false; Anchor(r, r.anchorElapsed); }
            else if (!isPlaying) Begin(r, 0f);
            if (withChildren) foreach (var c in Children) c.Play(false);
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            var r = R;
            if (r.started && !r.stopped)
            {
                float e = Elapsed;
                r.stopped = true;
                r.stopElapsed = Math.Min(e, EmitEndIfRunning);
                if (r.paused) { r.paused = false; Anchor(r, e); }
            }
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) r.cleared = true;
            if (withChildren) foreach (var c in Children) c.Stop(false, stopBehavior);
        }
        float EmitEndIfRunning => m_looping ? float.PositiveInfinity : m_duration;

        public void Pause() => Pause(true);
        public void Pause(bool withChildren)
        {
            var r = R;
            if (r.started && !r.paused) { Anchor(r, Elapsed); r.paused = true; }
            if (withChildren) foreach (var c in Children) c.Pause(false);
        }

        // As in Unity, simulating leaves the system paused at the simulated time.
        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true)
        {
            // fixedTimeStep is only passed on to children here and the time is applied in one
            // jump, unlike Unity, which steps by the fixed delta time when it is true.
            var r = R;
            float e = restart || !r.started ? t : Elapsed + t;
            if (restart || !r.started) r.stopped = r.cleared = false;
            r.started = true;
            Anchor(r, e);
            r.paused = true;
            if (withChildren) foreach (var c in Children) c.Simulate(t, false, restart, fixedTimeStep);
        }
    }

    /// <summary>
    /// This renderer adds no members of its own in this stub, unlike Unity's, which has render
    /// mode, mesh and sorting settings.
    /// </summary>
    public sealed class ParticleSystemRenderer : Renderer { }
}
