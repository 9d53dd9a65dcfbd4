// Engine stand-in: Collider and its box, sphere and capsule shapes (world shape from the transform's position, rotation and lossyScale).
using System;
using System.Collections.Generic;
namespace UnityEngine {
 public class Collider : Component {
  /// <summary>Colliders that take part in queries now: enabled, on objects active in the scene (not prefab assets).</summary>
  internal static List<Collider> Live() => FindAll<Collider>().FindAll(c => c.enabled);
  public bool enabled { get; set; } = true;
  public bool isTrigger { get; set; }
  /// <summary>World-space axis-aligned box around the collider.</summary>
  public Bounds bounds => WorldBounds();
  /// <summary>
  /// The bounds property reads this shape even when the collider is disabled or its object is
  /// inactive; Unity instead returns an empty box for a disabled collider or an inactive object.
  /// </summary>
  internal virtual Bounds WorldBounds() => new Bounds(transform.position, Vector3.zero);
  /// <summary>First entry of a ray (unit direction) into this shape grown by radius; false if it starts inside or misses.</summary>
  internal virtual bool Cast(Vector3 origin, Vector3 direction, float radius, out float distance, out Vector3 normal) { distance = 0; normal = default; return false; }

  internal Vector3 WorldCenter(Vector3 local) => transform.position + transform.rotation * Vector3.Scale(local, transform.lossyScale);
  internal static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
  internal static Vector3 Axis(int i) => i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward;

  internal static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t, out Vector3 n) {
   t = 0; n = default; var oc = o - c;
   float b = Vector3.Dot(oc, d), cc = Vector3.Dot(oc, oc) - r * r;
   if (cc < 0f) return false;
   float disc = b * b - cc; if (disc < 0f) return false;
   t = -b - (float)Math.Sqrt(disc); if (t < 0f) return false;
   n = (o + d * t - c).normalized; return true;
  }
  internal static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t, out Vector3 n) {
   t = float.PositiveInfinity; n = default;
   var axis = b - a; float len = axis.magnitude; var u = len > 1e-6f ? axis / len : Vector3.up;
   var m = o - a; float s0 = Mathf.Clamp(Vector3.Dot(m, u), 0f, len);
   if ((m - u * s0).sqrMagnitude < r * r) return false; // starts inside
   var dp = d - u * Vector3.Dot(d, u); var mp = m - u * Vector3.Dot(m, u);
   float qa = Vector3.Dot(dp, dp), qb = Vector3.Dot(mp, dp), qc = Vector3.Dot(mp, mp) - r * r;
   if (qa > 1e-12f) {
    float disc = qb * qb - qa * qc;
    if (disc >= 0f) {
     float tc = (-qb - (float)Math.Sqrt(disc)) / qa, s = Vector3.Dot(m + d * tc, u);
     if (tc >= 0f && s >= 0f && s <= len) { t = tc; n = ((m + d * tc - u * s) / r).normalized; }
    }
   }
   if (RaySphere(o, d, a, r, out var ta, out var na) && ta < t) { t = ta; n = na; }
   if (RaySphere(o, d, b, r, out var tb, out var nb) && tb < t) { t = tb; n = nb; }
   return !float.IsPositiveInfinity(t);
  }
  /// <summary>Capsule end-sphere centres and radius in world space (direction 0/1/2 = local x/y/z).</summary>
  internal void CapsuleWorld(Vector3 center, float radius, float height, int direction, out Vector3 a, out Vector3 b, out float r) {
   var s = Abs(transform.lossyScale); float along = s[direction], across = Math.Max(s[(direction + 1) % 3], s[(direction + 2) % 3]);
   r = radius * across; float half = Math.Max(height * along * .5f, r) - r;
   var c = WorldCenter(center); var u = transform.rotation * Axis(direction);
   a = c - u * half; b = c + u * half;
  }
  internal static Bounds CapsuleBounds(Vector3 a, Vector3 b, float r) { var box = new Bounds(a, Vector3.one * 2f * r); box.Encapsulate(new Bounds(b, Vector3.one * 2f * r)); return box; }
 }

 public class BoxCollider : Collider {
  public Vector3 center { get; set; }
  public Vector3 size { get; set; } = Vector3.one;
  void Frame(out Vector3 c, out Vector3 half, out Quaternion rotation) {
   c = WorldCenter(center); half = Vector3.Scale(Abs(size), Abs(transform.lossyScale)) * .5f; rotation = transform.rotation;
  }
  internal override Bounds WorldBounds() {
   Frame(out var c, out var half, out var q);
   Vector3 x = Abs(q * new Vector3(half.x, 0, 0)), y = Abs(q * new Vector3(0, half.y, 0)), z = Abs(q * new Vector3(0, 0, half.z));
   return new Bounds(c, (x + y + z) * 2f);
  }
  internal override bool Cast(Vector3 o, Vector3 d, float radius, out float distance, out Vector3 normal) {
   distance = 0; normal = default; Frame(out var c, out var half, out var q);
   float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; var rel = o - c;
   for (int i = 0; i < 3; i++) {
    var u = q * Axis(i); float h = half[i] + radius, oi = Vector3.Dot(rel, u), di = Vector3.Dot(d, u);
    if (Math.Abs(di) < 1e-9f) { if (Math.Abs(oi) > h) return false; continue; }
    float t1 = (-h - oi) / di, t2 = (h - oi) / di;
    if (t1 > t2) (t1, t2) = (t2, t1);
    if (t1 > tmin) { tmin = t1; normal = di > 0 ? -u : u; }
    tmax = Math.Min(tmax, t2);
    if (tmin > tmax) return false;
   }
   if (tmin < 0f) return false; // starts inside, or behind
   distance = tmin; return true;
  }
 }

 public class SphereCollider : Collider {
  public Vector3 center { get; set; }
  public float radius { get; set; } = .5f;
  float WorldRadius { get { var s = Abs(transform.lossyScale); return radius * Math.Max(s.x, Math.Max(s.y, s.z)); } }
  internal override Bounds WorldBounds() => new Bounds(WorldCenter(center), Vector3.one * 2f * WorldRadius);
  internal override bool Cast(Vector3 o, Vector3 d, float r, out float distance, out Vector3 normal) =>
   RaySphere(o, d, WorldCenter(center), WorldRadius + r, out distance, out normal);
 }

 public class CapsuleCollider : Collider {
  public Vector3 center { get; set; }
  public float radius { get; set; } = .5f;
  public float height { get; set; } = 2f;
  /// <summary>Axis of the capsule: 0 = x, 1 = y, 2 = z.</summary>
  public int direction { get; set; } = 1;
  internal override Bounds WorldBounds() { CapsuleWorld(center, radius, height, direction, out var a, out var b, out var r); return CapsuleBounds(a, b, r); }
  internal override bool Cast(Vector3 o, Vector3 d, float extra, out float distance, out Vector3 normal) {
   CapsuleWorld(center, radius, height, direction, out var a, out var b, out var r);
   return RayCapsule(o, d, a, b, r + extra, out distance, out normal);
  }
 }
}
