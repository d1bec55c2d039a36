// Stand-in for Unity's Playables and Timeline: a graph that a caller builds, connects and steps.
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine
{
    // No director here resolves exposed names, so a reference is its default value.
    [Serializable]
    public struct ExposedReference<T> where T : Object
    {
        public Object defaultValue;

        public T Resolve(object resolver) => defaultValue as T;
    }
}

namespace UnityEngine.Playables
{
    public abstract class PlayableAsset : ScriptableObject
    {
        /// <summary>
        /// Abstract in Unity; here a subclass that does not override gets an empty playable with no
        /// inputs.
        /// </summary>
        public virtual Playable CreatePlayable(PlayableGraph graph, GameObject owner) => Playable.Create(graph);
    }

    public struct FrameData { }

    public class PlayableBehaviour
    {
        public virtual void OnGraphStart(Playable playable) { }
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }

        internal PlayableBehaviour CloneBehaviour() => (PlayableBehaviour)MemberwiseClone();
    }

    public class Playable
    {
        PlayableGraph graph;
        Playable[] inputs;
        internal double time;
        internal Playable output;
        internal PlayableBehaviour behaviour;

        public static Playable Create(PlayableGraph graph, int inputCount = 0) => graph.Add(new Playable(), inputCount);

        internal void Init(PlayableGraph g, int inputCount)
        {
            graph = g;
            inputs = new Playable[inputCount];
        }

        public PlayableGraph GetGraph() => graph;
        public int GetInputCount() => inputs.Length;
        /// <summary>
        /// An unconnected port gives null here, while Unity, whose Playable is a struct, gives
        /// Playable.Null.
        /// </summary>
        public Playable GetInput(int inputIndex) => inputs[inputIndex];
        public double GetTime() => time;

        internal bool ConnectInput(int port, Playable source)
        {
            if (port < 0 || port >= inputs.Length || inputs[port] != null || source.output != null)
                return false;
            inputs[port] = source;
            source.output = this;
            return true;
        }
    }

    public class ScriptPlayable<T> : Playable where T : PlayableBehaviour, new()
    {
        public static new ScriptPlayable<T> Create(PlayableGraph graph, int inputCount) => Create(graph, null, inputCount);

        // The template is copied, as Unity clones it.
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            var p = graph.Add(new ScriptPlayable<T>(), inputCount);
            p.behaviour = template != null ? template.CloneBehaviour() : new T();
            return p;
        }

        public T GetBehaviour() => (T)behaviour;
    }

    // An output processes every playable in its source's tree; it has no user data to pass as playerData.
    public class ScriptPlayableOutput
    {
        Playable source;

        /// <summary>
        /// The name is ignored here; Unity gives the output that name.
        /// </summary>
        public static ScriptPlayableOutput Create(PlayableGraph graph, string name)
        {
            var o = new ScriptPlayableOutput();
            graph.outputs.Add(o);
            return o;
        }

        public void SetSourcePlayable(Playable value) => source = value;

        internal void Process() => Process(source);

        static void Process(Playable p)
        {
            if (p == null)
                return;
            p.behaviour?.ProcessFrame(p, default, null);
            for (int i = 0; i < p.GetInputCount(); i++)
                Process(p.GetInput(i));
        }
    }

    public class PlayableGraph
    {
        readonly List<Playable> playables = new List<Playable>();
        internal readonly List<ScriptPlayableOutput> outputs = new List<ScriptPlayableOutput>();
        bool started;

        public static PlayableGraph Create() => new PlayableGraph();

        internal P Add<P>(P p, int inputCount) where P : Playable
        {
            p.Init(this, inputCount);
            playables.Add(p);
            return p;
        }

        public bool Connect(Playable source, int sourceOutputPort, Playable destination, int destinationInputPort) =>
            destination.ConnectInput(destinationInputPort, source);

        // Root playables are those whose output is connected to nothing, in creation order.
        public Playable GetRootPlayable(int index) => playables.FindAll(p => p.output == null)[index];

        // In Unity the director is the resolver; there is none here.
        public object GetResolver() => null;

        // The first call starts the graph (OnGraphStart on each behaviour); each call advances
        // every playable's time by deltaTime, then processes each output's tree.
        public void Evaluate(float deltaTime)
        {
            if (!started)
            {
                started = true;
                foreach (var p in playables.ToArray())
                    p.behaviour?.OnGraphStart(p);
            }
            foreach (var p in playables)
                p.time += deltaTime;
            foreach (var o in outputs)
                o.Process();
        }
    }
}

namespace UnityEngine.Timeline
{
    public enum ClipCaps { None }

    public interface ITimelineClipAsset
    {
        ClipCaps clipCaps { get; }
    }

    public class TimelineClip
    {
        public double start { get; set; }
        public string displayName { get; set; }
        public Object asset { get; set; }
    }

    // Editor hints; nothing reads them here.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute
    {
        public TrackClipTypeAttribute(Type clipClass) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackColorAttribute : Attribute
    {
        public TrackColorAttribute(float r, float g, float b) { }
    }

    public abstract class TrackAsset : PlayableAsset
    {
        readonly List<TimelineClip> clips = new List<TimelineClip>();

        public IEnumerable<TimelineClip> GetClips() => clips;

        public TimelineClip CreateClip<T>() where T : PlayableAsset, new()
        {
            var clip = new TimelineClip { asset = new T(), displayName = typeof(T).Name };
            clips.Add(clip);
            return clip;
        }

        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) => Playable.Create(graph, inputCount);
    }
}
