// Engine stand-in: PlayerPrefs — ints, floats and strings kept in one JSON file under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine {
 public static class PlayerPrefs {
  sealed class Store {
   public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
   public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
   public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
  }
  static Store store;
  static readonly JsonSerializerOptions options = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals };
  static readonly object gate = new object();

  static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

  static Store Data {
   get {
    if (store != null) return store;
    try { if (File.Exists(FilePath)) store = JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath), options); }
    catch (JsonException e) { Debug.LogWarning("PlayerPrefs: unreadable " + FilePath + ": " + e.Message); }
    store ??= new Store();
    store.ints ??= new Dictionary<string, int>(); store.floats ??= new Dictionary<string, float>(); store.strings ??= new Dictionary<string, string>();
    return store;
   }
  }

  public static int GetInt(string key, int defaultValue = 0) { lock (gate) return Data.ints.TryGetValue(key, out var v) ? v : defaultValue; }
  public static float GetFloat(string key, float defaultValue = 0f) { lock (gate) return Data.floats.TryGetValue(key, out var v) ? v : defaultValue; }
  public static string GetString(string key, string defaultValue = "") { lock (gate) return Data.strings.TryGetValue(key, out var v) ? v : defaultValue; }

  /// <summary>
  /// Each setter and DeleteKey rewrites the whole file at once, through a temporary file that is
  /// then moved into place. Unity keeps changes in memory until Save is called or the application
  /// quits.
  /// </summary>
  public static void SetInt(string key, int value) { lock (gate) { Remove(key); Data.ints[key] = value; Write(); } }
  public static void SetFloat(string key, float value) { lock (gate) { Remove(key); Data.floats[key] = value; Write(); } }
  public static void SetString(string key, string value) { lock (gate) { Remove(key); Data.strings[key] = value ?? ""; Write(); } }
  public static void DeleteKey(string key) { lock (gate) { Remove(key); Write(); } }
  public static void Save() { lock (gate) Write(); }

  /// <summary>Forgets what is in memory; the next call reads the file again (tests point persistentDataPath elsewhere first).</summary>
  internal static void Reset() { lock (gate) store = null; }

  static void Remove(string key) { Data.ints.Remove(key); Data.floats.Remove(key); Data.strings.Remove(key); }
  static void Write() {
   Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
   var temp = FilePath + ".tmp";
   File.WriteAllText(temp, JsonSerializer.Serialize(Data, options));
   File.Move(temp, FilePath, true);
  }
 }
}
