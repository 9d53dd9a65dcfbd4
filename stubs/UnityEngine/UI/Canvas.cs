// Engine stand-in: Canvas, the root of a UI tree (screen-space overlay unless set otherwise).
namespace UnityEngine {
 public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
 [RequireComponent(typeof(RectTransform))]
 public class Canvas : Behaviour {
  public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
  public int sortingOrder;
  /// <summary>Pixels per canvas unit, from the CanvasScaler on the same object.</summary>
  internal float ScreenScale { get { var s = GetComponent<UI.CanvasScaler>(); return s && s.enabled ? s.Scale(new Vector2(Screen.width, Screen.height)) : 1; } }
 }
}
