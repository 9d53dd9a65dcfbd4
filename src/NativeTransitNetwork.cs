using System;
using UnityEngine;

namespace Garrito.Universe
{
    /// <summary>Draws the catalog's inter-world routes as bent lines between the planets.</summary>
    public static class NativeTransitNetwork
    {
        public static void Build(Transform parent, NativeCatalog catalog, Material material, bool mobile)
        {
            if (catalog.routes == null) return;
            // Mobile draws each curve with half the segments.
            int segments = mobile ? 16 : 32;
            foreach (var route in catalog.routes)
            {
                var from = Array.Find(catalog.planets, p => p.id == route.from);
                var to = Array.Find(catalog.planets, p => p.id == route.to);
                // A route naming a world that is not in the catalog is left out.
                if (from == null || to == null) continue;
                var points = new Vector3[segments + 1];
                for (int i = 0; i <= segments; i++)
                {
                    float t = i / (float)segments;
                    // arc is the bend at the middle of the route: the line passes through the
                    // midpoint plus arc and the offset fades to zero at both planets (4t(1-t)).
                    points[i] = Vector3.Lerp(from.position, to.position, t) + route.arc * (4 * t * (1 - t));
                }
                // An unreadable colour leaves the default white.
                if (!ColorUtility.TryParseHtmlString(route.color, out var color)) color = Color.white;
                var line = new GameObject("Route · " + route.id).AddComponent<LineRenderer>();
                line.transform.SetParent(parent, false);
                // The surface material does not read vertex colours, so each line gets its own
                // copy in the route's colour.
                line.sharedMaterial = new Material(material) { color = color };
                line.widthMultiplier = .25f;
                line.positionCount = points.Length;
                line.SetPositions(points);
            }
        }
    }
}
