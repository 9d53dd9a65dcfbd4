/*
 * Stretches its RectTransform over the screen's safe area, expressed as anchors in 0–1 screen
 * fractions, and reapplies whenever the safe area or screen size changes.
 */
using UnityEngine;

namespace Garrito.Universe
{
    /// <summary>Keeps native touch controls out of cutouts, Dynamic Island and notches.</summary>
    public sealed class NativeSafeArea : MonoBehaviour
    {
        Rect previous;
        int width, height;

        void OnEnable() => Apply();
        void Update()
        {
            if (previous != Screen.safeArea || width != Screen.width || height != Screen.height) Apply();
        }

        void Apply()
        {
            previous = Screen.safeArea;
            width = Screen.width;
            height = Screen.height;
            var rect = (RectTransform)transform;
            // For example, a 2556-pixel-tall screen with a safe yMin of 102 gives anchorMin.y ≈
            // 0.04.
            rect.anchorMin = new Vector2(previous.xMin / width, previous.yMin / height);
            rect.anchorMax = new Vector2(previous.xMax / width, previous.yMax / height);
            rect.offsetMin = rect.offsetMax = Vector2.zero;
        }
    }
}
