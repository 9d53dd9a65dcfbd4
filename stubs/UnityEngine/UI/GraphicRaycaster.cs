// Engine stand-in: GraphicRaycaster; its presence lets pointer hit tests reach a canvas's graphics (UiQuery.RaycastAt).
namespace UnityEngine.UI {
 [RequireComponent(typeof(Canvas))]
 public class GraphicRaycaster : UnityEngine.EventSystems.UIBehaviour { }
}
