using UnityEngine;
using UnityEngine.SceneManagement;

namespace Garrito.Universe
{
    /// <summary>Moves between the native scenes, one load at a time.</summary>
    public static class NativeNavigation
    {
        /// <summary>The city place to open on arrival; "square" is the plain city start.</summary>
        public static string CityEntry = "square";
        static AsyncOperation loading;

        /// <summary>True while a scene load is running; scenes block input and hide panels meanwhile.</summary>
        public static bool Busy => loading != null && !loading.isDone;

        /// <summary>A request made while another load runs is ignored, so a double click loads once.</summary>
        public static void Go(string scene)
        {
            if (Busy) return;
            loading = SceneManager.LoadSceneAsync(scene);
        }
    }
}
