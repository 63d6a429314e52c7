// Stand-in for Unity's ParticleSystem, written for this project: it keeps its state and draws/plays/simulates nothing.
// It counts emitted particles until their lifetime runs out on Time; none move or draw.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }

    public class ParticleSystemRenderer : Renderer { }

    /// <summary>A particle system: play state, modules' settings and the count of live particles.</summary>
    public class ParticleSystem : Component
    {
        readonly List<float> _deaths = new List<float>();
        bool _playing, _paused;
        float _playStart;

        internal float duration = 5f, startLifetimeMultiplier = 1f, simulationSpeed = 1f;
        internal bool loop = true;
        internal int maxParticles = 1000;
        internal MinMaxCurve startLifetime = 5f, startSize = 1f;
        internal MinMaxGradient startColor = Color.white;

        public MainModule main { get { return new MainModule(this); } }

        public int particleCount
        {
            get
            {
                _deaths.RemoveAll(d => d <= Time.time);
                return _deaths.Count;
            }
        }

        /// <summary>Runs the action on this system and, when asked, on those of the children.</summary>
        void ForAll(bool withChildren, Action<ParticleSystem> action)
        {
            if (!withChildren) { action(this); return; }
            foreach (var ps in GetComponentsInChildren<ParticleSystem>()) action(ps);
        }

        public void Play(bool withChildren = true)
        {
            ForAll(withChildren, ps =>
            {
                if (!ps._paused) ps._playStart = Time.time;
                ps._playing = true;
                ps._paused = false;
            });
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            ForAll(withChildren, ps =>
            {
                ps._playing = false;
                ps._paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps._deaths.Clear();
            });
        }
        public void Clear(bool withChildren = true) { ForAll(withChildren, ps => ps._deaths.Clear()); }

        public void Emit(int count) { Emit(count, startLifetime.constant * startLifetimeMultiplier); }

        /// <summary>Emits with the given overrides; a lifetime set in the parameters replaces the system's.</summary>
        public void Emit(EmitParams emitParams, int count)
        {
            Emit(count, emitParams.startLifetime > 0f ? emitParams.startLifetime : startLifetime.constant * startLifetimeMultiplier);
        }

        void Emit(int count, float lifetime)
        {
            for (int i = 0; i < count && particleCount < maxParticles; i++) _deaths.Add(Time.time + lifetime);
        }

        /// <summary>A constant or a range (curves are not evaluated here).</summary>
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constant, constantMin, constantMax, curveMultiplier;
            public MinMaxCurve(float constant) : this() { this.constant = constant; constantMin = constantMax = constant; curveMultiplier = 1f; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; constant = max; curveMultiplier = 1f; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        /// <summary>A colour (gradients are not evaluated here).</summary>
        public struct MinMaxGradient
        {
            public Color color, colorMin, colorMax;
            public MinMaxGradient(Color color) { this.color = colorMin = colorMax = color; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        /// <summary>The main settings; each property writes through to the system.</summary>
        public struct MainModule
        {
            readonly ParticleSystem _ps;
            internal MainModule(ParticleSystem ps) { _ps = ps; }

            public float duration { get { return _ps.duration; } set { _ps.duration = value; } }
            public bool loop { get { return _ps.loop; } set { _ps.loop = value; } }
            public MinMaxCurve startLifetime { get { return _ps.startLifetime; } set { _ps.startLifetime = value; } }
            public float startLifetimeMultiplier { get { return _ps.startLifetimeMultiplier; } set { _ps.startLifetimeMultiplier = value; } }
            public MinMaxCurve startSize { get { return _ps.startSize; } set { _ps.startSize = value; } }
            public MinMaxGradient startColor { get { return _ps.startColor; } set { _ps.startColor = value; } }
            public float simulationSpeed { get { return _ps.simulationSpeed; } set { _ps.simulationSpeed = value; } }
        }

        /// <summary>Overrides for particles emitted by Emit(EmitParams, count).</summary>
        public struct EmitParams
        {
            public Vector3 position;
            public Vector3 velocity;
            public Color startColor;
            public float startSize;
            public float startLifetime;
        }
    }
}
