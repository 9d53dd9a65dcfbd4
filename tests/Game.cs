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

  /// <summary>The city entered at the square, ready for the visitor.</summary>
  public static NativeCity OpenCity(out Commands game) {
   NativeNavigation.CityEntry = "square";
   game = Open("NativeCity", 60);
   var city = Find<NativeCity>();
   Xunit.Assert.True(city.Ready);
   return city;
  }

  /// <summary>Puts the city's visitor at (x, z), facing yaw when given, and lets the districts follow.</summary>
  public static void Teleport(NativeCity city, Commands game, float x, float z, float? yaw = null) {
   city.Visitor.SpawnPoint = new Vector3(x, .3f, z); if (yaw.HasValue) city.Visitor.SpawnYaw = yaw.Value;
   city.Visitor.ResetVisitor(); game.Frames(6);
  }

  public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindAnyObjectByType<T>();
  public static string[] Texts() => UiQuery.Texts().Select(t => t.text).ToArray();
  public static string[] Buttons() => UiQuery.Buttons().Select(UiQuery.Label).ToArray();
 }
}
