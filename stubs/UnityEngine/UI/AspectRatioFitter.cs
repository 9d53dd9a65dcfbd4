// Engine stand-in: AspectRatioFitter, sizing its RectTransform to an aspect ratio each frame.
namespace UnityEngine.UI {
 [RequireComponent(typeof(RectTransform))]
 public class AspectRatioFitter : UnityEngine.EventSystems.UIBehaviour {
  public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }
  public AspectMode aspectMode;
  public float aspectRatio = 1;
  void Update() {
   var rect = transform as RectTransform; if (!rect || aspectRatio <= 0) return;
   var size = rect.rect.size;
   switch (aspectMode) {
    case AspectMode.WidthControlsHeight: rect.sizeDelta = new Vector2(rect.sizeDelta.x, rect.sizeDelta.y + size.x / aspectRatio - size.y); break;
    case AspectMode.HeightControlsWidth: rect.sizeDelta = new Vector2(rect.sizeDelta.x + size.y * aspectRatio - size.x, rect.sizeDelta.y); break;
    case AspectMode.FitInParent: case AspectMode.EnvelopeParent:
     var p = rect.parent as RectTransform; if (!p) return;
     var room = p.rect.size; var fit = new Vector2(room.x, room.x / aspectRatio);
     if ((fit.y > room.y) == (aspectMode == AspectMode.FitInParent)) fit = new Vector2(room.y * aspectRatio, room.y);
     rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one; rect.anchoredPosition = Vector2.zero; rect.sizeDelta = fit - room;
     break;
   }
  }
 }
}
