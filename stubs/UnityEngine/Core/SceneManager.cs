// Engine stand-in: scenes — loading one destroys the current scene's objects and runs the Player's builder for it.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement {
 public struct Scene {
  public string name { get; }
  internal Scene(string name) { this.name = name; }
 }

 public class SceneManager {
  /// <summary>Scene name → code that builds it; filled by the Player.</summary>
  internal static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();
  static readonly List<(string name, AsyncOperation op)> pending = new List<(string, AsyncOperation)>();
  static string active = "";

  /// <summary>Loads at the start of the next frame; the operation is done from then on. Unknown names log an error.</summary>
  public static AsyncOperation LoadSceneAsync(string sceneName) {
   if (sceneName == null || !Builders.ContainsKey(sceneName)) {
    Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
    return null;
   }
   var op = new AsyncOperation();
   pending.Add((sceneName, op));
   return op;
  }

  public static Scene GetActiveScene() => new Scene(active);

  internal static void ProcessLoads() {
   while (pending.Count > 0) {
    var (name, op) = pending[0]; pending.RemoveAt(0);
    Lifecycle.UnloadScene();
    active = name;
    try { Builders[name](); } catch (Exception e) { Debug.LogException(e); }
    op.Complete();
   }
  }

  internal static void Clear() { foreach (var (_, op) in pending) op.Complete(); pending.Clear(); active = ""; }
 }
}
