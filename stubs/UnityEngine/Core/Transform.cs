// Engine stand-in: Transform — local position/rotation/scale, parenting, and world maths through the parent chain.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
 public class Transform : Component, IEnumerable {
  internal Vector3 m_LocalPosition = Vector3.zero, m_LocalScale = Vector3.one;
  internal Quaternion m_LocalRotation = Quaternion.identity;
  internal Transform m_Parent;
  internal List<Transform> m_Children = new List<Transform>();

  protected internal Transform() { }

  public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
  public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
  public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }

  public Vector3 position {
   get => m_Parent is null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
   set => m_LocalPosition = m_Parent is null ? value : m_Parent.InverseTransformPoint(value);
  }
  public Quaternion rotation {
   get => m_Parent is null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
   set => m_LocalRotation = m_Parent is null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
  }
  public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
  /// <summary>World scale, ignoring the skew that rotated, non-uniformly scaled parents cause.</summary>
  public Vector3 lossyScale => m_Parent is null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

  public Vector3 forward => rotation * Vector3.forward;
  public Vector3 right => rotation * Vector3.right;
  public Vector3 up => rotation * Vector3.up;

  public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.rotation = rotation; this.position = position; }

  public Vector3 TransformPoint(Vector3 p) {
   var v = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
   return m_Parent is null ? v : m_Parent.TransformPoint(v);
  }
  public Vector3 InverseTransformPoint(Vector3 p) {
   var v = m_Parent is null ? p : m_Parent.InverseTransformPoint(p);
   return Divide(Quaternion.Inverse(m_LocalRotation) * (v - m_LocalPosition), m_LocalScale);
  }

  public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
  public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
   var d = worldPosition - position;
   if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d, worldUp);
  }

  public Transform parent { get => m_Parent; set => SetParent(value, true); }
  public Transform root { get { var t = this; while (t.m_Parent is not null) t = t.m_Parent; return t; } }
  public int childCount => m_Children.Count;
  /// <summary>
  /// An index out of range throws the List's ArgumentOutOfRangeException here, where Unity throws a
  /// UnityException ("Transform child out of bounds").
  /// </summary>
  public Transform GetChild(int index) => m_Children[index];
  /// <summary>A descendant by name path ("a/b/c"), searching direct children at each step, inactive ones too.</summary>
  public Transform Find(string n) {
   var t = this;
   foreach (var part in n.Split('/')) {
    Transform next = null;
    foreach (var c in t.m_Children) if (c.name == part) { next = c; break; }
    if (next is null) return null;
    t = next;
   }
   return t;
  }
  public bool IsChildOf(Transform parent) {
   for (var t = this; t is not null; t = t.m_Parent) if (ReferenceEquals(t, parent)) return true;
   return false;
  }
  /// <summary>
  /// Enumerates a snapshot of the child list, so children reparented during the loop are still
  /// visited; Unity's enumerator walks the live list by index.
  /// </summary>
  public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

  public void SetParent(Transform p) => SetParent(p, true);
  /// <summary>worldPositionStays keeps world position, rotation and (approximately) scale; otherwise the local values stay.</summary>
  public void SetParent(Transform p, bool worldPositionStays) {
   if (p is null || p.destroyed) p = null;
   if (ReferenceEquals(p, m_Parent) || destroyed) return;
   if (p is not null && p.IsChildOf(this)) { Debug.LogError("SetParent: '" + name + "' cannot become a child of itself or of its own child"); return; }
   bool wasLive = m_GameObject is not null && m_GameObject.Live;
   Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
   m_Parent?.m_Children.Remove(this);
   m_Parent = p;
   p?.m_Children.Add(this);
   if (worldPositionStays) { rotation = wr; position = wp; m_LocalScale = p is null ? ws : Divide(ws, p.lossyScale); }
   if (m_GameObject is not null) Lifecycle.LiveChanged(m_GameObject, wasLive);
  }

  static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(b.x != 0f ? a.x / b.x : 0f, b.y != 0f ? a.y / b.y : 0f, b.z != 0f ? a.z / b.z : 0f);

  internal override void ResetForClone(GameObject owner) { base.ResetForClone(owner); m_Parent = null; m_Children = new List<Transform>(); }
 }
}
