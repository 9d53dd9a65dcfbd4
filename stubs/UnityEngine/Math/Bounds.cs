// Engine stand-in: Bounds, an axis-aligned box (center and extents).
namespace UnityEngine {
 public struct Bounds {
  public Vector3 center { get; set; }
  public Vector3 extents { get; set; }
  public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * .5f; }
  public Vector3 size => extents * 2f;
  public Vector3 min => center - extents;
  public Vector3 max => center + extents;
  /// <summary>
  /// Private here, unlike Unity, where SetMinMax is public.
  /// </summary>
  void SetMinMax(Vector3 min, Vector3 max) { extents = (max - min) * .5f; center = min + extents; }
  public void Encapsulate(Vector3 p) => SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p));
  public void Encapsulate(Bounds b) { Encapsulate(b.center - b.extents); Encapsulate(b.center + b.extents); }
  public bool Contains(Vector3 p) { Vector3 a = min, b = max; return p.x >= a.x && p.x <= b.x && p.y >= a.y && p.y <= b.y && p.z >= a.z && p.z <= b.z; }
  public override string ToString() => $"Center: {center}, Extents: {extents}";
 }
}
