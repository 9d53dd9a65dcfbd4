// Engine stand-in: EventSystem, the current selection and pointer-over-UI tests.
using UnityEngine.UI;
namespace UnityEngine.EventSystems {
 public class EventSystem : UIBehaviour {
  static EventSystem active;
  GameObject selected;
  /// <summary>The event system in use: the last one set, else the first live, active and enabled one.</summary>
  public static EventSystem current {
   get {
    if (active && active.isActiveAndEnabled) return active;
    foreach (var e in UiQuery.Live<EventSystem>()) if (e.isActiveAndEnabled) return active = e;
    return null;
   }
   set => active = value;
  }
  public GameObject currentSelectedGameObject => selected ? selected : null;
  public void SetSelectedGameObject(GameObject selected) => this.selected = selected;
  /// <summary>True when the mouse is over a UI raycast target.</summary>
  public bool IsPointerOverGameObject() => UiQuery.RaycastAt(Input.mousePosition);
  /// <summary>For a touch's fingerId: true when that touch is over a UI raycast target; negative ids mean the mouse.</summary>
  public bool IsPointerOverGameObject(int pointerId) {
   if (pointerId < 0) return IsPointerOverGameObject();
   foreach (var t in Input.touches) if (t.fingerId == pointerId) return UiQuery.RaycastAt(t.position);
   return false;
  }
 }
}
