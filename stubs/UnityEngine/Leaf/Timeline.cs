// Stand-in for Unity's Playables and Timeline: a graph that a caller builds, connects and steps.
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine
{
    public interface IExposedPropertyTable
    {
        Object GetReferenceValue(string id, out bool idValid);
    }

    [Serializable]
    public struct ExposedReference<T> where T : Object
    {
        public string exposedName;
        public Object defaultValue;

        // The resolver's object for exposedName if it has one, else defaultValue.
        public T Resolve(IExposedPropertyTable resolver)
        {
            if (resolver != null)
            {
                Object value = resolver.GetReferenceValue(exposedName, out bool valid);
                if (valid)
                    return value as T;
            }
            return defaultValue as T;
        }
    }
}

namespace UnityEngine.Playables
{
    public abstract class PlayableAsset : ScriptableObject
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }

    public struct FrameData
    {
        public float deltaTime { get; internal set; }
    }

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
        float[] weights;
        double time;
        internal Playable output;
        internal PlayableBehaviour behaviour;

        public static Playable Create(PlayableGraph graph, int inputCount = 0) => graph.Add(new Playable(), inputCount);

        internal void Init(PlayableGraph g, int inputCount)
        {
            graph = g;
            inputs = new Playable[inputCount];
            weights = new float[inputCount];
        }

        public PlayableGraph GetGraph() => graph;
        public int GetInputCount() => inputs.Length;
        public Playable GetInput(int inputIndex) => inputs[inputIndex];
        public float GetInputWeight(int inputIndex) => weights[inputIndex];
        public void SetInputWeight(int inputIndex, float weight) => weights[inputIndex] = weight;
        public double GetTime() => time;
        public void SetTime(double value) => time = value;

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
        public static new ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0) => Create(graph, null, inputCount);

        // The template is copied, as Unity clones it.
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            var p = graph.Add(new ScriptPlayable<T>(), inputCount);
            p.behaviour = template != null ? template.CloneBehaviour() : new T();
            return p;
        }

        public T GetBehaviour() => (T)behaviour;
    }

    // An output hands its user data to every ProcessFrame in its source's tree as playerData.
    public class ScriptPlayableOutput
    {
        Playable source;
        Object userData;

        public static ScriptPlayableOutput Create(PlayableGraph graph, string name)
        {
            var o = new ScriptPlayableOutput();
            graph.outputs.Add(o);
            return o;
        }

        public void SetSourcePlayable(Playable value) => source = value;
        public Playable GetSourcePlayable() => source;
        public void SetUserData(Object value) => userData = value;
        public Object GetUserData() => userData;

        internal void Process(FrameData info) => Process(source, info);

        void Process(Playable p, FrameData info)
        {
            if (p == null)
                return;
            p.behaviour?.ProcessFrame(p, info, userData);
            for (int i = 0; i < p.GetInputCount(); i++)
                Process(p.GetInput(i), info);
        }
    }

    public class PlayableGraph
    {
        readonly List<Playable> playables = new List<Playable>();
        internal readonly List<ScriptPlayableOutput> outputs = new List<ScriptPlayableOutput>();
        IExposedPropertyTable resolver;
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
        public int GetRootPlayableCount() => playables.FindAll(p => p.output == null).Count;

        // The director plays this part in Unity: it resolves ExposedReferences.
        public IExposedPropertyTable GetResolver() => resolver;
        public void SetResolver(IExposedPropertyTable value) => resolver = value;

        // The first call starts the graph (OnGraphStart on each behaviour); each call advances
        // every playable's time by deltaTime, then processes each output's tree.
        public void Evaluate(float deltaTime = 0)
        {
            if (!started)
            {
                started = true;
                foreach (var p in playables.ToArray())
                    p.behaviour?.OnGraphStart(p);
            }
            foreach (var p in playables)
                p.SetTime(p.GetTime() + deltaTime);
            var info = new FrameData { deltaTime = deltaTime };
            foreach (var o in outputs)
                o.Process(info);
        }
    }
}

namespace UnityEngine.Timeline
{
    [Flags]
    public enum ClipCaps
    {
        None = 0,
    }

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

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute
    {
        public readonly Type inspectedType;
        public TrackClipTypeAttribute(Type clipClass) { inspectedType = clipClass; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackColorAttribute : Attribute
    {
        public readonly Color color;
        public TrackColorAttribute(float r, float g, float b) { color = new Color(r, g, b); }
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

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => Playable.Create(graph);
    }
}
