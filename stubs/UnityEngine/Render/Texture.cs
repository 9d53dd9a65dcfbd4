// Engine stand-in: Texture, Texture2D (pixels kept in memory), Cubemap and the texture enums.
namespace UnityEngine {
 public enum FilterMode { Point, Bilinear, Trilinear }
 public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
 public enum TextureFormat { RGBA32 = 4, RGBAHalf = 17 }

 public class Texture : Object {
  internal int w, h;
  public int width => w;
  public int height => h;
  public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
  public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
 }

 public class Texture2D : Texture {
  Color[] pixels; // made on the first SetPixel; untouched texels read as clear
  public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
  public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { w = width; h = height; }
  public void SetPixel(int x, int y, Color color) {
   // Out-of-range coordinates are dropped here. Unity clamps or repeats them according to
   // wrapMode.
   if (x < 0 || y < 0 || x >= w || y >= h) return;
   pixels ??= new Color[w * h]; pixels[y * w + x] = color;
  }
  /// <summary>
  /// Empty in this stub; Unity uploads the pixels.
  /// </summary>
  public void Apply() { }
  internal override Object CloneForInstantiate() { var t = (Texture2D)base.CloneForInstantiate(); t.pixels = (Color[])pixels?.Clone(); return t; }
 }

 public class Cubemap : Texture {
  public Cubemap(int width, TextureFormat format, bool mipChain) { w = h = width; }
 }
}
