using UnityEngine;

namespace Garrito.Universe
{
    /// <summary>Marks a planet's clickable root with its index in the catalog.</summary>
    public sealed class PlanetTarget : MonoBehaviour
    {
        public int Index;
    }
}
