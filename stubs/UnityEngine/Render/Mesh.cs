// Engine stand-in: Mesh (vertex data, submesh indices, bounds) and BoneWeight.
using System;
namespace UnityEngine {
 public struct BoneWeight {
  public int boneIndex0 { get; set; }
  public int boneIndex1 { get; set; }
  public int boneIndex2 { get; set; }
  public int boneIndex3 { get; set; }
  public float weight0 { get; set; }
  public float weight1 { get; set; }
  public float weight2 { get; set; }
  public float weight3 { get; set; }
 }

 /// <summary>Arrays are copied in and out as the engine does, so clones may share them safely.</summary>
 public class Mesh : Object {
  Vector3[] verts = new Vector3[0];
  Color[] cols = new Color[0];
  BoneWeight[] weights = new BoneWeight[0];
  /// <summary>A new mesh has one empty submesh, as the engine's does.</summary>
  int[][] subMeshes = { new int[0] };
  public Vector3[] vertices { get => (Vector3[])verts.Clone(); set { verts = (Vector3[])value?.Clone() ?? new Vector3[0]; RecalculateBounds(); } }
  public Color[] colors { get => (Color[])cols.Clone(); set => cols = (Color[])value?.Clone() ?? new Color[0]; }
  public BoneWeight[] boneWeights { get => (BoneWeight[])weights.Clone(); set => weights = (BoneWeight[])value?.Clone() ?? new BoneWeight[0]; }
  /// <summary>All submeshes' indices; setting makes one submesh.</summary>
  public int[] triangles {
   get { int n = 0; foreach (var s in subMeshes) n += s.Length; var all = new int[n]; n = 0; foreach (var s in subMeshes) { s.CopyTo(all, n); n += s.Length; } return all; }
   set { subMeshes = new[] { (int[])value?.Clone() ?? new int[0] }; RecalculateBounds(); }
  }
  public int subMeshCount {
   get => subMeshes.Length;
   set { var s = new int[Math.Max(0, value)][]; for (int i = 0; i < s.Length; i++) s[i] = i < subMeshes.Length ? subMeshes[i] : new int[0]; subMeshes = s; }
  }
  public uint GetIndexCount(int submesh) => (uint)subMeshes[submesh].Length;
  public Bounds bounds { get; set; }
  public void RecalculateBounds() {
   if (verts.Length == 0) { bounds = default; return; }
   var b = new Bounds(verts[0], Vector3.zero); foreach (var v in verts) b.Encapsulate(v); bounds = b;
  }
 }
}
