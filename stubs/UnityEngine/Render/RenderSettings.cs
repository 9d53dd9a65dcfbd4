// Engine stand-in: RenderSettings (fog, ambient light, sky and reflection settings kept).
using UnityEngine.Rendering;
namespace UnityEngine {
 public enum FogMode { Linear = 1, Exponential, ExponentialSquared }

 /// <summary>
 /// Values are only stored; unlike Unity, none of them changes how anything renders.
 /// </summary>
 public static class RenderSettings {
  public static bool fog { get; set; }
  public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
  public static Color fogColor { get; set; } = new Color(.5f, .5f, .5f, 1f);
  public static float fogDensity { get; set; } = .01f;
  public static float fogStartDistance { get; set; }
  public static float fogEndDistance { get; set; } = 300f;
  public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
  public static Color ambientSkyColor { get; set; } = new Color(.212f, .227f, .259f, 1f);
  public static Color ambientEquatorColor { get; set; } = new Color(.114f, .125f, .133f, 1f);
  public static Color ambientGroundColor { get; set; } = new Color(.047f, .043f, .035f, 1f);
  /// <summary>The flat ambient colour: the same value as ambientSkyColor.</summary>
  public static Color ambientLight { get => ambientSkyColor; set => ambientSkyColor = value; }
  public static Material skybox { get; set; }
  public static DefaultReflectionMode defaultReflectionMode { get; set; } = DefaultReflectionMode.Skybox;
  public static Texture customReflection { get; set; }
  public static float reflectionIntensity { get; set; } = 1f;
 }
}
