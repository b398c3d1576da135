// Stand-in for Unity's UnityEngine.ParticleSystem: a data holder that remembers whether it plays and its module settings; no particles are simulated.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        /// <summary>A constant curve; Unity's also holds curves and random ranges.</summary>
        public struct MinMaxCurve
        {
            public float constant;

            public MinMaxCurve(float constant) { this.constant = constant; }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        /// <summary>As in Unity, a struct whose properties read and write through to its system.</summary>
        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) { this.system = system; }

            public float duration { get { return system.duration; } set { system.duration = value; } }
            public MinMaxCurve startLifetime { get { return system.startLifetime; } set { system.startLifetime = value; } }
            public MinMaxCurve startSize { get { return system.startSize; } set { system.startSize = value; } }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem system;

            internal ShapeModule(ParticleSystem system) { this.system = system; }

            public float radius { get { return system.shapeRadius; } set { system.shapeRadius = value; } }
        }

        // The settings, with Unity's defaults; the modules are views of these fields.
        public float duration = 5f;
        public MinMaxCurve startLifetime = 5f;
        public MinMaxCurve startSize = 1f;
        public float shapeRadius = 1f;

        public bool isPlaying { get; private set; }

        /// <summary>Stopped until played; no particles outlive Stop here.</summary>
        public bool isStopped { get { return !isPlaying; } }

        public MainModule main { get { return new MainModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }

        /// <summary>Child systems are not walked: each system is played or stopped on its own.</summary>
        public void Play() { Play(true); }
        public void Play(bool withChildren) { isPlaying = true; }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { isPlaying = false; }
    }
}
