using UnityEngine;

namespace Garrito.Universe
{
    /// <summary>
    /// Root of the Waterfront scene: the promenade, the visitor and the hotel lobby zone, read by
    /// DesktopHud and PilotHud. Also creates the walking residents every native scene uses.
    /// </summary>
    public sealed class PilotWorld : MonoBehaviour
    {
        public bool Ready { get; private set; }
        public string Status { get; private set; }
        public VisitorMotor Visitor { get; private set; }
        public WorldZone Lobby { get; private set; }

        /// <summary>
        /// Instantiates a resident model under parent with a set-up WalkAnimation on its root. The
        /// walk clip is the one imported with the model, at the same Resources path as its prefab
        /// ("World/" + id); without one the body simply keeps its pose.
        /// </summary>
        public static GameObject CreateHuman(GameObject prefab, Transform parent, string name, string id)
        {
            var human = Instantiate(prefab, parent, false);
            human.name = name;
            human.AddComponent<WalkAnimation>().Setup(Resources.Load<AnimationClip>("World/" + id));
            return human;
        }
    }
}
