// Engine stand-in: UnityAction and UnityEvent, the listener lists UI controls invoke.
using System.Collections.Generic;
namespace UnityEngine.Events {
 public delegate void UnityAction();
 public class UnityEvent {
  readonly List<UnityAction> listeners = new List<UnityAction>();
  public void AddListener(UnityAction call) { if (call != null) listeners.Add(call); }
  /// <summary>Calls every listener in the order added; a listener added or removed during the call takes effect next time.</summary>
  public void Invoke() { foreach (var call in listeners.ToArray()) call(); }
 }
}
