// Engine stand-in: SystemInfo (a device that supports instancing and half-float textures).
namespace UnityEngine {
 public static class SystemInfo {
  public static bool supportsInstancing => true;
  public static string deviceModel => "Stand-in PC";
  public static string graphicsDeviceName => "Stand-in GPU";
  public static bool SupportsTextureFormat(TextureFormat format) => true;
 }
}
