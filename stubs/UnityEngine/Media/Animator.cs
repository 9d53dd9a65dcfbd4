// Engine stand-in: Animator and AnimatorCullingMode, keeping their settings (nothing is animated).
namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }

    public class Animator : Behaviour
    {
        public AnimatorCullingMode cullingMode = AnimatorCullingMode.AlwaysAnimate;
        public bool applyRootMotion;
    }
}
