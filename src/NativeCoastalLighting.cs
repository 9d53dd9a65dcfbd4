/*
 * Sets the skybox and a custom reflection cubemap from resources on this camera, then applies the
 * shared grade. Either asset is skipped when it does not load.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Garrito.Universe
{
    // Applies the coastal sky and reflection environment to the planet scene camera.
    public sealed class NativeCoastalLighting : MonoBehaviour
    {
        void Start()
        {
            var camera = GetComponent<Camera>();
            var sky = Resources.Load<Material>("Visuals/CoastalSky");
            var reflection = Resources.Load<Cubemap>("Visuals/CoastalEnvironment");
            if (sky) { RenderSettings.skybox=sky; camera.clearFlags=CameraClearFlags.Skybox; }
            if (reflection) { RenderSettings.defaultReflectionMode=DefaultReflectionMode.Custom; RenderSettings.customReflection=reflection; RenderSettings.reflectionIntensity=.7f; }
            UniverseAtmosphere.Grade(camera, false);
        }
    }
}
