// Test helper: opens a scene through the Player's scene table and steps frames without sleeping.
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Garrito.Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Garrito.Universe.Tests {
 static class Game {
  [ModuleInitializer] internal static void Init() {
   var data = Path.Combine(Path.GetTempPath(), "garrito-tests-" + Environment.ProcessId);
   Directory.CreateDirectory(data); Environment.SetEnvironmentVariable("GARRITO_DATA", data);
  }

  public static Commands Open(string scene, int frames = 30) {
   EngineLoop.Reset(); PlayerPrefs.Reset(); Scenes.Register();
   SceneManager.LoadSceneAsync(scene);
   var commands = new Commands(TextWriter.Null); commands.Frames(frames);
   return commands;
  }

  public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindAnyObjectByType<T>();
  public static string[] Texts() => UiQuery.Texts().Select(t => t.text).ToArray();
  public static string[] Buttons() => UiQuery.Buttons().Select(UiQuery.Label).ToArray();
 }
}
