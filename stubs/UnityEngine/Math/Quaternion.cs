// Engine stand-in: Quaternion rotations (Euler order Z, then X, then Y; angles in degrees).
using System;
namespace UnityEngine {
 public struct Quaternion : IEquatable<Quaternion> {
  public float x, y, z, w;
  public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
  public static Quaternion identity => new Quaternion(0, 0, 0, 1);
  public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
   a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
   a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
   a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
   a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
  public static Vector3 operator *(Quaternion q, Vector3 v) {
   // v + 2w(u×v) + 2u×(u×v), u = (x,y,z)
   float tx = 2f * (q.y * v.z - q.z * v.y), ty = 2f * (q.z * v.x - q.x * v.z), tz = 2f * (q.x * v.y - q.y * v.x);
   return new Vector3(v.x + q.w * tx + (q.y * tz - q.z * ty), v.y + q.w * ty + (q.z * tx - q.x * tz), v.z + q.w * tz + (q.x * ty - q.y * tx));
  }
  public static bool operator ==(Quaternion a, Quaternion b) => Dot(a, b) > 0.999999f;
  public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);
  public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
  public static Quaternion Inverse(Quaternion q) { float n = Dot(q, q); return n > 0f ? new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n) : identity; }
  /// <summary>
  /// Falls back to identity below a magnitude of 1e-6, a far larger cutoff than Unity's
  /// Mathf.Epsilon.
  /// </summary>
  public static Quaternion Normalize(Quaternion q) { float m = (float)Math.Sqrt(Dot(q, q)); return m < 1e-6f ? identity : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m); }
  public static Quaternion AngleAxis(float angle, Vector3 axis) {
   axis = axis.normalized; if (axis.sqrMagnitude == 0f) return identity;
   float h = angle * Mathf.Deg2Rad * .5f, s = (float)Math.Sin(h);
   return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(h));
  }
  public static Quaternion Euler(float x, float y, float z) => AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
  public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);
  public Vector3 eulerAngles {
   get {
    var q = Normalize(this);
    float m12 = 2f * (q.y * q.z - q.w * q.x), ex, ey, ez;
    if (Math.Abs(m12) < 0.999999f) {
     ex = (float)Math.Asin(-m12);
     ey = (float)Math.Atan2(2f * (q.x * q.z + q.w * q.y), 1f - 2f * (q.x * q.x + q.y * q.y)); // m02, m22
     ez = (float)Math.Atan2(2f * (q.x * q.y + q.w * q.z), 1f - 2f * (q.x * q.x + q.z * q.z)); // m10, m11
    } else { // gimbal lock: put all yaw/roll into y, z = 0
     ex = m12 < 0 ? Mathf.PI / 2f : -Mathf.PI / 2f;
     ey = (float)Math.Atan2(-2f * (q.x * q.z - q.w * q.y), 1f - 2f * (q.y * q.y + q.z * q.z)); // -m20, m00
     ez = 0f;
    }
    return new Vector3(Wrap(ex * Mathf.Rad2Deg), Wrap(ey * Mathf.Rad2Deg), Wrap(ez * Mathf.Rad2Deg));
   }
  }
  static float Wrap(float d) { d %= 360f; if (d < 0f) d += 360f; return d >= 360f ? 0f : d; }
  public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);
  public static Quaternion LookRotation(Vector3 forward, Vector3 upwards) {
   // A zero forward returns identity silently, where Unity also logs "Look rotation viewing vector
   // is zero".
   var f = forward.normalized; if (f.sqrMagnitude == 0f) return identity;
   var r = Vector3.Cross(upwards, f).normalized;
   if (r.sqrMagnitude == 0f) return FromToRotation(Vector3.forward, f); // up parallel to forward
   return FromBasis(r, Vector3.Cross(f, r), f);
  }
  // Rotation whose matrix has columns r (x axis), u (y axis), f (z axis).
  static Quaternion FromBasis(Vector3 r, Vector3 u, Vector3 f) {
   float m00 = r.x, m10 = r.y, m20 = r.z, m01 = u.x, m11 = u.y, m21 = u.z, m02 = f.x, m12 = f.y, m22 = f.z, t = m00 + m11 + m22;
   Quaternion q;
   if (t > 0f) { float s = (float)Math.Sqrt(t + 1f) * 2f; q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, .25f * s); }
   else if (m00 > m11 && m00 > m22) { float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f; q = new Quaternion(.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s); }
   else if (m11 > m22) { float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f; q = new Quaternion((m01 + m10) / s, .25f * s, (m12 + m21) / s, (m02 - m20) / s); }
   else { float s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f; q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, .25f * s, (m10 - m01) / s); }
   return Normalize(q);
  }
  public static Quaternion FromToRotation(Vector3 from, Vector3 to) {
   var a = from.normalized; var b = to.normalized; if (a.sqrMagnitude == 0f || b.sqrMagnitude == 0f) return identity;
   float d = Vector3.Dot(a, b);
   if (d < -0.999999f) { // opposite: half turn about any perpendicular axis
    var axis = Vector3.Cross(Vector3.right, a); if (axis.sqrMagnitude < 1e-6f) axis = Vector3.Cross(Vector3.up, a);
    return AngleAxis(180f, axis);
   }
   var c = Vector3.Cross(a, b); return Normalize(new Quaternion(c.x, c.y, c.z, 1f + d));
  }
  public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => SlerpUnclamped(a, b, Mathf.Clamp01(t));
  public static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t) {
   float d = Dot(a, b); if (d < 0f) { b = new Quaternion(-b.x, -b.y, -b.z, -b.w); d = -d; }
   float wa, wb;
   if (d > 0.9995f) { wa = 1f - t; wb = t; }
   else { double th = Math.Acos(d), s = Math.Sin(th); wa = (float)(Math.Sin((1 - t) * th) / s); wb = (float)(Math.Sin(t * th) / s); }
   return Normalize(new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb));
  }
  public bool Equals(Quaternion o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z) && w.Equals(o.w);
  public override bool Equals(object o) => o is Quaternion q && Equals(q);
  public override int GetHashCode() => HashCode.Combine(x, y, z, w);
  public override string ToString() => FormattableString.Invariant($"({x:F5}, {y:F5}, {z:F5}, {w:F5})");
 }
}
