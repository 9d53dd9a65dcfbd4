// Engine stand-in: UnityEngine.Object — identity, "destroyed equals null", Destroy, Instantiate, finding objects.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine {
 public class Object {
  static int lastId;
  int instanceId = Interlocked.Increment(ref lastId);
  string m_Name = "";
  internal bool destroyed, destroyQueued, dying;

  public string name { get => GetName(); set => SetName(value); }
  internal virtual string GetName() => m_Name;
  internal virtual void SetName(string value) => m_Name = value;
  public int GetInstanceID() => instanceId;
  public override string ToString() => name + " (" + GetType().FullName + ")";
  public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
  public override int GetHashCode() => instanceId;

  static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
  public static bool operator ==(Object a, Object b) {
   if (ReferenceEquals(a, b)) return true;
   if (ReferenceEquals(a, null)) return !Alive(b);
   if (ReferenceEquals(b, null)) return !Alive(a);
   return false;
  }
  public static bool operator !=(Object a, Object b) => !(a == b);
  public static implicit operator bool(Object o) => Alive(o);

  /// <summary>Copy used by Instantiate for everything that is not a GameObject or Component; areas override it
  /// when their reference-type state must not be shared.</summary>
  internal virtual Object CloneForInstantiate() => (Object)MemberwiseClone();
  /// <summary>Called once when the object is really destroyed.</summary>
  internal virtual void OnEngineDestroy() { }
  internal void NewIdentity() { instanceId = Interlocked.Increment(ref lastId); destroyed = destroyQueued = dying = false; }

  /// <summary>Destroys at the end of the frame (or t seconds later).</summary>
  public static void Destroy(Object obj, float t = 0f) => Lifecycle.QueueDestroy(obj, t);

  public static T Instantiate<T>(T original) where T : Object => Cloner.Instantiate(original, null, true, null, null);
  public static T Instantiate<T>(T original, Transform parent) where T : Object => Cloner.Instantiate(original, parent, true, null, null);
  public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => Cloner.Instantiate(original, parent, worldPositionStays, null, null);
  public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Cloner.Instantiate(original, null, true, position, rotation);

  /// <summary>A live component (or GameObject) of type T on an active object in the scene, or null.</summary>
  public static T FindAnyObjectByType<T>() where T : Object { var all = FindAll<T>(); return all.Count > 0 ? all[0] : null; }

  /// <summary>For other areas: every live T (GameObject or component) in the scene, in creation order.</summary>
  internal static List<T> FindAll<T>(bool includeInactive = false) where T : class {
   var found = new List<T>();
   foreach (var go in Lifecycle.Objects) {
    if (go.destroyed || go.InAsset || !includeInactive && !go.activeInHierarchy) continue;
    if (go is T g) found.Add(g);
    foreach (var c in go.components) if (c is T t && !c.destroyed) found.Add(t);
   }
   return found;
  }
 }
}
