// Engine stand-in: QualitySettings, GraphicsSettings and the URP asset (settings kept).
using UnityEngine.Rendering.Universal;
namespace UnityEngine {
 public static class QualitySettings {
  public static int vSyncCount { get; set; } = 1;
  public static float lodBias { get; set; } = 1f;
  /// <summary>The quality level's pipeline override; null unless something sets it.</summary>
  public static UniversalRenderPipelineAsset renderPipeline { get; set; }
 }
}
namespace UnityEngine.Rendering {
 public static class GraphicsSettings {
  static UniversalRenderPipelineAsset asset;
  /// <summary>The project's pipeline asset (one instance, made again if destroyed).</summary>
  public static UniversalRenderPipelineAsset defaultRenderPipeline {
   get { if (!asset) asset = new UniversalRenderPipelineAsset { name = "UniversalRenderPipelineAsset" }; return asset; }
   set => asset = value;
  }
 }
}
namespace UnityEngine.Rendering.Universal {
 public class UniversalRenderPipelineAsset : Object {
  public int msaaSampleCount { get; set; } = 1;
  public float renderScale { get; set; } = 1f;
  public float shadowDistance { get; set; } = 50f;
 }
}
