using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace Garrito.Universe
{
    /// <summary>
    /// The look shared by the native scenes. The hub and the cinema carry the component as the
    /// marker of an open-space scene; every scene camera is graded through Grade.
    /// </summary>
    public sealed class UniverseAtmosphere : MonoBehaviour
    {
        /// <summary>
        /// HDR and post-processing on for every scene camera. Space clears to the camera's own solid colour, since
        /// open space has no sky; a daylight camera keeps the skybox or fog colour its scene chose.
        /// </summary>
        public static void Grade(Camera camera, bool space)
        {
            if (!camera) return;
            camera.allowHDR = true;
            camera.GetUniversalAdditionalCameraData().renderPostProcessing = true;
            if (space) camera.clearFlags = CameraClearFlags.SolidColor;
        }
    }
}
