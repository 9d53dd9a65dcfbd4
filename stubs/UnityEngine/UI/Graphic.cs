// Engine stand-in: Graphic and MaskableGraphic, the base of everything a canvas draws (colour, raycast target).
namespace UnityEngine.UI {
 [RequireComponent(typeof(RectTransform))]
 public class Graphic : UnityEngine.EventSystems.UIBehaviour {
  public Color color = Color.white;
  public bool raycastTarget = true;
  public RectTransform rectTransform => transform as RectTransform;
 }
 public class MaskableGraphic : Graphic { }
}
