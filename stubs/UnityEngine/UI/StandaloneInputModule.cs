// Engine stand-in: StandaloneInputModule, turning mouse, touch and Enter into selection and button clicks.
using System.Collections.Generic;
using UnityEngine.UI;
namespace UnityEngine.EventSystems {
 [RequireComponent(typeof(EventSystem))]
 public class StandaloneInputModule : UIBehaviour {
  readonly Dictionary<int, Selectable> pressed = new Dictionary<int, Selectable>();
  void Update() {
   var events = GetComponent<EventSystem>();
   if (!events || EventSystem.current != events) return;
   if (Input.touchCount > 0) {
    foreach (var t in Input.touches) {
     if (t.phase == TouchPhase.Began) Press(events, t.fingerId, t.position);
     else if (t.phase == TouchPhase.Ended) Release(t.fingerId, t.position);
     else if (t.phase == TouchPhase.Canceled) pressed.Remove(t.fingerId);
    }
   } else {
    if (Input.GetMouseButtonDown(0)) Press(events, -1, Input.mousePosition);
    if (Input.GetMouseButtonUp(0)) Release(-1, Input.mousePosition);
   }
   // Submit: Enter presses the selected button.
   if (Input.GetKeyDown(KeyCode.Return)) { var s = events.currentSelectedGameObject; var b = s ? s.GetComponent<Button>() : null; if (b) UiQuery.Press(b); }
  }
  static Selectable Target(Vector2 at) { var hit = UiQuery.RaycastAt(at); return hit ? UiQuery.InParents<Selectable>(hit.transform) : null; }
  // A press selects the interactable control under it, or clears the selection.
  void Press(EventSystem events, int id, Vector2 at) {
   var target = Target(at); if (target && !target.interactable) target = null;
   pressed[id] = target; events.SetSelectedGameObject(target ? target.gameObject : null);
  }
  // A release over the same button that was pressed clicks it.
  void Release(int id, Vector2 at) {
   if (!pressed.Remove(id, out var target) || !target) return;
   if (target is Button b && Target(at) == target) UiQuery.Press(b);
  }
 }
}
