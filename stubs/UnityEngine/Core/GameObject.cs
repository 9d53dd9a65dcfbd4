// Engine stand-in: GameObject — name, tag, layer, active state and the list of its components (Transform first).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine {
 public sealed class GameObject : Object {
  internal readonly List<Component> components = new List<Component>();
  Transform m_Transform;
  bool m_ActiveSelf = true;
  /// <summary>Set on the root of a loaded prefab asset (Resources): its tree is outside the scene and gets no messages.</summary>
  internal bool isAsset;

  public GameObject(string name) {
   this.name = name;
   m_Transform = new Transform { m_GameObject = this };
   components.Add(m_Transform);
   Lifecycle.Register(this);
  }
  public GameObject(string name, params Type[] components) : this(name) { foreach (var t in components) AddComponent(t); }
  GameObject(GameObject original) { name = original.name; m_ActiveSelf = original.m_ActiveSelf; tag = original.tag; layer = original.layer; }
  /// <summary>For Instantiate: an unregistered copy without components; the cloner fills them in and registers it.</summary>
  internal static GameObject Shell(GameObject original) => new GameObject(original);
  internal void AttachClone(Component c) { components.Add(c); if (c is Transform t) m_Transform = t; }

  public Transform transform => m_Transform;
  public string tag { get; set; } = "Untagged";
  public int layer { get; set; }
  public bool CompareTag(string tag) => this.tag == tag;

  public bool activeSelf => m_ActiveSelf;
  public bool activeInHierarchy { get { for (var t = m_Transform; t is not null; t = t.m_Parent) if (!t.m_GameObject.m_ActiveSelf) return false; return true; } }
  internal bool InAsset { get { var r = m_Transform.root.m_GameObject; return r.isAsset; } }
  /// <summary>Active in a scene (not in an asset) and not destroyed: its behaviours get messages.</summary>
  internal bool Live => !destroyed && activeInHierarchy && !InAsset;
  public void SetActive(bool value) {
   if (m_ActiveSelf == value || destroyed) return;
   bool wasLive = Live;
   m_ActiveSelf = value;
   Lifecycle.LiveChanged(this, wasLive);
  }

  public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
  /// <summary>Adds its [RequireComponent] types first; a Transform subclass (RectTransform) replaces the Transform.
  /// On an active object Awake and OnEnable run at once, Start before the next Update.</summary>
  internal Component AddComponent(Type type) {
   if (destroyed || type == null) return null;
   if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract) { Debug.LogError("AddComponent: cannot add " + type); return null; }
   foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
    if (r.m_Type0 != null && r.m_Type0 != type && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
   if (typeof(Transform).IsAssignableFrom(type)) return type.IsInstanceOfType(m_Transform) ? m_Transform : ReplaceTransform(type);
   var c = Create(type);
   components.Add(c);
   if (c is Behaviour b) { Lifecycle.Register(b); Lifecycle.Refresh(b); }
   return c;
  }

  Component Create(Type type) {
   var previous = Component.attaching; Component.attaching = this;
   try { var c = (Component)Activator.CreateInstance(type, true); c.m_GameObject = this; return c; }
   catch (TargetInvocationException e) when (e.InnerException != null) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
   finally { Component.attaching = previous; }
  }

  Transform ReplaceTransform(Type type) {
   var old = m_Transform; var t = (Transform)Create(type);
   t.m_LocalPosition = old.m_LocalPosition; t.m_LocalRotation = old.m_LocalRotation; t.m_LocalScale = old.m_LocalScale;
   t.m_Parent = old.m_Parent; t.m_Children = old.m_Children;
   if (t.m_Parent is not null) t.m_Parent.m_Children[t.m_Parent.m_Children.IndexOf(old)] = t;
   foreach (var child in t.m_Children) child.m_Parent = t;
   old.m_Parent = null; old.m_Children = new List<Transform>(); old.destroyed = true;
   components[0] = t; m_Transform = t;
   return t;
  }

  public T GetComponent<T>() { foreach (var c in components) if (c is T t && !c.destroyed) return t; return default; }
  internal Component GetComponent(Type type) { foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c; return null; }
  public T GetComponentInChildren<T>(bool includeInactive = false) {
   foreach (var go in Tree(includeInactive)) { var c = go.GetComponent<T>(); if (c != null) return c; }
   return default;
  }
  public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
   var found = new List<T>();
   foreach (var go in Tree(includeInactive)) foreach (var c in go.components) if (c is T t && !c.destroyed) found.Add(t);
   return found.ToArray();
  }
  public T GetComponentInParent<T>(bool includeInactive = false) {
   for (var t = m_Transform; t is not null; t = t.m_Parent) {
    var go = t.m_GameObject;
    if (!includeInactive && !go.activeInHierarchy) continue;
    var c = go.GetComponent<T>(); if (c != null) return c;
   }
   return default;
  }

  /// <summary>This object and its descendants, depth first; inactive ones only when asked.</summary>
  List<GameObject> Tree(bool includeInactive) => includeInactive || activeInHierarchy ? Subtree(includeInactive) : new List<GameObject>();
  /// <summary>This object (whatever its own state) and its descendants; with all=false only through active children.</summary>
  internal List<GameObject> Subtree(bool all) { var list = new List<GameObject>(); Collect(this, all, list); return list; }
  static void Collect(GameObject go, bool includeInactive, List<GameObject> list) {
   list.Add(go);
   foreach (var child in go.m_Transform.m_Children) {
    var cg = child.m_GameObject;
    if (!cg.destroyed && (includeInactive || cg.m_ActiveSelf)) Collect(cg, includeInactive, list);
   }
  }

  public static GameObject CreatePrimitive(PrimitiveType type) => Primitives.Create(type);
 }
}
