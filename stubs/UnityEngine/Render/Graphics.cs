// Engine stand-in: Graphics and CommandBuffer (accepted, nothing drawn).
using UnityEngine.Rendering;
namespace UnityEngine {
 /// <summary>
 /// Each method ignores its arguments and draws nothing, where Unity renders or runs the buffer's
 /// commands.
 /// </summary>
 public static class Graphics {
  public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties,
   ShadowCastingMode castShadows, bool receiveShadows, int layer, Camera camera, LightProbeUsage lightProbeUsage = LightProbeUsage.BlendProbes) { }
  public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
  public static void ExecuteCommandBuffer(CommandBuffer buffer) { }
 }
}
namespace UnityEngine.Rendering {
 public class CommandBuffer {
  public string name { get; set; } = "";
  public void SetRenderTarget(RenderTexture target) { }
  public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) { }
  public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex = 0, int shaderPass = -1) { }
  public void Release() { }
 }
}
