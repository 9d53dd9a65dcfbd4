// Engine stand-in: Application — data folders, version, frame rate setting, OpenURL and Quit.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
 public class Application {
  static string foundAssets, foundVersion;

  /// <summary>The repository's Assets folder (env GARRITO_ASSETS overrides).</summary>
  public static string dataPath {
   get {
    var env = Environment.GetEnvironmentVariable("GARRITO_ASSETS");
    if (!string.IsNullOrEmpty(env)) return Path.GetFullPath(env);
    // Searches upward for an Assets folder, unlike a Unity player's own data folder.
    return foundAssets ??= FindAssets(AppContext.BaseDirectory) ?? FindAssets(Directory.GetCurrentDirectory()) ?? Path.Combine(AppContext.BaseDirectory, "Assets");
   }
  }
  public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
  /// <summary>env GARRITO_DATA, else ~/.local/share/garrito; created on first use.</summary>
  public static string persistentDataPath {
   get {
    var env = Environment.GetEnvironmentVariable("GARRITO_DATA");
    var path = !string.IsNullOrEmpty(env) ? Path.GetFullPath(env)
     : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "garrito");
    Directory.CreateDirectory(path);
    return path;
   }
  }
  public static string temporaryCachePath { get { var path = Path.Combine(Path.GetTempPath(), "garrito"); Directory.CreateDirectory(path); return path; } }

  /// <summary>The "ApplicationVersion" assembly metadata of the entry assembly or the Universe assembly.</summary>
  public static string version => (foundVersion ??= FindVersion()) ?? "";

  public static bool isMobilePlatform { get; internal set; }
  /// <summary>
  /// Fixed false, unlike Unity, where it is true in the Editor.
  /// </summary>
  public static bool isEditor => false;
  public static bool isFocused { get; internal set; } = true;
  public static int targetFrameRate { get; set; } = -1;

  internal static string LastUrl;
  /// <summary>
  /// Only records and prints the URL, unlike Unity, which opens it.
  /// </summary>
  public static void OpenURL(string url) { LastUrl = url; Console.Out.WriteLine("OpenURL: " + url); }
  /// <summary>
  /// Only sets a flag, unlike Unity, where the player exits.
  /// </summary>
  public static void Quit() => EngineLoop.QuitRequested = true;

  static string FindAssets(string start) {
   for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent) {
    var assets = Path.Combine(dir.FullName, "Assets");
    if (Directory.Exists(assets)) return assets;
   }
   return null;
  }

  static string FindVersion() {
   var candidates = new[] { Assembly.GetEntryAssembly() }
    .Concat(AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name == "Universe"));
   foreach (var a in candidates) {
    var v = a?.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(m => m.Key == "ApplicationVersion")?.Value;
    if (!string.IsNullOrEmpty(v)) return v;
   }
   try {
    var universe = Assembly.Load(new AssemblyName("Universe"));
    var v = universe.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(m => m.Key == "ApplicationVersion")?.Value;
    if (!string.IsNullOrEmpty(v)) return v;
   } catch (Exception) { }
   return null;
  }
 }
}
