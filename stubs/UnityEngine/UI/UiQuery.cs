// Engine stand-in: the internal view of the UI that the Player and tests read and drive (texts, buttons, fields, hit tests).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
namespace UnityEngine.UI {
 internal static class UiQuery {
  /// <summary>Live UI components of type T on active scene objects, in creation order (Core's Object.FindAll).</summary>
  internal static List<T> Live<T>() where T : UIBehaviour => Object.FindAll<T>();
  /// <summary>The first component of type T on t or its ancestors.</summary>
  internal static T InParents<T>(Transform t) where T : Component {
   for (; t; t = t.parent) { var c = t.GetComponent<T>(); if (c) return c; }
   return null;
  }
  static Canvas CanvasOf(Component c) => InParents<Canvas>(c.transform);
  /// <summary>Active in the hierarchy, enabled, and under an enabled canvas.</summary>
  static bool Shown(Behaviour b) { if (!b || !b.isActiveAndEnabled) return false; var canvas = CanvasOf(b); return canvas && canvas.isActiveAndEnabled; }
  /// <summary>Screen order: top edge from the top of the screen down, then left to right.</summary>
  static IEnumerable<T> InScreenOrder<T>(IEnumerable<T> items) where T : Component =>
   items.Select(i => (i, r: i.transform is RectTransform rt ? rt.ScreenRect : default)).OrderByDescending(p => p.r.yMax).ThenBy(p => p.r.xMin).Select(p => p.i);

  /// <summary>Visible texts: active, enabled, on a canvas, non-empty; in screen order.</summary>
  public static IEnumerable<Text> Texts() => InScreenOrder(Live<Text>().Where(t => Shown(t) && !string.IsNullOrEmpty(t.text))).ToList();
  /// <summary>Visible buttons (interactable or not), in screen order.</summary>
  public static IEnumerable<Button> Buttons() => InScreenOrder(Live<Button>().Where(Shown)).ToList();
  /// <summary>A button's label: the texts of its active child Text components, joined by spaces.</summary>
  public static string Label(Button button) =>
   string.Join(" ", button.GetComponentsInChildren<Text>().Where(t => t.enabled && !string.IsNullOrEmpty(t.text)).Select(t => t.text));
  /// <summary>Clicks as a pointer would: selects the button, then invokes onClick. False when it is not active, enabled and interactable.</summary>
  public static bool Click(Button button) {
   if (!button || !button.isActiveAndEnabled || !button.interactable) return false;
   var events = EventSystem.current; if (events) events.SetSelectedGameObject(button.gameObject);
   Press(button); return true;
  }
  /// <summary>Invokes onClick of an active, interactable button; a listener's exception is logged as the event system does.</summary>
  internal static void Press(Button button) {
   if (!button || !button.isActiveAndEnabled || !button.interactable) return;
   try { button.onClick.Invoke(); } catch (Exception e) { Debug.LogError(e.ToString()); }
  }
  /// <summary>Visible, interactable input fields: the focused one first, then in screen order.</summary>
  public static IEnumerable<InputField> InputFields() =>
   InScreenOrder(Live<InputField>().Where(f => Shown(f) && f.interactable)).OrderBy(f => f.isFocused ? 0 : 1).ToList();
  /// <summary>Focuses the field and appends text, as typing would.</summary>
  public static void Type(InputField field, string text) {
   if (!field || !field.isActiveAndEnabled || !field.interactable) return;
   var events = EventSystem.current; if (events) events.SetSelectedGameObject(field.gameObject);
   field.text += text;
  }

  /// <summary>
  /// The topmost raycast-target graphic under a screen point (pixels, y from the bottom): active and enabled, on an
  /// enabled screen-space canvas with an enabled GraphicRaycaster, not clipped by a Mask above it. Null when none.
  /// </summary>
  public static GameObject RaycastAt(Vector2 screen) {
   Graphic best = null; int bestOrder = 0; List<int> bestPath = null;
   foreach (var g in Live<Graphic>()) {
    if (!g.raycastTarget || !g.isActiveAndEnabled || !(g.transform is RectTransform rt)) continue;
    var canvas = CanvasOf(g);
    if (!canvas || !canvas.isActiveAndEnabled || canvas.renderMode == RenderMode.WorldSpace) continue;
    var raycaster = canvas.GetComponent<GraphicRaycaster>(); if (!raycaster || !raycaster.isActiveAndEnabled) continue;
    if (!rt.ScreenRect.Contains(screen) || Clipped(rt, screen)) continue;
    var path = Path(g.transform);
    if (best && (canvas.sortingOrder < bestOrder || canvas.sortingOrder == bestOrder && Compare(path, bestPath) < 0)) continue;
    best = g; bestOrder = canvas.sortingOrder; bestPath = path;
   }
   return best ? best.gameObject : null;
  }
  static bool Clipped(Transform t, Vector2 screen) {
   for (; t; t = t.parent) {
    var mask = t.GetComponent<Mask>();
    if (mask && mask.isActiveAndEnabled && t is RectTransform rt && !rt.ScreenRect.Contains(screen)) return true;
    if (t.GetComponent<Canvas>()) return false;
   }
   return false;
  }
  // Sibling indices from the top of the hierarchy down: later in this order draws on top.
  static List<int> Path(Transform t) {
   var path = new List<int>();
   for (; t.parent; t = t.parent) { var p = t.parent; int i = 0; while (i < p.childCount && p.GetChild(i) != t) i++; path.Insert(0, i); }
   return path;
  }
  static int Compare(List<int> a, List<int> b) {
   for (int i = 0; i < Math.Min(a.Count, b.Count); i++) if (a[i] != b[i]) return a[i].CompareTo(b[i]);
   return a.Count.CompareTo(b.Count);
  }
 }
}
