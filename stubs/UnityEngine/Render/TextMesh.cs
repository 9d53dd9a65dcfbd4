// Engine stand-in: TextMesh (3D text settings kept; its MeshRenderer comes with it).
namespace UnityEngine {
 [RequireComponent(typeof(MeshRenderer))]
 public class TextMesh : Component {
  public string text { get; set; } = "";
  public Font font { get; set; }
  public int fontSize { get; set; }
  public float characterSize { get; set; } = 1f;
  public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;
  public TextAlignment alignment { get; set; } = TextAlignment.Left;
  public Color color { get; set; } = Color.white;
 }
}
