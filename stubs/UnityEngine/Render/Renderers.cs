// Engine stand-in: MeshFilter and the renderers (materials kept; bounds = world box of the mesh).
namespace UnityEngine {
 public class MeshFilter : Component {
  public Mesh sharedMesh { get; set; }
 }

 public class Renderer : Component {
  Material[] materials = new Material[0]; // replaced, never changed in place, so clones may share it
  public bool enabled { get; set; } = true;
  public Material sharedMaterial {
   get => materials.Length > 0 ? materials[0] : null;
   set { var m = materials.Length > 0 ? (Material[])materials.Clone() : new Material[1]; m[0] = value; materials = m; }
  }
  public Material[] sharedMaterials {
   get => (Material[])materials.Clone();
   set => materials = (Material[])value?.Clone() ?? new Material[0];
  }
  /// <summary>World-space axis-aligned box around the rendered geometry.</summary>
  public Bounds bounds => WorldBounds();
  internal virtual Bounds WorldBounds() => new Bounds(transform.position, Vector3.zero);
  /// <summary>World box of a local box under this transform (all eight corners).</summary>
  internal Bounds Transformed(Bounds local) {
   Vector3 min = local.min, max = local.max; var t = transform;
   var b = new Bounds(t.TransformPoint(min), Vector3.zero);
   for (int i = 1; i < 8; i++)
    b.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
   return b;
  }
 }

 public class MeshRenderer : Renderer {
  internal override Bounds WorldBounds() {
   var filter = GetComponent<MeshFilter>();
   return filter && filter.sharedMesh ? Transformed(filter.sharedMesh.bounds) : base.WorldBounds();
  }
 }

 public class SkinnedMeshRenderer : Renderer {
  Transform[] boneList = new Transform[0];
  public Mesh sharedMesh { get; set; }
  public Transform[] bones { get => (Transform[])boneList.Clone(); set => boneList = (Transform[])value?.Clone() ?? new Transform[0]; }
  internal override Bounds WorldBounds() => sharedMesh ? Transformed(sharedMesh.bounds) : base.WorldBounds();
  /// <summary>Nothing animates, so the snapshot is the bind pose; without useScale the transform's scale is baked in.</summary>
  public void BakeMesh(Mesh mesh, bool useScale) {
   var v = sharedMesh ? sharedMesh.vertices : new Vector3[0];
   if (!useScale) { var s = transform.lossyScale; for (int i = 0; i < v.Length; i++) v[i] = Vector3.Scale(v[i], s); }
   mesh.vertices = v; mesh.triangles = sharedMesh ? sharedMesh.triangles : new int[0];
  }
 }

 public class LineRenderer : Renderer {
  Vector3[] points = { Vector3.zero, Vector3.forward }; // replaced, never changed in place
  public bool useWorldSpace { get; set; } = true;
  public float widthMultiplier { get; set; } = 1f;
  public int numCapVertices { get; set; }
  public int positionCount {
   get => points.Length;
   set { var p = new Vector3[System.Math.Max(0, value)]; System.Array.Copy(points, p, System.Math.Min(points.Length, p.Length)); points = p; }
  }
  public void SetPositions(Vector3[] positions) { var p = (Vector3[])points.Clone(); for (int i = 0; i < positions.Length && i < p.Length; i++) p[i] = positions[i]; points = p; }
  internal override Bounds WorldBounds() {
   if (points.Length == 0) return base.WorldBounds();
   var b = new Bounds(Point(0), Vector3.zero); for (int i = 1; i < points.Length; i++) b.Encapsulate(Point(i)); return b;
  }
  Vector3 Point(int i) => useWorldSpace ? points[i] : transform.TransformPoint(points[i]);
 }
}
