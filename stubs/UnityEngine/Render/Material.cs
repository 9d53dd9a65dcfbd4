// Engine stand-in: Shader (found by name), Material (properties and keywords kept) and MaterialPropertyBlock.
using System;
using System.Collections.Generic;
namespace UnityEngine {
 public class Shader : Object {
  static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
  /// <summary>The shader with that name (one instance per name).</summary>
  public static Shader Find(string name) {
   // Any name gives a shader here, unlike Unity, where Find returns null for a shader it cannot
   // find.
   if (!found.TryGetValue(name, out var shader) || !shader) found[name] = shader = new Shader { name = name };
   return shader;
  }
 }

 /// <summary>The main colour and texture are kept under both the built-in (_Color, _MainTex) and URP (_BaseColor, _BaseMap) names.</summary>
 public class Material : Object {
  Dictionary<string, float> floats = new Dictionary<string, float>();
  Dictionary<string, Color> colors = new Dictionary<string, Color>();
  Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
  Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
  Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();
  HashSet<string> keywords = new HashSet<string>();
  int queue = -1;

  public Material(Shader shader) { this.shader = shader; }
  public Material(Material source) {
   if (source is null) throw new ArgumentNullException(nameof(source));
   shader = source.shader; name = source.name; queue = source.queue; CopyProperties(source);
  }
  void CopyProperties(Material s) {
   floats = new Dictionary<string, float>(s.floats); colors = new Dictionary<string, Color>(s.colors);
   textures = new Dictionary<string, Texture>(s.textures); offsets = new Dictionary<string, Vector2>(s.offsets);
   scales = new Dictionary<string, Vector2>(s.scales); keywords = new HashSet<string>(s.keywords);
  }
  internal override Object CloneForInstantiate() { var m = (Material)base.CloneForInstantiate(); m.CopyProperties(this); return m; }

  public Shader shader { get; set; }
  /// <summary>Geometry (2000) unless set.</summary>
  public int renderQueue { get => queue >= 0 ? queue : 2000; set => queue = value; }

  public Color color {
   get => colors.TryGetValue("_BaseColor", out var c) || colors.TryGetValue("_Color", out c) ? c : Color.white;
   set { colors["_Color"] = value; colors["_BaseColor"] = value; }
  }
  public Texture mainTexture {
   get => textures.TryGetValue("_BaseMap", out var t) || textures.TryGetValue("_MainTex", out t) ? t : null;
   set { textures["_MainTex"] = value; textures["_BaseMap"] = value; }
  }
  public Vector2 mainTextureScale {
   get => scales.TryGetValue("_BaseMap", out var s) || scales.TryGetValue("_MainTex", out s) ? s : Vector2.one;
   set { scales["_MainTex"] = value; scales["_BaseMap"] = value; }
  }

  /// <summary>
  /// Only properties set on this material count here, whereas Unity asks the shader, so an unset
  /// shader property still counts.
  /// </summary>
  public bool HasProperty(string name) =>
   floats.ContainsKey(name) || colors.ContainsKey(name) || textures.ContainsKey(name) || offsets.ContainsKey(name) || scales.ContainsKey(name);
  public void SetFloat(string name, float value) => floats[name] = value;
  public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;
  public void SetInt(string name, int value) => floats[name] = value;
  public int GetInt(string name) => (int)GetFloat(name);
  public void SetColor(string name, Color value) => colors[name] = value;
  public Color GetColor(string name) => colors.TryGetValue(name, out var v) ? v : default;
  public void SetTexture(string name, Texture value) => textures[name] = value;
  public Texture GetTexture(string name) => textures.TryGetValue(name, out var v) ? v : null;
  public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
  public void SetTextureScale(string name, Vector2 value) => scales[name] = value;
  public void EnableKeyword(string keyword) => keywords.Add(keyword);
 }

 public class MaterialPropertyBlock {
  readonly Dictionary<string, Vector4[]> vectorArrays = new Dictionary<string, Vector4[]>();
  public void SetVectorArray(string name, Vector4[] values) => vectorArrays[name] = (Vector4[])values.Clone();
 }
}
