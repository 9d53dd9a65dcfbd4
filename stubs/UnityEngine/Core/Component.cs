// Engine stand-in: Component — something attached to a GameObject; lookups forward to its GameObject.
namespace UnityEngine {
 public class Component : Object {
  [System.ThreadStatic] internal static GameObject attaching;
  internal GameObject m_GameObject;
  public Component() { m_GameObject = attaching; }

  public GameObject gameObject => m_GameObject;
  public Transform transform => m_GameObject?.transform;
  public string tag { get => m_GameObject?.tag; set { if (m_GameObject != null) m_GameObject.tag = value; } }
  internal override string GetName() => m_GameObject != null ? m_GameObject.name : base.GetName();
  internal override void SetName(string value) { if (m_GameObject != null) m_GameObject.name = value; else base.SetName(value); }
  public bool CompareTag(string tag) => m_GameObject != null && m_GameObject.CompareTag(tag);

  /// <summary>
  /// T goes unchecked: a type that is neither a component nor an interface yields default here,
  /// where Unity throws an ArgumentException.
  /// </summary>
  public T GetComponent<T>() => m_GameObject != null ? m_GameObject.GetComponent<T>() : default;
  public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject != null ? m_GameObject.GetComponentInChildren<T>(includeInactive) : default;
  public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject != null ? m_GameObject.GetComponentsInChildren<T>(includeInactive) : new T[0];
  public T GetComponentInParent<T>(bool includeInactive = false) => m_GameObject != null ? m_GameObject.GetComponentInParent<T>(includeInactive) : default;

  /// <summary>Engine bookkeeping reset on a fresh copy made by Instantiate.</summary>
  internal virtual void ResetForClone(GameObject owner) { NewIdentity(); m_GameObject = owner; }
 }
}
