// Engine stand-in: Instantiate — copies a GameObject tree and its components, remapping references into the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
 internal static class Cloner {
  static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

  internal static T Instantiate<T>(T original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation) where T : Object {
   if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
   if (original.destroyed) throw new ArgumentException("The Object you want to instantiate has been destroyed.");
   if (parent is not null && parent.destroyed) parent = null;
   switch (original) {
    case GameObject go: return (T)(Object)CloneTree(go, parent, worldPositionStays, position, rotation, out _);
    case Component c: CloneTree(c.gameObject, parent, worldPositionStays, position, rotation, out var map); return (T)map[c];
    default:
     var copy = original.CloneForInstantiate();
     copy.NewIdentity(); copy.name = original.name + "(Clone)";
     return (T)copy;
   }
  }

  static GameObject CloneTree(GameObject source, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation, out Dictionary<Object, Object> map) {
   map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
   var clones = new List<GameObject>();
   var root = Copy(source, null, map, clones);
   foreach (var pair in map) if (pair.Value is Component c) Remap(c, map);
   root.name = source.name + "(Clone)";
   Transform st = source.transform, rt = root.transform;
   if (parent is not null) { rt.m_Parent = parent; parent.m_Children.Add(rt); }
   if (position.HasValue) { rt.rotation = rotation ?? Quaternion.identity; rt.position = position.Value; }
   else if (parent is null || worldPositionStays) {
    var scale = st.lossyScale; var parentScale = parent is null ? Vector3.one : parent.lossyScale;
    rt.rotation = st.rotation; rt.position = st.position;
    rt.m_LocalScale = new Vector3(parentScale.x != 0 ? scale.x / parentScale.x : 0, parentScale.y != 0 ? scale.y / parentScale.y : 0, parentScale.z != 0 ? scale.z / parentScale.z : 0);
   }
   foreach (var g in clones) { Lifecycle.Register(g); foreach (var c in g.components) if (c is Behaviour b) Lifecycle.Register(b); }
   Lifecycle.LiveChanged(root, false);
   return root;
  }

  static GameObject Copy(GameObject source, Transform parentCopy, Dictionary<Object, Object> map, List<GameObject> clones) {
   var g = GameObject.Shell(source);
   map[source] = g; clones.Add(g);
   foreach (var c in source.components) {
    if (c.destroyed) continue;
    // The copy comes from CloneForInstantiate, by default a MemberwiseClone that carries every
    // field of the original, private and non-serialized ones included, whereas Unity's Instantiate
    // copies only serialized fields and leaves the rest at their initial values.
    var copy = (Component)c.CloneForInstantiate();
    copy.ResetForClone(g); g.AttachClone(copy); map[c] = copy;
   }
   if (parentCopy is not null) { g.transform.m_Parent = parentCopy; parentCopy.m_Children.Add(g.transform); }
   foreach (var child in source.transform.m_Children.ToArray())
    if (!child.m_GameObject.destroyed) Copy(child.m_GameObject, g.transform, map, clones);
   return g;
  }

  /// <summary>Fields declared below the engine's base classes: references into the copied tree point at the copies;
  /// arrays and lists are copied (with the same remapping) so the copy does not share them.</summary>
  static void Remap(Component c, Dictionary<Object, Object> map) {
   foreach (var f in Fields(c.GetType())) {
    var value = f.GetValue(c);
    switch (value) {
     case Object o: if (map.TryGetValue(o, out var to)) f.SetValue(c, to); break;
     case Array a:
      var array = (Array)a.Clone();
      if (array.Rank == 1 && !array.GetType().GetElementType().IsValueType)
       for (int i = 0; i < array.Length; i++) if (array.GetValue(i) is Object e && map.TryGetValue(e, out var r)) array.SetValue(r, i);
      f.SetValue(c, array);
      break;
     // Only arrays and List<T> are duplicated, so any other reference-type field, such as a
     // dictionary, stays shared between original and copy, whereas Unity gives the copy its own
     // serialized data.
     case IList list when list.GetType().IsGenericType && list.GetType().GetGenericTypeDefinition() == typeof(List<>):
      var copy = (IList)Activator.CreateInstance(list.GetType(), list);
      for (int i = 0; i < copy.Count; i++) if (copy[i] is Object e && map.TryGetValue(e, out var r)) copy[i] = r;
      f.SetValue(c, copy);
      break;
    }
   }
  }

  static FieldInfo[] Fields(Type type) {
   lock (fieldCache) {
    if (fieldCache.TryGetValue(type, out var fields)) return fields;
    var list = new List<FieldInfo>();
    for (var t = type; t != null && t != typeof(Transform) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
     foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) list.Add(f);
    return fieldCache[type] = list.ToArray();
   }
  }
 }
}
