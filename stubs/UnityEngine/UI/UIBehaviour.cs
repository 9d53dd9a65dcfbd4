// Engine stand-in: UIBehaviour, the base of UI components.
namespace UnityEngine.EventSystems {
 public class UIBehaviour : MonoBehaviour { }
}
