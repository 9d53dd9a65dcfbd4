// Engine stand-in: Bounds, an axis-aligned box (center and extents).
using System;
namespace UnityEngine {
 public struct Bounds {
  public Vector3 center { get; set; }
  public Vector3 extents { get; set; }
  public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * .5f; }
  public Vector3 size => extents * 2f;
  public Vector3 min => center - extents;
  public Vector3 max => center + extents;
  void SetMinMax(Vector3 min, Vector3 max) { extents = (max - min) * .5f; center = min + extents; }
  public void Encapsulate(Vector3 p) => SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p));
  public void Encapsulate(Bounds b) { Encapsulate(b.center - b.extents); Encapsulate(b.center + b.extents); }
  public bool Contains(Vector3 p) { Vector3 a = min, b = max; return p.x >= a.x && p.x <= b.x && p.y >= a.y && p.y <= b.y && p.z >= a.z && p.z <= b.z; }
  public bool IntersectRay(Ray ray) => IntersectRay(ray, out _);
  // Slab test; distance is 0 when the origin is inside, negative never.
  public bool IntersectRay(Ray ray, out float distance) {
   float tmin = 0f, tmax = float.PositiveInfinity; Vector3 o = ray.origin, d = ray.direction, a = min, b = max;
   for (int i = 0; i < 3; i++) {
    if (Math.Abs(d[i]) < 1e-12f) { if (o[i] < a[i] || o[i] > b[i]) { distance = 0f; return false; } continue; }
    float t1 = (a[i] - o[i]) / d[i], t2 = (b[i] - o[i]) / d[i]; if (t1 > t2) (t1, t2) = (t2, t1);
    tmin = Math.Max(tmin, t1); tmax = Math.Min(tmax, t2); if (tmin > tmax) { distance = 0f; return false; }
   }
   distance = tmin; return true;
  }
  public override string ToString() => $"Center: {center}, Extents: {extents}";
 }
}
