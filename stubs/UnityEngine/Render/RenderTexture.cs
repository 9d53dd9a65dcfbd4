// Engine stand-in: RenderTexture (size and settings kept, a temporary pool, the active target).
using System.Collections.Generic;
namespace UnityEngine {
 public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }
 public enum RenderTextureReadWrite { Default, Linear, sRGB }

 public class RenderTexture : Texture {
  static readonly List<RenderTexture> pool = new List<RenderTexture>();
  readonly int depthBits; readonly RenderTextureFormat format; readonly RenderTextureReadWrite readWrite;
  bool created;
  public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
  public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }
  public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) {
   w = width; h = height; depthBits = depth; this.format = format; this.readWrite = readWrite;
  }
  public static RenderTexture active { get; set; }
  public bool useMipMap { get; set; }
  public bool autoGenerateMips { get; set; } = true;
  public bool Create() { created = true; return true; }
  public void Release() { created = false; }
  /// <summary>
  /// Does nothing here, whereas Unity rebuilds the mip chain from level 0.
  /// </summary>
  public void GenerateMips() { }

  /// <summary>A pooled texture of that description, made if none is free.</summary>
  public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) {
   for (int i = 0; i < pool.Count; i++) {
    var t = pool[i];
    if (t && t.w == width && t.h == height && t.depthBits == depthBuffer && t.format == format && t.readWrite == readWrite) { pool.RemoveAt(i); return t; }
   }
   return new RenderTexture(width, height, depthBuffer, format, readWrite);
  }
  /// <summary>
  /// Pooled textures stay until reused, whereas Unity frees temporaries left unused for a few
  /// frames.
  /// </summary>
  public static void ReleaseTemporary(RenderTexture temp) { if (temp && !pool.Contains(temp)) pool.Add(temp); }
 }
}
