// Engine stand-in: Touch (one finger's state for a frame) and TouchPhase.
namespace UnityEngine {
 public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

 public struct Touch {
  public int fingerId { get; set; }
  public Vector2 position { get; set; }
  public Vector2 deltaPosition { get; set; }
  public TouchPhase phase { get; set; }
 }
}
