// Stand-in for the Unity engine's AudioSource: no sound is output; play state, position, pitch, volume and one-shots are
// kept as data and advance with the frames, so what plays can be read. Also holds the stand-ins for CanvasGroup, the video
// player (VideoClip, VideoPlayer: play state only) and UnityEvent.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        /// <summary>Stand-in: a one-shot that is still sounding.</summary>
        public sealed class OneShot { public AudioClip clip; public float pitch; public float volume; public float remaining; }

        private AudioClip _clip;
        private float _time;
        private bool _paused;
        private bool _resumePlaying;
        public readonly List<OneShot> oneShots = new List<OneShot>();
        public bool loop;
        public float pitch = 1f;
        public float volume = 1f;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        public bool isPlaying { get; private set; }

        static AudioSource() { Engine.AfterLateUpdate += AdvanceAll; }

        public AudioClip clip { get => _clip; set { _clip = value; _time = 0f; } }

        public float time
        {
            get => _time;
            set { if (_clip != null) _time = Mathf.Clamp(value, 0f, _clip.length); }
        }

        public void Play()
        {
            if (_clip == null) return;
            if (isPlaying) _time = 0f;
            isPlaying = true; _paused = false;
        }
        public void Stop() { isPlaying = false; _paused = false; _time = 0f; oneShots.Clear(); }
        public void Pause() { if (isPlaying || oneShots.Count > 0) { _paused = true; _resumePlaying = isPlaying; isPlaying = false; } }
        public void UnPause() { if (_paused) { _paused = false; isPlaying = _resumePlaying; } }
        public void PlayOneShot(AudioClip c) => PlayOneShot(c, 1f);
        public void PlayOneShot(AudioClip c, float volumeScale)
        {
            if (c == null) return;
            oneShots.Add(new OneShot { clip = c, pitch = pitch, volume = volume * volumeScale, remaining = c.length });
        }

        private static void AdvanceAll()
        {
            foreach (AudioSource s in Engine.allObjects.OfType<AudioSource>().ToList())
            {
                if (s._paused) continue;
                float dt = Time.unscaledDeltaTime;
                s.oneShots.RemoveAll(o => (o.remaining -= dt * Mathf.Abs(o.pitch)) <= 0f);
                if (!s.isPlaying || s._clip == null) continue;
                // Mathf.Abs makes a negative pitch move time forward at the same speed as a
                // positive one, whereas Unity plays the clip backward when pitch is negative.
                s._time += dt * Mathf.Abs(s.pitch);
                if (s._time < s._clip.length) continue;
                if (s.loop && s._clip.length > 0f) s._time %= s._clip.length;
                else { s.isPlaying = false; s._time = 0f; }
            }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.Video
{
    /// <summary>Stand-in: plays nothing; keeps the play state.</summary>
    public sealed class VideoClip : Object { }

    public sealed class VideoPlayer : Behaviour
    {
        public RenderTexture targetTexture;
        public VideoClip clip;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
    }
}

namespace UnityEngine.Events
{
    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction a) => listeners.Add(a);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke() { foreach (UnityAction a in listeners.ToList()) a(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> a) => listeners.Add(a);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T0 arg) { foreach (UnityAction<T0> a in listeners.ToList()) a(arg); }
    }

    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
}
