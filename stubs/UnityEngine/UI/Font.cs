// Engine stand-in: Font, a named font (the built-in LegacyRuntime.ttf is the only one used); nothing is rasterised.
namespace UnityEngine {
 public class Font : Object {
  Material fontMaterial;
  public Font() { }
  public Font(string name) { this.name = name; }
  /// <summary>The material text meshes draw this font with, made on first use.</summary>
  public Material material { get => fontMaterial ??= new Material(Shader.Find("GUI/Text Shader")) { name = "Font Material" }; set => fontMaterial = value; }
 }
}
