// Engine stand-in: the frame loop the Player and tests drive — one call to Frame(dt) is one engine frame.
using UnityEngine.SceneManagement;

namespace UnityEngine {
 internal static class EngineLoop {
  /// <summary>Set by Application.Quit.</summary>
  internal static bool QuitRequested;

  /// <summary>Input → time → scene loads → Start → Update → coroutines → LateUpdate → OnGUI → destroys → input end.</summary>
  internal static void Frame(float dt) {
   Input.BeginFrame();
   Time.Advance(dt);
   SceneManager.ProcessLoads();
   Lifecycle.RunStarts();
   Lifecycle.Send(Msg.Update);
   Coroutines.Tick();
   Lifecycle.Send(Msg.LateUpdate);
   GUI.BeginFrame();
   Lifecycle.Send(Msg.OnGUI);
   Lifecycle.ProcessDestroys();
   Input.EndFrame();
  }

  internal static void RunFrames(int n, float dt) { for (int i = 0; i < n && !QuitRequested; i++) Frame(dt); }

  internal static void SendApplicationPause(bool pause) => Lifecycle.Send(Msg.OnApplicationPause, pause);

  /// <summary>For tests: destroys every scene object, stops coroutines, drops pending
  /// loads and destroys, and restarts time and the quit flag.</summary>
  internal static void Reset() {
   Lifecycle.Clear();
   Coroutines.Clear();
   SceneManager.Clear();
   Time.Reset();
   QuitRequested = false;
   Application.isFocused = true;
  }
 }
}
