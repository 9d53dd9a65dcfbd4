// Engine stand-in: Screen (size 1440×900 unless set by the Player/tests, safe area, full-screen mode).
namespace UnityEngine {
 public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

 public static class Screen {
  static Rect? safe;
  public static int width { get; private set; } = 1440;
  public static int height { get; private set; } = 900;
  /// <summary>The whole screen unless a test sets a narrower area (a notch).</summary>
  public static Rect safeArea { get => safe ?? new Rect(0, 0, width, height); internal set => safe = value; }
  public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
  public static bool fullScreen {
   get => fullScreenMode != FullScreenMode.Windowed;
   set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
  }

  /// <summary>Back to the full screen as safe area.</summary>
  internal static void ResetSafeArea() => safe = null;
 }
}
