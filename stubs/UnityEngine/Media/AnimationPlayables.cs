// Engine stand-in: AnimationClipPlayable and AnimationPlayableOutput, handles that keep their settings; an output
// notes the local pose of its animator's bones when it is made and writes it back when the graph evaluates.
using System.Linq;
using UnityEngine.Playables;

namespace UnityEngine.Animations
{
    public struct AnimationClipPlayable
    {
        sealed class State { public PlayableGraph graph; public AnimationClip clip; public double time; public bool applyFootIK = true; }
        State state;

        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip)
        {
            if (!graph.IsValid()) throw new System.ArgumentException("Cannot create a playable in an invalid PlayableGraph.");
            var playable = new AnimationClipPlayable { state = new State { graph = graph, clip = clip } };
            graph.graph.playables.Add(playable);
            return playable;
        }

        public void SetTime(double value) => Valid().time = value;
        /// <summary>
        /// The flag is only stored, whereas Unity applies foot IK for humanoid clips.
        /// </summary>
        public void SetApplyFootIK(bool value) => Valid().applyFootIK = value;
        internal void Advance(double deltaTime) => state.time += deltaTime;

        State Valid()
        {
            if (state == null || !state.graph.IsValid()) throw new System.InvalidOperationException("The playable is invalid; its graph has been destroyed.");
            return state;
        }
    }

    public struct AnimationPlayableOutput
    {
        sealed class State { public PlayableGraph graph; public string name; public Animator target; public AnimationClipPlayable source; public (Transform bone, Vector3 position, Quaternion rotation)[] pose; }
        State state;

        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target)
        {
            if (!graph.IsValid()) throw new System.ArgumentException("Cannot create an output in an invalid PlayableGraph.");
            // The animator's own transform is left to the scripts that move it; its bones below hold the pose.
            var pose = target.GetComponentsInChildren<Transform>(true).Where(t => t != target.transform).Select(t => (t, t.localPosition, t.localRotation)).ToArray();
            var output = new AnimationPlayableOutput { state = new State { graph = graph, name = name, target = target, pose = pose } };
            graph.graph.outputs.Add(output);
            return output;
        }

        /// <summary>
        /// Writes back the pose noted at Create, whatever the source clip or its time; Unity
        /// instead samples the source clip's curves at the playable's time.
        /// </summary>
        internal void WritePose() { foreach (var (bone, position, rotation) in state.pose) if (bone) { bone.localPosition = position; bone.localRotation = rotation; } }

        public void SetSourcePlayable(AnimationClipPlayable playable)
        {
            if (state == null || !state.graph.IsValid()) throw new System.InvalidOperationException("The output is invalid; its graph has been destroyed.");
            state.source = playable;
        }
    }
}
