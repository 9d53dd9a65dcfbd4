// Engine stand-in: Plane, normal and distance with dot(normal, p) + distance = 0.
namespace UnityEngine {
 public struct Plane {
  Vector3 n; float d;
  public Plane(Vector3 inNormal, float d) { n = inNormal.normalized; this.d = d; }
  public Vector3 normal => n;
  public float distance => d;
  public override string ToString() => $"(normal:{n}, distance:{d})";
 }
}
