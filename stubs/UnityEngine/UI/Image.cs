// Engine stand-in: Image, a coloured rectangle on a canvas.
namespace UnityEngine.UI {
 public class Image : MaskableGraphic { }
}
