// Engine stand-in: GeometryUtility, camera frustum planes and box culling.
using System;
namespace UnityEngine {
 public static class GeometryUtility {
  public static void CalculateFrustumPlanes(Camera camera, Plane[] planes) => CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix, planes);
  // Planes from the rows of the clip matrix, normals pointing inward: left, right, bottom, top, near, far.
  public static void CalculateFrustumPlanes(Matrix4x4 m, Plane[] planes) {
   if (planes == null) throw new ArgumentNullException(nameof(planes));
   if (planes.Length != 6) throw new ArgumentException("Planes array must be of length 6.", nameof(planes));
   Vector4 r0 = m.GetRow(0), r1 = m.GetRow(1), r2 = m.GetRow(2), r3 = m.GetRow(3);
   planes[0] = Make(r3.x + r0.x, r3.y + r0.y, r3.z + r0.z, r3.w + r0.w);
   planes[1] = Make(r3.x - r0.x, r3.y - r0.y, r3.z - r0.z, r3.w - r0.w);
   planes[2] = Make(r3.x + r1.x, r3.y + r1.y, r3.z + r1.z, r3.w + r1.w);
   planes[3] = Make(r3.x - r1.x, r3.y - r1.y, r3.z - r1.z, r3.w - r1.w);
   planes[4] = Make(r3.x + r2.x, r3.y + r2.y, r3.z + r2.z, r3.w + r2.w);
   planes[5] = Make(r3.x - r2.x, r3.y - r2.y, r3.z - r2.z, r3.w - r2.w);
  }
  static Plane Make(float a, float b, float c, float d) { float len = (float)Math.Sqrt(a * a + b * b + c * c); return len > 0f ? new Plane(new Vector3(a, b, c) / len, d / len) : new Plane(); }
  // True when the box is inside or intersects every plane (its most positive corner is on the inner side).
  public static bool TestPlanesAABB(Plane[] planes, Bounds bounds) {
   Vector3 c = bounds.center, e = bounds.extents;
   foreach (var p in planes) {
    var n = p.normal; float r = e.x * Math.Abs(n.x) + e.y * Math.Abs(n.y) + e.z * Math.Abs(n.z);
    if (Vector3.Dot(n, c) + p.distance + r < 0f) return false;
   }
   return true;
  }
 }
}
