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

  /// <summary>The app gains or loses focus: sets Application.isFocused and sends OnApplicationFocus.</summary>
  internal static void SendApplicationFocus(bool focus) { Application.isFocused = focus; Lifecycle.Send(Msg.OnApplicationFocus, focus); }
  internal static void SendApplicationPause(bool pause) => Lifecycle.Send(Msg.OnApplicationPause, pause);

  /// <summary>For tests: destroys every scene object (DontDestroyOnLoad ones too), stops coroutines, drops pending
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
