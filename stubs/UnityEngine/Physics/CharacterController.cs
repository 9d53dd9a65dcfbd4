// Engine stand-in: CharacterController (an upright capsule; Move stands it on the highest floor within stepOffset; no walls).
using System;
namespace UnityEngine {
 public class CharacterController : Collider {
  public float height { get; set; } = 2f;
  public float radius { get; set; } = .5f;
  public Vector3 center { get; set; }
  public float stepOffset { get; set; } = .3f;
  public float minMoveDistance { get; set; } = .001f;
  public bool isGrounded { get; private set; }

  internal override Bounds WorldBounds() { CapsuleWorld(center, radius, height, 1, out var a, out var b, out var r); return CapsuleBounds(a, b, r); }
  internal override bool Cast(Vector3 o, Vector3 d, float extra, out float distance, out Vector3 normal) {
   CapsuleWorld(center, radius, height, 1, out var a, out var b, out var r);
   return RayCapsule(o, d, a, b, r + extra, out distance, out normal);
  }

  /// <summary>
  /// Moves the transform by motion, then looks straight down for the highest upward-facing surface of another collider
  /// between stepOffset above the foot (or above where the foot started, when falling) and stepOffset below it:
  /// found, the foot stands on it and isGrounded is true; not found, the move stays as it is and isGrounded is false.
  /// A disabled or inactive controller does not move.
  /// </summary>
  public void Move(Vector3 motion) {
   if (!enabled || !gameObject.activeInHierarchy) return;
   if (motion.magnitude < minMoveDistance) return;
   float before = Foot().y;
   transform.position += motion;
   var foot = Foot();
   if (motion.y > 0f) { isGrounded = false; return; }
   float top = Math.Max(before, foot.y) + stepOffset, reach = top - (foot.y - stepOffset);
   foreach (var hit in Physics.Cast(new Vector3(foot.x, top, foot.z), Vector3.down, 0f, reach, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore)) {
    if (hit.normal.y <= 0f || hit.collider.transform.IsChildOf(transform)) continue;
    transform.position += Vector3.up * (hit.point.y - foot.y);
    isGrounded = true; return;
   }
   isGrounded = false;
  }
  /// <summary>Bottom of the capsule in world space.</summary>
  Vector3 Foot() { CapsuleWorld(center, radius, height, 1, out var a, out _, out var r); return a - Vector3.up * r; }
 }
}
