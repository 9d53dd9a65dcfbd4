// Engine stand-in: CanvasScaler, the canvas scale factor for the screen size.
namespace UnityEngine.UI {
 [RequireComponent(typeof(Canvas))]
 public class CanvasScaler : UnityEngine.EventSystems.UIBehaviour {
  public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
  public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
  public ScaleMode uiScaleMode = ScaleMode.ConstantPixelSize;
  public ScreenMatchMode screenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
  public Vector2 referenceResolution = new Vector2(800, 600);
  public float matchWidthOrHeight, scaleFactor = 1;
  internal float Scale(Vector2 screen) {
   // ConstantPhysicalSize also returns scaleFactor here, while Unity derives the scale from the
   // screen's DPI.
   if (uiScaleMode != ScaleMode.ScaleWithScreenSize) return scaleFactor;
   float w = screen.x / referenceResolution.x, h = screen.y / referenceResolution.y;
   switch (screenMatchMode) {
    case ScreenMatchMode.Expand: return Mathf.Min(w, h);
    case ScreenMatchMode.Shrink: return Mathf.Max(w, h);
    default: return System.MathF.Pow(2, Mathf.Lerp(System.MathF.Log2(w), System.MathF.Log2(h), matchWidthOrHeight));
   }
  }
 }
}
