// Stand-in for the Unity engine's ParticleSystem: nothing is emitted or drawn; the play state and the main module's duration are kept as data.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        private bool playing;
        private float duration = 5f; // Unity's default for a new system

        /// <summary>A handle onto this system, as Unity's: a copy of the struct still writes through to the system.</summary>
        public MainModule main => new MainModule(this);

        public void Play() => playing = true;
        public void Stop() => playing = false;

        public struct MainModule
        {
            private readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }

            /// <summary>As Unity: a change while the system plays is refused with an error.</summary>
            public float duration
            {
                get => system.duration;
                set
                {
                    if (system.playing)
                    {
                        Debug.LogError("Setting the duration while system is still playing is not supported. Please wait until the system has stopped and all particles have expired or call Stop with ParticleSystemStopBehavior.StopEmittingAndClear to stop the system and clear all particles.");
                        return;
                    }
                    system.duration = value;
                }
            }
        }
    }
}
