// Stand-in for Unity's Timeline and Playables (UnityEngine.Timeline, UnityEngine.Playables): a director that plays a timeline asset's
// time over game time with its wrap mode, and keeps the track bindings; playables are nodes holding a behaviour and their inputs.
// Tracks hold no clips yet: nothing is evaluated.
using System;
using System.Collections.Generic;
using UnityEngine.Timeline;

namespace UnityEngine.Playables
{
    public enum PlayState { Paused = 0, Playing = 1 }
    public enum DirectorWrapMode { Hold = 0, Loop = 1, None = 2 }

    /// <summary>A handle to the graph a director builds; playables are created in it.</summary>
    public struct PlayableGraph { }

    /// <summary>Not a Unity API: a node of the graph, its behaviour (null for a plain playable) and its inputs with their weights.</summary>
    internal sealed class PlayableNode
    {
        internal readonly object behaviour;
        internal readonly PlayableNode[] inputs;
        internal readonly float[] weights;
        internal PlayableNode(object behaviour, int inputCount) { this.behaviour = behaviour; inputs = new PlayableNode[inputCount]; weights = new float[inputCount]; }
    }

    public struct Playable
    {
        internal readonly PlayableNode node;
        internal Playable(PlayableNode node) { this.node = node; }
        public int GetInputCount() => node?.inputs.Length ?? 0;
        public float GetInputWeight(int inputIndex) => node.weights[inputIndex];
        public Playable GetInput(int inputIndex) => new Playable(node.inputs[inputIndex]);
    }

    /// <summary>What the graph passes with each evaluation.</summary>
    public struct FrameData { }

    public abstract class PlayableBehaviour
    {
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
        public virtual void OnGraphStop(Playable playable) { }
    }

    public struct ScriptPlayable<T> where T : PlayableBehaviour, new()
    {
        private readonly PlayableNode node;
        private ScriptPlayable(PlayableNode node) { this.node = node; }
        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0) => new ScriptPlayable<T>(new PlayableNode(new T(), inputCount));
        public T GetBehaviour() => node?.behaviour as T;
        public static implicit operator Playable(ScriptPlayable<T> playable) => new Playable(playable.node);
        public static explicit operator ScriptPlayable<T>(Playable playable) => new ScriptPlayable<T>(playable.node);
    }

    public abstract class PlayableAsset : ScriptableObject
    {
        internal virtual double Length => 0d;
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }

    public class PlayableDirector : Behaviour
    {
        internal readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
        public PlayableAsset playableAsset { get; set; }
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.Hold;
        public double time { get; set; }
        public PlayState state { get; private set; } = PlayState.Paused;

        public void SetGenericBinding(Object key, Object value) { if (!(key is null)) bindings[key] = value; }
        public void Play() { if (playableAsset != null) state = PlayState.Playing; }
        public void Stop() { state = PlayState.Paused; time = 0d; }

        /// <summary>Game time moves the playhead; at the end it wraps (Loop), stays (Hold) or stops (None).</summary>
        private void Update()
        {
            if (state != PlayState.Playing) return;
            if (playableAsset == null) { Stop(); return; }
            double length = playableAsset.Length;
            time += Time.deltaTime;
            if (time < length) return;
            switch (extrapolationMode)
            {
                case DirectorWrapMode.Loop: time = length > 0d ? time % length : 0d; break;
                case DirectorWrapMode.Hold: time = length; break;
                default: Stop(); break;
            }
        }
    }
}

namespace UnityEngine.Timeline
{
    using UnityEngine.Playables;

    [AttributeUsage(AttributeTargets.Class)] public class TrackColorAttribute : Attribute { public TrackColorAttribute(float r, float g, float b) { } }
    [AttributeUsage(AttributeTargets.Class)] public class TrackBindingTypeAttribute : Attribute { public readonly Type type; public TrackBindingTypeAttribute(Type type) { this.type = type; } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class TrackClipTypeAttribute : Attribute { public readonly Type inspectedType; public TrackClipTypeAttribute(Type clipClass) { inspectedType = clipClass; } }

    /// <summary>A track is played through its mixer; the track asset itself makes no playable.</summary>
    public abstract class TrackAsset : PlayableAsset
    {
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => default;
        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) => new Playable(new PlayableNode(null, inputCount));
    }
    public class ActivationTrack : TrackAsset { }

    public class TimelineAsset : PlayableAsset
    {
        private readonly List<TrackAsset> tracks = new List<TrackAsset>();

        /// <summary>The root of the graph: one input per output track.</summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => new Playable(new PlayableNode(null, tracks.Count));

        public IEnumerable<TrackAsset> GetOutputTracks() => tracks.ToArray();

        /// <summary>Adds a track at the root of the timeline.</summary>
        public T CreateTrack<T>(string trackName) where T : TrackAsset, new()
        {
            var t = CreateInstance<T>();
            t.name = trackName;
            tracks.Add(t);
            return t;
        }
    }
}
