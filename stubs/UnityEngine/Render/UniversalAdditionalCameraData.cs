// Engine stand-in: the render pipeline's per-camera settings; kept, never drawn.
namespace UnityEngine.Rendering.Universal {
 public sealed class UniversalAdditionalCameraData : MonoBehaviour { public bool renderPostProcessing; }
 public static class CameraExtensions {
  public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera) =>
   camera.GetComponent<UniversalAdditionalCameraData>() ?? camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
 }
}
