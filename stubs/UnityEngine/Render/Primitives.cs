// Engine stand-in: the built-in primitives behind GameObject.CreatePrimitive (unit-size mesh, renderer, collider).
using System.Collections.Generic;
namespace UnityEngine {
 public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

 internal static class Primitives {
  static readonly Dictionary<PrimitiveType, Mesh> meshes = new Dictionary<PrimitiveType, Mesh>();
  static Material standard;

  /// <summary>A GameObject named after the type with a shared mesh, the default material and the engine's collider for it.</summary>
  internal static GameObject Create(PrimitiveType type) {
   var go = new GameObject(type.ToString());
   go.AddComponent<MeshFilter>().sharedMesh = MeshOf(type);
   if (!standard) standard = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "Default-Material" };
   go.AddComponent<MeshRenderer>().sharedMaterial = standard;
   switch (type) {
    case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
    // Quad and plane get box colliders here, where Unity gives each a MeshCollider.
    case PrimitiveType.Quad: go.AddComponent<BoxCollider>().size = new Vector3(1, 1, 0); break;
    case PrimitiveType.Plane: go.AddComponent<BoxCollider>().size = new Vector3(10, 0, 10); break;
    case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
    default: go.AddComponent<CapsuleCollider>(); break; // capsule and cylinder: radius .5, height 2, along y
   }
   return go;
  }

  /// <summary>
  /// These meshes keep Unity's extents but not its shapes: the sphere and capsule are octahedra and
  /// the cylinder is a box, each without normals or UVs.
  /// </summary>
  static Mesh MeshOf(PrimitiveType type) {
   if (meshes.TryGetValue(type, out var mesh) && mesh) return mesh;
   mesh = new Mesh { name = type.ToString() };
   switch (type) {
    case PrimitiveType.Cube: Box(mesh, .5f, .5f, .5f); break;
    case PrimitiveType.Sphere: Octahedron(mesh, .5f, .5f); break;
    case PrimitiveType.Capsule: Octahedron(mesh, .5f, 1f); break;
    case PrimitiveType.Cylinder: Box(mesh, .5f, 1f, .5f); break;
    case PrimitiveType.Plane: Flat(mesh, new Vector3(-5, 0, -5), new Vector3(5, 0, -5), new Vector3(-5, 0, 5), new Vector3(5, 0, 5)); break;
    default: Flat(mesh, new Vector3(-.5f, -.5f, 0), new Vector3(.5f, -.5f, 0), new Vector3(-.5f, .5f, 0), new Vector3(.5f, .5f, 0)); break;
   }
   return meshes[type] = mesh;
  }
  // Eight corners, twelve triangles.
  static void Box(Mesh m, float x, float y, float z) {
   var v = new Vector3[8];
   for (int i = 0; i < 8; i++) v[i] = new Vector3((i & 1) != 0 ? x : -x, (i & 2) != 0 ? y : -y, (i & 4) != 0 ? z : -z);
   m.vertices = v;
   m.triangles = new[] { 0,2,1, 1,2,3, 4,5,6, 5,7,6, 0,1,4, 1,5,4, 2,6,3, 3,6,7, 0,4,2, 2,4,6, 1,3,5, 3,7,5 };
  }
  // Six tips on the axes, eight triangles.
  static void Octahedron(Mesh m, float r, float half) {
   m.vertices = new[] { new Vector3(r, 0, 0), new Vector3(-r, 0, 0), new Vector3(0, half, 0), new Vector3(0, -half, 0), new Vector3(0, 0, r), new Vector3(0, 0, -r) };
   m.triangles = new[] { 0,2,4, 4,2,1, 1,2,5, 5,2,0, 0,4,3, 4,1,3, 1,5,3, 5,0,3 };
  }
  // Four corners, two triangles.
  static void Flat(Mesh m, Vector3 a, Vector3 b, Vector3 c, Vector3 d) { m.vertices = new[] { a, b, c, d }; m.triangles = new[] { 0,2,1, 1,2,3 }; }
 }
}
