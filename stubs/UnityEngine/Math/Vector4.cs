// Engine stand-in: Vector4, four floats (shader parameters, matrix rows/columns).
using System;
namespace UnityEngine {
 /// <summary>
 /// Unlike Unity's, this Vector4 has no operators, indexer or vector conversions.
 /// </summary>
 public struct Vector4 : IEquatable<Vector4> {
  public float x, y, z, w;
  public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
  public bool Equals(Vector4 o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z) && w.Equals(o.w);
  public override bool Equals(object o) => o is Vector4 v && Equals(v);
  public override int GetHashCode() => HashCode.Combine(x, y, z, w);
  public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2}, {w:F2})");
 }
}
