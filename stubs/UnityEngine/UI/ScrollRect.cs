// Engine stand-in: ScrollRect, a scrolling list's settings (its content stays where the code puts it).
namespace UnityEngine.UI {
 public class ScrollRect : UnityEngine.EventSystems.UIBehaviour {
  public RectTransform content;
  public bool horizontal = true, vertical = true;
 }
}
