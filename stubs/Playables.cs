/*
 * Stands in for Unity's Playables and Timeline packages (UnityEngine.Playables, UnityEngine.Timeline,
 * Timeline.Samples), not Unity's code, and plain: a graph of playables with inputs and weights,
 * evaluated from its outputs; a director that keeps its play state. No timeline asset is played.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused,
        Playing
    }

    public struct FrameData
    {
        public float deltaTime;
        public float weight;
    }

    /// <summary>
    /// Only ProcessFrame and OnPlayableDestroy are ever called in this stub; Unity also calls
    /// OnGraphStart, OnBehaviourPlay, PrepareFrame and its other PlayableBehaviour callbacks.
    /// </summary>
    public abstract class PlayableBehaviour
    {
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
        }

        public virtual void OnPlayableDestroy(Playable playable)
        {
        }
    }

    internal sealed class PlayableNode
    {
        internal GraphData Graph;
        internal PlayableBehaviour Behaviour;
        internal PlayableNode[] Inputs;
        internal float[] Weights;
    }

    internal sealed class GraphData
    {
        internal readonly List<PlayableNode> Nodes = new();
        internal readonly List<ScriptPlayableOutput> Outputs = new();
        internal bool Destroyed;
    }

    public struct PlayableGraph
    {
        internal GraphData Data;

        public static PlayableGraph Create(string name = null) => new PlayableGraph { Data = new GraphData() };

        /// <summary>
        /// The source port is ignored and the result is always true, where Unity returns false when
        /// it refuses the connection; a destination port outside the node's inputs throws
        /// IndexOutOfRangeException here.
        /// </summary>
        public bool Connect(Playable source, int sourceOutputPort, Playable destination, int destinationInputPort)
        {
            destination.Node.Inputs[destinationInputPort] = source.Node;
            return true;
        }

        /// <summary>Each output processes its source playable's tree with the output's user data.</summary>
        public void Evaluate(float deltaTime = 0f)
        {
            // Unity prepares every playable for the frame before processing it; here only
            // ProcessFrame runs, on each node after its connected inputs, with the input's own
            // weight as FrameData.weight.
            foreach (var output in Data.Outputs)
            {
                if (output.Source != null)
                {
                    Process(output.Source, new FrameData { deltaTime = deltaTime, weight = 1f }, output.UserData);
                }
            }
        }

        private static void Process(PlayableNode node, FrameData info, object playerData)
        {
            for (int i = 0; i < node.Inputs.Length; i++)
            {
                if (node.Inputs[i] != null)
                {
                    Process(node.Inputs[i], new FrameData { deltaTime = info.deltaTime, weight = node.Weights[i] }, playerData);
                }
            }
            node.Behaviour?.ProcessFrame(new Playable(node), info, playerData);
        }

        public void Destroy()
        {
            foreach (var node in Data.Nodes)
            {
                node.Behaviour?.OnPlayableDestroy(new Playable(node));
            }
            Data.Destroyed = true;
        }

        internal PlayableNode AddNode(PlayableBehaviour behaviour, int inputCount)
        {
            var node = new PlayableNode { Graph = Data, Behaviour = behaviour, Inputs = new PlayableNode[inputCount], Weights = new float[inputCount] };
            Data.Nodes.Add(node);
            return node;
        }
    }

    public struct Playable
    {
        internal PlayableNode Node;

        internal Playable(PlayableNode node)
        {
            Node = node;
        }

        public static Playable Null => default;

        public static Playable Create(PlayableGraph graph, int inputCount = 0) => new Playable(graph.AddNode(null, inputCount));

        public int GetInputCount() => Node.Inputs.Length;
        public Playable GetInput(int inputIndex) => new Playable(Node.Inputs[inputIndex]);
        public float GetInputWeight(int inputIndex) => Node.Weights[inputIndex];
        public void SetInputWeight(int inputIndex, float weight) => Node.Weights[inputIndex] = weight;
    }

    public struct ScriptPlayable<T> where T : PlayableBehaviour, new()
    {
        internal PlayableNode Node;

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0)
        {
            return new ScriptPlayable<T> { Node = graph.AddNode(new T(), inputCount) };
        }

        /// <summary>The behaviour is a copy of the template, as Unity clones it.</summary>
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            var behaviour = new T();
            if (template != null)
            {
                Serialization.CopyFields(template, behaviour, new Dictionary<Object, Object>());
            }
            return new ScriptPlayable<T> { Node = graph.AddNode(behaviour, inputCount) };
        }

        public T GetBehaviour() => (T)Node.Behaviour;

        public static implicit operator Playable(ScriptPlayable<T> playable) => new Playable(playable.Node);

        public static explicit operator ScriptPlayable<T>(Playable playable)
        {
            if (playable.Node?.Behaviour is not T)
            {
                throw new InvalidCastException($"The playable is not a ScriptPlayable<{typeof(T).Name}>.");
            }
            return new ScriptPlayable<T> { Node = playable.Node };
        }
    }

    public sealed class ScriptPlayableOutput
    {
        internal PlayableNode Source;
        internal object UserData;

        public static ScriptPlayableOutput Create(PlayableGraph graph, string name)
        {
            var output = new ScriptPlayableOutput();
            graph.Data.Outputs.Add(output);
            return output;
        }

        public void SetSourcePlayable(Playable playable) => Source = playable.Node;

        public void SetUserData(Object value) => UserData = value;
    }

    public abstract class PlayableAsset : ScriptableObject
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }

    public class PlayableDirector : Behaviour
    {
        public PlayState state { get; private set; } = PlayState.Paused;
        public double time { get; set; }

        public void Play() => state = PlayState.Playing;

        public void Pause() => state = PlayState.Paused;

        public void Stop()
        {
            state = PlayState.Paused;
            time = 0;
        }

        /// <summary>
        /// Time only grows while playing and nothing is evaluated; Unity's director also evaluates
        /// its asset and, at the asset's end, holds, loops or stops according to its wrap mode.
        /// </summary>
        internal override void EngineFrame()
        {
            if (state == PlayState.Playing)
            {
                time += Time.deltaTime;
            }
        }
    }
}

namespace UnityEngine.Timeline
{
    using UnityEngine.Playables;

    [Flags]
    public enum ClipCaps
    {
        None = 0,
        Looping = 1,
        Extrapolation = 2,
        ClipIn = 4,
        SpeedMultiplier = 8,
        Blending = 16,
        All = 31
    }

    public interface ITimelineClipAsset
    {
        ClipCaps clipCaps { get; }
    }

    public interface IPropertyCollector
    {
    }

    public abstract class TrackAsset : PlayableAsset
    {
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => Playable.Null;

        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) => Playable.Create(graph, inputCount);

        public virtual void GatherProperties(PlayableDirector director, IPropertyCollector driver)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute
    {
        public readonly Type inspectedType;

        public TrackClipTypeAttribute(Type clipClass)
        {
            inspectedType = clipClass;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackBindingTypeAttribute : Attribute
    {
        public readonly Type type;

        public TrackBindingTypeAttribute(Type type)
        {
            this.type = type;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Class)]
    public class NotKeyableAttribute : Attribute
    {
    }
}

namespace Timeline.Samples
{
    /// <summary>From Unity's Timeline samples: shows a field's members without a foldout in the inspector.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class NoFoldOutAttribute : Attribute
    {
    }
}
