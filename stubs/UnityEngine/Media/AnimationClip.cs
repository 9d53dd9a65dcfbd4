// Engine stand-in: AnimationClip, a named clip with a length (it holds no curves).
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; internal set; }
    }
}
