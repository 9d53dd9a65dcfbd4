// Engine stand-in: Time — frame time advanced by EngineLoop.Frame(dt); real time from a stopwatch.
using System.Diagnostics;

namespace UnityEngine {
 public class Time {
  static readonly Stopwatch clock = Stopwatch.StartNew();
  static double realtimeOffset, scaledTime, unscaledTotal;

  public static float deltaTime { get; private set; }
  public static float unscaledDeltaTime { get; private set; }
  public static float time => (float)scaledTime;
  public static float unscaledTime => (float)unscaledTotal;
  public static int frameCount { get; private set; }
  public static float timeScale { get; set; } = 1f;
  public static float realtimeSinceStartup => (float)realtimeSinceStartupAsDouble;
  public static double realtimeSinceStartupAsDouble => clock.Elapsed.TotalSeconds + realtimeOffset;

  internal static double timeAsDouble => scaledTime;

  /// <summary>Starts a frame of dt real seconds: dt is scaled by timeScale for deltaTime and time.</summary>
  internal static void Advance(float dt) {
   frameCount++;
   unscaledDeltaTime = dt; deltaTime = dt * timeScale;
   unscaledTotal += dt; scaledTime += deltaTime;
  }
  /// <summary>For tests: makes real time (WaitForSecondsRealtime, realtimeSinceStartup) jump ahead.</summary>
  internal static void AdvanceRealtime(double seconds) => realtimeOffset += seconds;
  internal static void Reset() { deltaTime = unscaledDeltaTime = 0; scaledTime = unscaledTotal = 0; frameCount = 0; timeScale = 1f; }
 }
}
