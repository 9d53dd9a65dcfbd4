// Engine stand-in: Selectable and ColorBlock, the interactable, selectable base of controls.
using UnityEngine.EventSystems;
namespace UnityEngine.UI {
 public struct ColorBlock {
  public Color highlightedColor, pressedColor, selectedColor;
 }
 public class Selectable : UIBehaviour {
  public bool interactable = true;
  public Graphic targetGraphic;
  public ColorBlock colors = new ColorBlock { highlightedColor = new Color(.96f, .96f, .96f), pressedColor = new Color(.78f, .78f, .78f), selectedColor = new Color(.96f, .96f, .96f) };
  /// <summary>Makes this the event system's selected object.</summary>
  public void Select() { var events = EventSystem.current; if (events) events.SetSelectedGameObject(gameObject); }
 }
}
