// Engine stand-in: RectTransform, the 2D layout rectangle of UI objects (anchors, pivot, sizes, screen corners).
namespace UnityEngine {
 public class RectTransform : Transform {
  public Vector2 anchorMin = new Vector2(.5f, .5f), anchorMax = new Vector2(.5f, .5f), pivot = new Vector2(.5f, .5f);
  public Vector2 sizeDelta = new Vector2(100, 100), anchoredPosition;
  public Vector2 offsetMin {
   get => anchoredPosition - sizeDelta * pivot;
   set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += d * (Vector2.one - pivot); }
  }
  public Vector2 offsetMax {
   get => anchoredPosition + sizeDelta * (Vector2.one - pivot);
   set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += d * pivot; }
  }
  /// <summary>The rectangle in local space (origin at the pivot); a screen-space canvas spans the scaled screen.</summary>
  public Rect rect {
   get {
    Vector2 size; var canvas = RootCanvas;
    if (canvas) size = new Vector2(Screen.width, Screen.height) / canvas.ScreenScale;
    else { var p = parent as RectTransform; size = (anchorMax - anchorMin) * (p ? p.rect.size : Vector2.zero) + sizeDelta; }
    return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
   }
  }
  /// <summary>Corners bottom-left, top-left, top-right, bottom-right, in screen pixels when under a screen-space canvas.</summary>
  public void GetWorldCorners(Vector3[] corners) {
   var r = rect;
   corners[0] = ToScreen(new Vector2(r.xMin, r.yMin)); corners[1] = ToScreen(new Vector2(r.xMin, r.yMax));
   corners[2] = ToScreen(new Vector2(r.xMax, r.yMax)); corners[3] = ToScreen(new Vector2(r.xMax, r.yMin));
  }
  Canvas RootCanvas { get { var c = GetComponent<Canvas>(); return c && c.renderMode != RenderMode.WorldSpace ? c : null; } }
  /// <summary>Where the pivot sits in the parent's local space.</summary>
  Vector2 PivotInParent() {
   var p = parent as RectTransform; if (!p) return anchoredPosition;
   var pr = p.rect; var a = new Vector2(Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x), Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
   return new Vector2(pr.xMin, pr.yMin) + pr.size * a + anchoredPosition;
  }
  /// <summary>A local point carried up the chain of RectTransforms to screen pixels (rotation is not used by UI here).</summary>
  internal Vector2 ToScreen(Vector2 local) {
   RectTransform t = this; var p = local;
   while (true) {
    var canvas = t.RootCanvas;
    if (canvas) { var r = t.rect; return (p - new Vector2(r.xMin, r.yMin)) * canvas.ScreenScale; }
    var s = t.localScale; p = new Vector2(p.x * s.x, p.y * s.y) + t.PivotInParent();
    var up = t.parent as RectTransform; if (!up) return p; t = up;
   }
  }
  /// <summary>The rectangle in screen pixels (y from the bottom).</summary>
  internal Rect ScreenRect { get { var r = rect; Vector2 a = ToScreen(new Vector2(r.xMin, r.yMin)), b = ToScreen(new Vector2(r.xMax, r.yMax)); return new Rect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y)); } }
 }
}
