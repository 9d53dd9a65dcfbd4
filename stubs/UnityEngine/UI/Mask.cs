// Engine stand-in: Mask, clipping children to its rectangle (pointer hits outside it do not reach them).
namespace UnityEngine.UI {
 [RequireComponent(typeof(RectTransform))]
 public class Mask : UnityEngine.EventSystems.UIBehaviour { }
}
