// Engine stand-in: Input — keys, mouse, scroll and touches set by the Player/tests, latched once per frame.
using System.Collections.Generic;

namespace UnityEngine {
 public static class Input {
  const int Keys = 512;
  static readonly bool[] held = new bool[Keys], pressedSince = new bool[Keys], releasedSince = new bool[Keys];
  static readonly bool[] frameHeld = new bool[Keys], frameDown = new bool[Keys], frameUp = new bool[Keys];
  static readonly List<Touch> live = new List<Touch>();
  static Touch[] frameTouches = new Touch[0];
  static Vector3 lastMouse;
  static float pendingScroll, frameScroll, mouseDeltaX, mouseDeltaY;

  public static Vector3 mousePosition { get; internal set; }
  public static Vector2 mouseScrollDelta => new Vector2(0, frameScroll);
  public static bool anyKeyDown { get; private set; }
  public static bool simulateMouseWithTouches { get; set; } = true;
  public static Touch[] touches => (Touch[])frameTouches.Clone();
  public static int touchCount => frameTouches.Length;

  public static bool GetKey(KeyCode key) => Valid(key) && frameHeld[(int)key];
  public static bool GetKeyDown(KeyCode key) => Valid(key) && frameDown[(int)key];
  public static bool GetKeyUp(KeyCode key) => Valid(key) && frameUp[(int)key];
  public static bool GetMouseButton(int button) => GetKey(MouseKey(button));
  public static bool GetMouseButtonDown(int button) => GetKeyDown(MouseKey(button));
  public static bool GetMouseButtonUp(int button) => GetKeyUp(MouseKey(button));

  /// <summary>No smoothing: the same value as GetAxisRaw.</summary>
  public static float GetAxis(string axisName) => GetAxisRaw(axisName);
  public static float GetAxisRaw(string axisName) {
   switch (axisName) {
    case "Horizontal": return Pair(KeyCode.D, KeyCode.RightArrow) - Pair(KeyCode.A, KeyCode.LeftArrow);
    case "Vertical": return Pair(KeyCode.W, KeyCode.UpArrow) - Pair(KeyCode.S, KeyCode.DownArrow);
    case "Mouse X": return mouseDeltaX * 0.1f;
    case "Mouse Y": return mouseDeltaY * 0.1f;
    case "Mouse ScrollWheel": return frameScroll * 0.1f;
    default: throw new System.ArgumentException("Input Axis " + axisName + " is not setup.");
   }
  }

  // ---- driven by the Player and tests ----
  /// <summary>Presses or releases a key; seen by scripts from the next frame on.</summary>
  internal static void SetKey(KeyCode key, bool down) {
   if (!Valid(key)) return;
   int k = (int)key;
   if (down && !held[k]) pressedSince[k] = true;
   if (!down && held[k]) releasedSince[k] = true;
   held[k] = down;
  }
  /// <summary>Mouse button 0 (left), 1 (right) or 2 (middle).</summary>
  internal static void SetMouseButton(int button, bool down) => SetKey(MouseKey(button), down);
  internal static void AddScroll(float delta) => pendingScroll += delta;
  /// <summary>Begins, moves or ends one finger (position null keeps the last one); deltaPosition follows from moves.</summary>
  internal static void SetTouch(int fingerId, TouchPhase phase, Vector2? position) {
   int i = live.FindIndex(t => t.fingerId == fingerId);
   if (i < 0) {
    if (phase != TouchPhase.Began) return;
    live.Add(new Touch { fingerId = fingerId, position = position ?? (Vector2)mousePosition, phase = TouchPhase.Began });
    return;
   }
   var t = live[i];
   var to = position ?? t.position;
   t.deltaPosition = new Vector2(t.deltaPosition.x + to.x - t.position.x, t.deltaPosition.y + to.y - t.position.y);
   t.position = to;
   // A finger that began since the last frame still shows Began once.
   t.phase = phase == TouchPhase.Moved && t.phase == TouchPhase.Began ? TouchPhase.Began : phase;
   live[i] = t;
  }

  /// <summary>Start of a frame: latches what changed since the previous frame.</summary>
  internal static void BeginFrame() {
   anyKeyDown = false;
   for (int k = 0; k < Keys; k++) {
    frameHeld[k] = held[k]; frameDown[k] = pressedSince[k]; frameUp[k] = releasedSince[k];
    pressedSince[k] = releasedSince[k] = false;
    anyKeyDown |= frameDown[k];
   }
   mouseDeltaX = mousePosition.x - lastMouse.x; mouseDeltaY = mousePosition.y - lastMouse.y; lastMouse = mousePosition;
   frameScroll = pendingScroll; pendingScroll = 0;
   frameTouches = live.ToArray();
   live.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
   for (int i = 0; i < live.Count; i++) { var t = live[i]; t.phase = TouchPhase.Stationary; t.deltaPosition = new Vector2(0, 0); live[i] = t; }
  }

  /// <summary>End of a frame: nothing is down, up or moving between frames.</summary>
  internal static void EndFrame() {
   System.Array.Clear(frameDown); System.Array.Clear(frameUp);
   anyKeyDown = false; frameScroll = 0; mouseDeltaX = mouseDeltaY = 0;
  }

  static bool Valid(KeyCode key) => key > KeyCode.None && (int)key < Keys;
  static KeyCode MouseKey(int button) => button >= 0 && button <= 2 ? KeyCode.Mouse0 + button : KeyCode.None;
  static float Pair(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1f : 0f;
 }
}
