// Engine stand-in: Button, invoking onClick when clicked (UiQuery.Click, the input module, Enter when selected).
using UnityEngine.Events;
namespace UnityEngine.UI {
 public class Button : Selectable {
  public UnityEvent onClick = new UnityEvent();
 }
}
