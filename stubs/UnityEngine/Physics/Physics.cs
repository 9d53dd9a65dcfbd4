// Engine stand-in: Physics queries (rays and sphere sweeps against the live colliders) and RaycastHit.
using System.Collections.Generic;
namespace UnityEngine {
 public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

 public struct RaycastHit {
  internal Collider hitCollider;
  public Vector3 point { get; set; }
  public Vector3 normal { get; set; }
  public float distance { get; set; }
  public Collider collider => hitCollider;
  public Transform transform => hitCollider ? hitCollider.transform : null;
 }

 public static class Physics {
  /// <summary>Every layer but "Ignore Raycast" (2).</summary>
  public const int DefaultRaycastLayers = ~(1 << 2);
  /// <summary>Queries read the transforms directly, so there is nothing to sync.</summary>
  public static void SyncTransforms() { }

  public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
   QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
   Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
  public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
   QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
   Nearest(Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
  public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
   QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
   Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction).ToArray();
  /// <summary>Fills results with up to its length of hits (nearest first) and returns how many.</summary>
  public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
   QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) {
   var hits = Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction);
   int n = System.Math.Min(hits.Count, results.Length);
   for (int i = 0; i < n; i++) results[i] = hits[i];
   return n;
  }
  /// <summary>Sweeps a sphere; colliders it overlaps at the start are not reported.</summary>
  public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
   int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
   Nearest(Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);

  static bool Nearest(List<RaycastHit> hits, out RaycastHit hit) { hit = hits.Count > 0 ? hits[0] : default; return hits.Count > 0; }

  /// <summary>All hits of a ray (radius 0) or sphere sweep within maxDistance, nearest first; the point lies on the collider's surface.</summary>
  internal static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction triggers) {
   var hits = new List<RaycastHit>();
   if (direction.sqrMagnitude < 1e-12f || maxDistance < 0f) return hits;
   var d = direction.normalized;
   foreach (var c in Collider.Live()) {
    if ((layerMask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && triggers == QueryTriggerInteraction.Ignore)) continue;
    if (!c.Cast(origin, d, radius, out float t, out var n) || t > maxDistance) continue;
    hits.Add(new RaycastHit { hitCollider = c, distance = t, normal = n, point = origin + d * t - n * radius });
   }
   hits.Sort((a, b) => a.distance.CompareTo(b.distance));
   return hits;
  }
 }
}
