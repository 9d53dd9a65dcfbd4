// Player stand-in: the scene table. Each scene is built at run time from its root component(s).
using UnityEngine;
using UnityEngine.SceneManagement;
using Garrito.Universe;

namespace Garrito.Player {
 /// <summary>
 /// Scenes are built in code from root components, unlike Unity, which loads them from scene
 /// assets.
 /// </summary>
 public static class Scenes {
  public static readonly string[] Names = { "Universe", "NativeCity", "NativeCinema", "NativeBusiness", "NativeFamily", "NativeFame", "Waterfront" };
  public static void Register() {
   SceneManager.Builders["Universe"] = () => new GameObject("Universe").AddComponent<UniverseHub>();
   SceneManager.Builders["NativeCity"] = () => new GameObject("NativeCity").AddComponent<NativeCity>();
   SceneManager.Builders["NativeCinema"] = () => new GameObject("NativeCinema").AddComponent<NativeCinema>();
   SceneManager.Builders["NativeBusiness"] = () => new GameObject("NativeBusiness").AddComponent<NativeBusiness>();
   SceneManager.Builders["NativeFamily"] = () => new GameObject("NativeFamily").AddComponent<NativeFamily>();
   SceneManager.Builders["NativeFame"] = () => new GameObject("NativeFame").AddComponent<NativeFame>();
   SceneManager.Builders["Waterfront"] = () => {
    var world = new GameObject("Waterfront").AddComponent<PilotWorld>();
    if (NativeDevice.Mobile) world.gameObject.AddComponent<PilotHud>().World = world;
    else world.gameObject.AddComponent<DesktopHud>().World = world;
   };
  }
 }
}
