// Stand-in for the engine's ParticleSystem: play state and settings kept, no particles drawn.
using System;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1, Shape = 2 }

    public sealed class ParticleSystem : Component
    {
        bool m_Playing, m_Paused;
        float m_StartTime;

        public float duration { get; set; } = 5f;
        public bool loop { get; set; } = true;
        public bool playOnAwake { get; set; } = true;
        public float startDelay { get; set; }
        public float startLifetime { get; set; } = 5f;
        public float startSpeed { get; set; } = 5f;
        public float startSize { get; set; } = 1f;
        public float startRotation { get; set; }
        public Color startColor { get; set; } = Color.white;
        public float playbackSpeed { get; set; } = 1f;
        public float emissionRate { get; set; } = 10f;
        public int maxParticles { get; set; } = 1000;
        public ParticleSystemSimulationSpace simulationSpace { get; set; }
        public ParticleSystemScalingMode scalingMode { get; set; }
        /// <summary>
        /// Always 0 in this stub, because no particles exist; Unity returns the number of live
        /// particles.
        /// </summary>
        public int particleCount => 0;
        public float time { get => m_Playing ? Time.time - m_StartTime : 0f; set => m_StartTime = Time.time - value; }
        public bool isPlaying => m_Playing && !m_Paused && (loop || Time.time - m_StartTime < duration);
        public bool isStopped => !m_Playing || (!loop && Time.time - m_StartTime >= duration);
        public bool isPaused => m_Paused;
        public bool isEmitting => isPlaying;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            m_Playing = true; m_Paused = false; m_StartTime = Time.time;
            if (withChildren) ForChildren(p => p.Play(false));
        }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            m_Playing = false; m_Paused = false;
            if (withChildren) ForChildren(p => p.Stop(false, stopBehavior));
        }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { m_Paused = true; if (withChildren) ForChildren(p => p.Pause(false)); }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { if (withChildren) ForChildren(p => p.Clear(false)); }
        /// <summary>
        /// Simulate and Emit do nothing in this stub. Unity advances the simulation or spawns the
        /// requested particles.
        /// </summary>
        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true) { }
        public void Emit(int count) { }
        public bool IsAlive() => IsAlive(true);
        /// <summary>
        /// The withChildren argument is ignored and this only echoes isPlaying. Unity also reports
        /// true while any particles are still alive in the system, or in its children when
        /// withChildren is true.
        /// </summary>
        public bool IsAlive(bool withChildren) => isPlaying;

        void ForChildren(Action<ParticleSystem> action)
        {
            foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) if (p != this) action(p);
        }

        public struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }
            public float duration { get => m_System.duration; set => m_System.duration = value; }
            public bool loop { get => m_System.loop; set => m_System.loop = value; }
            public bool playOnAwake { get => m_System.playOnAwake; set => m_System.playOnAwake = value; }
            public float simulationSpeed { get => m_System.playbackSpeed; set => m_System.playbackSpeed = value; }
            public int maxParticles { get => m_System.maxParticles; set => m_System.maxParticles = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => m_System.simulationSpace; set => m_System.simulationSpace = value; }
            public ParticleSystemScalingMode scalingMode { get => m_System.scalingMode; set => m_System.scalingMode = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }
            /// <summary>
            /// This reads true only when emissionRate is above 0, and setting it to true does
            /// nothing. Unity keeps enabled as its own flag, separate from the rate.
            /// </summary>
            public bool enabled { get => m_System.emissionRate > 0f; set { if (!value) m_System.emissionRate = 0f; } }
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public float maxParticleSize { get; set; } = 0.5f;
    }
}
