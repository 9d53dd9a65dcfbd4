// Engine stand-in: RawImage, a texture shown on a canvas.
namespace UnityEngine.UI {
 public class RawImage : MaskableGraphic {
  public Texture texture;
 }
}
