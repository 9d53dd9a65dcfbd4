// Engine stand-in: Light (settings kept, nothing lit).
namespace UnityEngine {
 public enum LightType { Spot, Directional, Point }
 public enum LightShadows { None, Hard, Soft }

 /// <summary>
 /// Settings are only stored; unlike Unity, nothing is lit.
 /// </summary>
 public class Light : Behaviour {
  public LightType type { get; set; } = LightType.Point;
  public Color color { get; set; } = Color.white;
  public float intensity { get; set; } = 1f;
  public float range { get; set; } = 10f;
  public LightShadows shadows { get; set; } = LightShadows.None;
 }
}
