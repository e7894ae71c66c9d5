// Stand-in for Unity's Timeline and Playables (UnityEngine.Timeline, UnityEngine.Playables): a director plays a timeline asset's time over
// game time with its wrap mode and evaluates its output tracks each frame: an activation track sets its bound object active while one of
// its clips plays; any other track's mixer gets ProcessFrame with the bound object and one input per clip, weighted 1 while that clip
// plays, else 0 (no blending). A timeline asset is a data file: its tracks (by type and name), their clips (start, duration, the clip's
// asset inline) and an optional fixed duration.
using System;
using System.Collections.Generic;
using System.Linq;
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
        // The graph while playing: each output track with its mixer (none for an activation track).
        private List<(TrackAsset track, Playable mixer)> graph;
        public PlayableAsset playableAsset { get; set; }
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.Hold;
        public double time { get; set; }
        public PlayState state { get; private set; } = PlayState.Paused;

        public void SetGenericBinding(Object key, Object value) { if (!(key is null)) bindings[key] = value; }

        /// <summary>Builds the graph (a mixer per track with a clip playable per input) and plays from the current time.</summary>
        public void Play()
        {
            if (!(playableAsset is TimelineAsset timeline)) return;
            if (graph == null)
            {
                graph = new List<(TrackAsset, Playable)>();
                foreach (TrackAsset track in timeline.GetOutputTracks())
                {
                    if (track is ActivationTrack) { graph.Add((track, default)); continue; }
                    Playable mixer = track.CreateTrackMixer(default, gameObject, track.clips.Count);
                    for (int i = 0; i < track.clips.Count; i++)
                        mixer.node.inputs[i] = track.clips[i].asset != null ? track.clips[i].asset.CreatePlayable(default, gameObject).node : new PlayableNode(null, 0);
                    graph.Add((track, mixer));
                }
            }
            state = PlayState.Playing;
        }

        /// <summary>Tears the graph down (OnGraphStop on each mixer); the time goes back to 0.</summary>
        public void Stop()
        {
            if (graph != null)
                foreach ((TrackAsset _, Playable mixer) in graph)
                    (mixer.node?.behaviour as PlayableBehaviour)?.OnGraphStop(mixer);
            graph = null;
            state = PlayState.Paused;
            time = 0d;
        }

        /// <summary>Game time moves the playhead; at the end it wraps (Loop), stays (Hold) or stops (None); then the tracks are evaluated.</summary>
        private void Update()
        {
            if (state != PlayState.Playing) return;
            double length = playableAsset.Length;
            time += Time.deltaTime;
            if (time >= length)
            {
                switch (extrapolationMode)
                {
                    case DirectorWrapMode.Loop: time = length > 0d ? time % length : 0d; break;
                    case DirectorWrapMode.Hold: time = length; break;
                    default: Stop(); return;
                }
            }
            foreach ((TrackAsset track, Playable mixer) in graph)
            {
                bindings.TryGetValue(track, out Object bound);
                if (track is ActivationTrack)
                {
                    bool active = track.clips.Any(c => c.IsPlayingAt(time));
                    if (bound is GameObject go && go.activeSelf != active) go.SetActive(active);
                    continue;
                }
                for (int i = 0; i < track.clips.Count; i++) mixer.node.weights[i] = track.clips[i].IsPlayingAt(time) ? 1f : 0f;
                (mixer.node.behaviour as PlayableBehaviour)?.ProcessFrame(mixer, default, bound);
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

    /// <summary>A clip on a track: from start for duration seconds, playing its asset (none on an activation track).</summary>
    public sealed class TimelineClip
    {
        private float start, duration;
        internal PlayableAsset asset;
        internal double end => start + duration;
        internal bool IsPlayingAt(double time) => time >= start && time < end;
    }

    /// <summary>A track is played through its mixer; the track asset itself makes no playable.</summary>
    public abstract class TrackAsset : PlayableAsset
    {
        internal List<TimelineClip> clips = new List<TimelineClip>();
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => default;
        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) => new Playable(new PlayableNode(null, inputCount));
    }
    public class ActivationTrack : TrackAsset { }

    public class TimelineAsset : PlayableAsset
    {
        private List<TrackAsset> tracks = new List<TrackAsset>();
        // Above 0: the timeline's length (Unity's fixed-length duration mode); else it ends with its last clip.
        private float fixedDuration;

        internal override double Length => fixedDuration > 0f ? fixedDuration : tracks.SelectMany(t => t.clips).Select(c => c.end).DefaultIfEmpty(0d).Max();

        /// <summary>The root of the graph: one input per output track.</summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => new Playable(new PlayableNode(null, tracks.Count));

        public IEnumerable<TrackAsset> GetOutputTracks() => tracks.ToArray();
    }
}
