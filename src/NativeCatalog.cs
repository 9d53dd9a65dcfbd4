/*
 * Defines the serializable shapes of a JSON catalog of planets, routes and city places with their
 * obstacles, and reads that catalog from a bundled text resource.
 */
using System;
using UnityEngine;

namespace Garrito.Universe
{
    [Serializable] public class NativePlanet { public string id, title, description, color, resource, href; public Vector3 position; public float radius, displayScale; public bool emerging; }
    [Serializable] public class NativeRoute { public string id, from, to, kind, color; public Vector3 arc; }
    [Serializable] public class NativeObstacle { public float x, z, w, d; }
    [Serializable] public class NativePlace { public string id, title, resource; public Vector3 entry, center; public float radius; public NativeObstacle[] obstacles; }
    [Serializable] public class NativeCatalog
    {
        public NativePlanet[] planets; public NativeRoute[] routes; public NativePlace[] city;
        public static NativeCatalog Read()
        {
            // JsonUtility matches JSON keys to the public fields by name, so a key with no
            // matching field is ignored. A missing resource throws here rather than returning
            // null.
            var asset = Resources.Load<TextAsset>("Native/catalog"); if (!asset) throw new Exception("Native catalog missing"); return JsonUtility.FromJson<NativeCatalog>(asset.text);
        }
    }
}
