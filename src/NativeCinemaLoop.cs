/*
 * Looks under this object for a flat mesh of poster size and plays a looping, silent video on it.
 * Start takes the first renderer that fits, builds a screen material fed by a 640 by 360
 * RenderTexture and prepares the clip from StreamingAssets. The poster keeps showing until Ready
 * swaps in the video material, and Failed puts the poster back. OnDestroy unhooks the events and
 * releases the texture and material.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Video;

namespace Garrito.Universe
{
    // Binds the Matrix planet clip to the poster screen. The poster is a durable fallback if playback fails.
    public sealed class NativeCinemaLoop : MonoBehaviour
    {
        VideoPlayer video; RenderTexture target; Material screen, posterMaterial; MeshRenderer screenRenderer;
        void Start()
        {
            foreach (var renderer in GetComponentsInChildren<MeshRenderer>())
            {
                // The checks use the mesh bounds scaled by the transform's lossyScale. A mesh outside the
                // window on any axis is skipped.
                var b = Vector3.Scale(renderer.GetComponent<MeshFilter>().sharedMesh.bounds.size, renderer.transform.lossyScale);
                if (b.x < 4.5f || b.x > 5.1f || b.y < 2.5f || b.y > 2.9f || b.z > 1.5f) continue;
                screenRenderer = renderer; posterMaterial = renderer.sharedMaterial;
                screen = new Material(Resources.Load<Material>("Native/CinemaScreen"));
                // A scale of -1 with an offset of 1 flips the video image vertically.
                screen.SetTextureScale("_BaseMap", new Vector2(1,-1)); screen.SetTextureOffset("_BaseMap", new Vector2(0,1));
                screen.SetFloat("_SourceAspect", 16f/9); screen.SetFloat("_FrameAspect", 16f/9);
                target = new RenderTexture(640,360,0); target.Create();
                video = gameObject.AddComponent<VideoPlayer>(); video.playOnAwake=false; video.isLooping=true; video.audioOutputMode=VideoAudioOutputMode.None;
                video.renderMode=VideoRenderMode.RenderTexture; video.targetTexture=target;
                video.url = Path.Combine(Application.streamingAssetsPath, "matrix-planet-loop.mp4");
                // The return stops the search, so only the first matching renderer gets the video.
                video.prepareCompleted += Ready; video.errorReceived += Failed; video.Prepare(); return;
            }
        }
        void Ready(VideoPlayer player) { screen.SetTexture("_BaseMap", target); screenRenderer.sharedMaterial=screen; player.Play(); }
        /// <summary>
        /// The check keeps this from failing when the renderer is already gone.
        /// </summary>
        void Failed(VideoPlayer player, string message) { if(screenRenderer) screenRenderer.sharedMaterial=posterMaterial; Debug.LogWarning("Cinema loop unavailable; retaining poster: "+message); }
        void OnDestroy()
        {
            if (video) { video.prepareCompleted-=Ready; video.errorReceived-=Failed; video.Stop(); }
            if (target) { target.Release(); Destroy(target); } if (screen) Destroy(screen);
        }
    }
}
