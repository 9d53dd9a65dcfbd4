// Engine stand-in: PlayableGraph and DirectorUpdateMode, a graph handle that keeps its state; Evaluate writes
// back the rig pose each animation output noted when it was made (the pose a blank clip holds).
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode { DSPClock, GameTime, UnscaledGameTime, Manual }

    public struct PlayableGraph
    {
        // A handle like the engine's: copies share one graph, and the default value is not valid.
        internal sealed class Graph
        {
            public string name;
            public DirectorUpdateMode updateMode = DirectorUpdateMode.GameTime;
            public bool playing, destroyed;
            public readonly List<Animations.AnimationClipPlayable> playables = new List<Animations.AnimationClipPlayable>();
            public readonly List<Animations.AnimationPlayableOutput> outputs = new List<Animations.AnimationPlayableOutput>();
        }

        internal Graph graph;

        public static PlayableGraph Create(string name) => new PlayableGraph { graph = new Graph { name = name } };
        public bool IsValid() => graph != null && !graph.destroyed;
        public void SetTimeUpdateMode(DirectorUpdateMode value) => Valid().updateMode = value;
        public void Play() => Valid().playing = true;
        // Moves the local time of every clip playable in the graph on by deltaTime, then writes each output's pose,
        // so a script's change to a bone after the last Evaluate lasts until the next.
        public void Evaluate(float deltaTime = 0f) { foreach (var playable in Valid().playables) playable.Advance(deltaTime); foreach (var output in graph.outputs) output.WritePose(); }
        public void Destroy() => Valid().destroyed = true;

        Graph Valid()
        {
            if (!IsValid()) throw new System.InvalidOperationException("The PlayableGraph is invalid; it has been destroyed or was never created.");
            return graph;
        }
    }
}
