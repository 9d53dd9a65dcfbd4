// Engine stand-in: UnityEngine.Rendering enums the project sets.
namespace UnityEngine.Rendering {
 /// <summary>
 /// CustomProvided is 3 in this stub; Unity numbers it 4.
 /// </summary>
 public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
 public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
 public enum DefaultReflectionMode { Skybox, Custom }
 public enum LightProbeUsage { Off, BlendProbes, UseProxyVolume, CustomProvided }
 public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
