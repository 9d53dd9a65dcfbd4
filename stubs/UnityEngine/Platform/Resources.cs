// Engine stand-in: Resources — loads Application.dataPath/Resources/<path>.<ext> by requested type, cached per path and type;
// ResourceRequest (LoadAsync) completes on the next frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine {
 public class ResourceRequest : AsyncOperation {
  internal ResourceRequest(Object asset) { this.asset = asset; CompleteOnFrame(Time.frameCount + 1); }
  public Object asset { get; }
 }

 public static class Resources {
  /// <summary>Asset kinds by file extension, in the order an untyped load tries them.</summary>
  static readonly (Type type, string[] extensions, Func<string, string, Object> load)[] kinds = {
   (typeof(TextAsset), new[] { ".json", ".txt", ".bytes" }, (file, name) => new TextAsset(ReadText(file)) { name = name }),
   (typeof(GameObject), new[] { ".prefab" }, Prefab),
   (typeof(Material), new[] { ".mat" }, (file, name) => new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = name }),
   (typeof(Texture2D), new[] { ".png", ".jpg", ".jpeg" }, Texture),
   (typeof(AudioClip), new[] { ".wav" }, Clip),
   (typeof(AnimationClip), new[] { ".anim" }, Animation),
   (typeof(Cubemap), new[] { ".cubemap", ".png" }, (file, name) => new Cubemap(ImageSize(file).w, TextureFormat.RGBA32, false) { name = name }),
   (typeof(Mesh), new[] { ".asset" }, (file, name) => new Mesh { name = name }),
  };
  static readonly Dictionary<(string path, Type type), Object> cache = new Dictionary<(string, Type), Object>();
  static readonly Dictionary<string, Object> builtin = new Dictionary<string, Object>();

  static string Root => Path.Combine(Application.dataPath, "Resources");

  public static T Load<T>(string path) where T : Object => Find(path, typeof(T)) as T;

  public static ResourceRequest LoadAsync<T>(string path) where T : Object => new ResourceRequest(Load<T>(path));

  /// <summary>Fonts come from the engine itself: a font object of that name (the same one each time).</summary>
  public static T GetBuiltinResource<T>(string path) where T : Object {
   if (typeof(T) != typeof(Font)) return null;
   if (!builtin.TryGetValue(path, out var font) || !font) builtin[path] = font = new Font(path);
   return (T)font;
  }

  /// <summary>Forgets a loaded asset; the next load reads its file again.</summary>
  public static void UnloadAsset(Object assetToUnload) {
   foreach (var key in cache.Where(e => ReferenceEquals(e.Value, assetToUnload)).Select(e => e.Key).ToList()) cache.Remove(key);
  }

  /// <summary>Forgets loaded assets (objects still referenced keep working); done on the next frame. Prefab assets stay
  /// cached: they live in the engine's object list, so loading them again would only add copies.</summary>
  public static AsyncOperation UnloadUnusedAssets() {
   foreach (var key in cache.Where(e => !(e.Value is GameObject)).Select(e => e.Key).ToList()) cache.Remove(key);
   var operation = new AsyncOperation(); operation.CompleteOnFrame(Time.frameCount + 1);
   return operation;
  }

  /// <summary>The asset at a Resources path (no extension) as the given type (Object: the first kind found), or null.</summary>
  internal static Object Find(string path, Type type) {
   if (string.IsNullOrEmpty(path) || type == null) return null;
   path = path.Replace('\\', '/').Trim('/');
   var baseFile = Path.Combine(Root, path);
   if (typeof(ScriptableObject).IsAssignableFrom(type) && type != typeof(ScriptableObject))
    return Cached(path, type, () => File.Exists(baseFile + ".asset") ? Asset(baseFile + ".asset", Path.GetFileName(path), type) : null);
   foreach (var kind in kinds) {
    if (!type.IsAssignableFrom(kind.type)) continue;
    var asset = Cached(path, kind.type, () => {
     var file = kind.extensions.Select(e => baseFile + e).FirstOrDefault(File.Exists);
     return file == null ? null : kind.load(file, Path.GetFileName(path));
    });
    if (asset) return asset;
   }
   return null;
  }

  static Object Cached(string path, Type type, Func<Object> load) {
   if (cache.TryGetValue((path, type), out var asset) && asset) return asset;
   asset = load();
   if (asset) cache[(path, type)] = asset; else cache.Remove((path, type));
   return asset;
  }

  static string ReadText(string file) => Encoding.UTF8.GetString(File.ReadAllBytes(file)).TrimStart('\uFEFF');

  /// <summary>A ScriptableObject filled from the file's JSON; Object-typed fields name other Resources paths.</summary>
  static Object Asset(string file, string name, Type type) {
   var asset = ScriptableObject.CreateInstance(type);
   if (asset == null) return null;
   asset.name = name;
   var json = ReadText(file);
   if (!string.IsNullOrWhiteSpace(json)) JsonUtility.Overwrite(json, asset, Find);
   return asset;
  }

  /// <summary>An empty object, or one child per line "Path/To/Bone x y z" (local position; parents made as needed).
  /// The root is marked as an asset: outside the scene, Instantiate makes live copies.</summary>
  static Object Prefab(string file, string name) {
   var root = new GameObject(name) { isAsset = true };
   foreach (var raw in File.ReadAllLines(file)) {
    var words = raw.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    var position = Vector3.zero; int pathWords = words.Length;
    if (words.Length >= 4 && float.TryParse(words[^3], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
        && float.TryParse(words[^2], NumberStyles.Float, CultureInfo.InvariantCulture, out var y)
        && float.TryParse(words[^1], NumberStyles.Float, CultureInfo.InvariantCulture, out var z)) { position = new Vector3(x, y, z); pathWords -= 3; }
    var parent = root.transform;
    var parts = string.Join(" ", words.Take(pathWords)).Split('/', StringSplitOptions.RemoveEmptyEntries);
    for (int i = 0; i < parts.Length; i++) {
     var child = parent.Find(parts[i]);
     if (child == null) { child = new GameObject(parts[i]).transform; child.SetParent(parent, false); }
     if (i == parts.Length - 1) child.localPosition = position;
     parent = child;
    }
   }
   return root;
  }

  static Object Texture(string file, string name) { var (w, h) = ImageSize(file); return new Texture2D(w, h) { name = name }; }

  /// <summary>Width and height from a PNG IHDR or a JPEG SOF header; 1×1 when unreadable.</summary>
  static (int w, int h) ImageSize(string file) {
   var b = File.ReadAllBytes(file);
   if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G') return (BigEndian(b, 16, 4), BigEndian(b, 20, 4));
   if (b.Length >= 4 && b[0] == 0xFF && b[1] == 0xD8) {
    for (int i = 2; i + 9 < b.Length;) {
     if (b[i] != 0xFF) { i++; continue; }
     int marker = b[i + 1];
     if (marker == 0xD8 || marker == 0x01 || marker >= 0xD0 && marker <= 0xD7) { i += 2; continue; }
     if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC) return (BigEndian(b, i + 7, 2), BigEndian(b, i + 5, 2));
     i += 2 + BigEndian(b, i + 2, 2);
    }
   }
   Debug.LogWarning("Resources: no image size in " + file);
   return (1, 1);
  }

  /// <summary>A clip as long as the WAV data chunk (length 0 when the header cannot be read).</summary>
  static Object Clip(string file, string name) {
   var b = File.ReadAllBytes(file);
   int channels = 0, frequency = 0, blockAlign = 0, dataBytes = -1;
   if (b.Length >= 12 && Encoding.ASCII.GetString(b, 0, 4) == "RIFF" && Encoding.ASCII.GetString(b, 8, 4) == "WAVE") {
    for (int i = 12; i + 8 <= b.Length;) {
     string id = Encoding.ASCII.GetString(b, i, 4); int size = BitConverter.ToInt32(b, i + 4);
     if (id == "fmt " && i + 22 <= b.Length) { channels = BitConverter.ToInt16(b, i + 10); frequency = BitConverter.ToInt32(b, i + 12); blockAlign = BitConverter.ToInt16(b, i + 20); }
     if (id == "data") { dataBytes = Math.Min(size, b.Length - i - 8); break; }
     if (size < 0) break;
     i += 8 + size + (size & 1);
    }
   }
   int samples = blockAlign > 0 && dataBytes > 0 ? dataBytes / blockAlign : 0;
   if (samples > 0 && channels > 0 && frequency > 0) return AudioClip.Create(name, samples, channels, frequency, false);
   if (dataBytes < 0) Debug.LogWarning("Resources: no WAV header in " + file);
   return new AudioClip { name = name };
  }

  /// <summary>A clip whose length in seconds is the file's first word (0 when empty); it holds no curves.</summary>
  static Object Animation(string file, string name) {
   var words = ReadText(file).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
   float length = words.Length > 0 && float.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var l) ? l : 0f;
   return new AnimationClip { name = name, length = length };
  }

  static int BigEndian(byte[] b, int at, int count) { int v = 0; for (int i = 0; i < count; i++) v = v << 8 | b[at + i]; return v; }
 }
}
