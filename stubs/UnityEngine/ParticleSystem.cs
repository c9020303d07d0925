// Stand-in for UnityEngine.ParticleSystem: keeps its settings, play state and the particles emitted into it;
// particles move only when Simulate is called (nothing is drawn, nothing emits on its own).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        [Serializable]
        internal class Settings
        {
            public float duration = 5f;
            public bool loop = true;
            public bool playOnAwake = true;
            public int maxParticles = 1000;
            public ParticleSystemStopAction stopAction;
            public MinMaxCurve startSpeed = 5f, startLifetime = 5f, startSize = 1f;
            public Color startColor = Color.white;
            public bool emissionEnabled = true;
            public MinMaxCurve rateOverTime = 10f, rateOverDistance = 0f;
        }

        Settings _settings = new Settings();
        Particle[] _particles = new Particle[0];
        bool _playing, _emitting;

        public uint randomSeed { get; set; }
        public bool useAutoRandomSeed { get; set; } = true;
        public float time { get; set; }
        public float duration { get { return _settings.duration; } }
        public bool isPlaying { get { return _playing; } }
        public bool isEmitting { get { return _playing && _emitting; } }
        public bool isStopped { get { return !_playing && _particles.Length == 0; } }
        public int particleCount { get { return _particles.Length; } }
        public int maxParticles { get { return _settings.maxParticles; } set { _settings.maxParticles = value; } }
        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public bool enableEmission { get { return _settings.emissionEnabled; } set { _settings.emissionEnabled = value; } }
        public float emissionRate { get { return _settings.rateOverTime.constantMax; } set { _settings.rateOverTime = value; } }
        public float startSize { get { return _settings.startSize.constantMax; } set { _settings.startSize = value; } }
        public float startLifetime { get { return _settings.startLifetime.constantMax; } set { _settings.startLifetime = value; } }
        public float startSpeed { get { return _settings.startSpeed.constantMax; } set { _settings.startSpeed = value; } }

        // Like the engine, a system set to play on awake starts playing when its object first wakes.
        internal override void OnBecameActive()
        {
            bool first = !_awoken;
            base.OnBecameActive();
            if (first && _settings.playOnAwake) Play(false);
        }

        IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren) { foreach (var ps in Systems(withChildren)) { ps._playing = true; ps._emitting = true; } }

        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { foreach (var ps in Systems(withChildren)) { ps._emitting = false; ps._playing = ps._particles.Length > 0; } }

        /// <summary>
        /// Only this system is paused here. Unity's Pause() also pauses child systems by default.
        /// </summary>
        public void Pause() { _playing = false; }

        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { foreach (var ps in Systems(withChildren)) ps._particles = new Particle[0]; }

        /// <summary>
        /// Only this system is checked here. Unity's IsAlive() also counts child systems by
        /// default.
        /// </summary>
        public bool IsAlive() { return _playing || _particles.Length > 0; }

        // Emits count particles at the system's position, up to maxParticles.
        public void Emit(int count)
        {
            var list = new List<Particle>(_particles);
            // Each particle takes the top value of every start range and moves along the object's
            // forward axis. Unity picks values within the ranges and takes the direction from the
            // shape module.
            for (int i = 0; i < count && list.Count < _settings.maxParticles; i++)
            {
                list.Add(new Particle
                {
                    position = transform.position,
                    velocity = transform.forward * _settings.startSpeed.constantMax,
                    startLifetime = _settings.startLifetime.constantMax,
                    remainingLifetime = _settings.startLifetime.constantMax,
                    startSize = _settings.startSize.constantMax,
                    startColor = _settings.startColor,
                });
            }
            _particles = list.ToArray();
        }

        // Moves the live particles along their velocity for t seconds and drops those whose life has run out.
        public void Simulate(float t, bool withChildren = true, bool restart = true)
        {
            foreach (var ps in Systems(withChildren))
            {
                // With restart true, the default, every particle is cleared and none are emitted,
                // so the system ends empty. Unity instead re-runs the system from its start for t
                // seconds, emitting as it goes.
                if (restart) { ps._particles = new Particle[0]; ps.time = 0f; }
                var list = new List<Particle>();
                foreach (var p in ps._particles)
                {
                    var q = p;
                    q.position += q.velocity * t;
                    q.remainingLifetime -= t;
                    if (q.remainingLifetime > 0f) list.Add(q);
                }
                ps._particles = list.ToArray();
                ps.time += t;
            }
        }

        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, _particles.Length);
            Array.Copy(_particles, particles, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            _particles = new Particle[Math.Min(size, particles.Length)];
            Array.Copy(particles, _particles, _particles.Length);
        }

        public struct Particle
        {
            public Vector3 position;
            public Vector3 velocity;
            public float remainingLifetime;
            public float startLifetime;
            public float startSize;
            public Color32 startColor;
        }

        [Serializable]
        public struct MinMaxCurve
        {
            public float constantMin;
            public float constantMax;

            public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }

            public float constant { get { return constantMax; } set { constantMin = constantMax = value; } }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MainModule
        {
            readonly ParticleSystem _ps;
            internal MainModule(ParticleSystem ps) { _ps = ps; }
            Settings S { get { return _ps._settings; } }

            public float duration { get { return S.duration; } set { S.duration = value; } }
            public bool loop { get { return S.loop; } set { S.loop = value; } }
            public bool playOnAwake { get { return S.playOnAwake; } set { S.playOnAwake = value; } }
            public int maxParticles { get { return S.maxParticles; } set { S.maxParticles = value; } }
            public ParticleSystemStopAction stopAction { get { return S.stopAction; } set { S.stopAction = value; } }
            public MinMaxCurve startSpeed { get { return S.startSpeed; } set { S.startSpeed = value; } }
            public float startSpeedMultiplier { get { return S.startSpeed.constantMax; } set { S.startSpeed = Scaled(S.startSpeed, value); } }
            public MinMaxCurve startLifetime { get { return S.startLifetime; } set { S.startLifetime = value; } }
            public float startLifetimeMultiplier { get { return S.startLifetime.constantMax; } set { S.startLifetime = Scaled(S.startLifetime, value); } }
            public MinMaxCurve startSize { get { return S.startSize; } set { S.startSize = value; } }
            public float startSizeMultiplier { get { return S.startSize.constantMax; } set { S.startSize = Scaled(S.startSize, value); } }
            public Color startColor { get { return S.startColor; } set { S.startColor = value; } }

            // Setting a multiplier rescales the range so that its top equals the value.
            internal static MinMaxCurve Scaled(MinMaxCurve c, float top)
            {
                float k = c.constantMax != 0f ? top / c.constantMax : 0f;
                return c.constantMax != 0f ? new MinMaxCurve(c.constantMin * k, top) : new MinMaxCurve(top);
            }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem _ps;
            internal EmissionModule(ParticleSystem ps) { _ps = ps; }
            Settings S { get { return _ps._settings; } }

            public bool enabled { get { return S.emissionEnabled; } set { S.emissionEnabled = value; } }
            public MinMaxCurve rate { get { return S.rateOverTime; } set { S.rateOverTime = value; } }
            public MinMaxCurve rateOverTime { get { return S.rateOverTime; } set { S.rateOverTime = value; } }
            public float rateOverTimeMultiplier { get { return S.rateOverTime.constantMax; } set { S.rateOverTime = MainModule.Scaled(S.rateOverTime, value); } }
            public MinMaxCurve rateOverDistance { get { return S.rateOverDistance; } set { S.rateOverDistance = value; } }
            public float rateOverDistanceMultiplier { get { return S.rateOverDistance.constantMax; } set { S.rateOverDistance = MainModule.Scaled(S.rateOverDistance, value); } }
        }
    }
}
