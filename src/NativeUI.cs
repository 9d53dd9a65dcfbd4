using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Garrito.Universe
{
    /// <summary>Builds the code-made uGUI of every native scene: canvas, safe area, panels, texts, buttons and lists.</summary>
    public static class NativeUI
    {
        static Font font;
        static readonly Color Ink = new Color(.045f, .09f, .13f, .94f);
        static readonly Color ButtonColor = new Color(.1f, .22f, .25f, .97f);
        static readonly Color LabelColor = new Color(.89f, .96f, .94f);

        /// <summary>
        /// Desktop layouts are placed on a 1440×900 reference (as DesktopHud), mobile layouts on a
        /// 720-high one that always keeps the full height, so the bottom rows near y -700 stay on
        /// screen on any phone aspect.
        /// </summary>
        public static Canvas Canvas(Transform parent)
        {
            var root = new GameObject("Native interface", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            root.transform.SetParent(parent, false);
            var canvas = root.GetComponent<Canvas>(); canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            var scaler = root.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = NativeDevice.Mobile ? new Vector2(1280, 720) : new Vector2(1440, 900);
            scaler.matchWidthOrHeight = NativeDevice.Mobile ? 1 : .5f;
            // Several canvases are built in one frame, so the scene is searched rather than
            // EventSystem.current; buttons need exactly one event system.
            if (!Object.FindAnyObjectByType<EventSystem>()) new GameObject("Native events", typeof(EventSystem), typeof(StandaloneInputModule));
            return canvas;
        }

        /// <summary>The safe-area root: stretched over the canvas, then kept inside Screen.safeArea by NativeSafeArea.</summary>
        public static RectTransform Content(Canvas canvas)
        {
            var area = new GameObject("Safe area", typeof(RectTransform));
            area.transform.SetParent(canvas.transform, false);
            var rect = (RectTransform)area.transform;
            rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one; rect.offsetMin = rect.offsetMax = Vector2.zero;
            area.AddComponent<NativeSafeArea>();
            return rect;
        }

        /// <summary>A coloured box; the pivot sits at the anchor, so position is the offset of that corner or edge.</summary>
        public static RectTransform Panel(Transform parent, Vector2 position, Vector2 size, Vector2? anchor = null, Color? color = null)
        {
            var panel = new GameObject("Panel", typeof(RectTransform), typeof(Image));
            panel.transform.SetParent(parent, false);
            var rect = (RectTransform)panel.transform;
            rect.anchorMin = rect.anchorMax = rect.pivot = anchor ?? new Vector2(.5f, .5f);
            rect.anchoredPosition = position; rect.sizeDelta = size;
            panel.GetComponent<Image>().color = color ?? Ink;
            return rect;
        }

        /// <summary>A label anchored at its parent's top-left corner; it does not catch clicks.</summary>
        public static Text Text(Transform parent, string text, Vector2 position, Vector2 size, int fontSize)
        {
            var label = new GameObject("Text", typeof(RectTransform), typeof(Text));
            label.transform.SetParent(parent, false);
            var rect = (RectTransform)label.transform;
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0, 1);
            rect.anchoredPosition = position; rect.sizeDelta = size;
            if (!font) font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            var result = label.GetComponent<Text>();
            result.font = font; result.text = text; result.fontSize = fontSize; result.color = LabelColor; result.raycastTarget = false;
            return result;
        }

        /// <summary>A top-left anchored button with its label as the only Text child.</summary>
        public static Button Button(Transform parent, string label, Vector2 position, Vector2 size, UnityAction action)
        {
            var rect = Panel(parent, position, size, new Vector2(0, 1), ButtonColor);
            var button = rect.gameObject.AddComponent<Button>();
            button.targetGraphic = rect.GetComponent<Image>(); button.onClick.AddListener(action);
            Text(rect, label, new Vector2(12, -6), new Vector2(size.x - 24, size.y - 12), 17).alignment = TextAnchor.MiddleLeft;
            return button;
        }

        /// <summary>
        /// A masked vertical list. The returned content is laid out from its top-left corner; its
        /// parent is the list box itself, which callers show and hide.
        /// </summary>
        public static RectTransform ScrollPanel(Transform parent, Vector2 position, Vector2 size, float contentHeight, Vector2? anchor = null)
        {
            var box = Panel(parent, position, size, anchor ?? new Vector2(1, 1));
            box.gameObject.AddComponent<Mask>();
            var content = new GameObject("Content", typeof(RectTransform));
            content.transform.SetParent(box, false);
            var rect = (RectTransform)content.transform;
            rect.anchorMin = new Vector2(0, 1); rect.anchorMax = Vector2.one; rect.pivot = new Vector2(0, 1);
            rect.anchoredPosition = Vector2.zero; rect.sizeDelta = new Vector2(0, contentHeight);
            var scroll = box.gameObject.AddComponent<ScrollRect>();
            scroll.content = rect; scroll.horizontal = false;
            return rect;
        }
    }
}
