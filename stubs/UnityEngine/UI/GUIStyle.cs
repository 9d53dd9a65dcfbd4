// Engine stand-in: IMGUI styles (GUIStyle, GUIStyleState), content (GUIContent) and the skin's default styles (GUISkin).
namespace UnityEngine {
 public class GUIStyleState {
  public Color textColor = Color.black;
  public Texture2D background;
 }
 public class GUIStyle {
  public int fontSize;
  public FontStyle fontStyle;
  public TextAnchor alignment;
  public bool wordWrap;
  public GUIStyleState normal = new GUIStyleState();
  public GUIStyle() { }
  /// <summary>
  /// Copies only the few fields this stub keeps; Unity's copy constructor copies the whole style.
  /// </summary>
  public GUIStyle(GUIStyle other) {
   if (other == null) return;
   fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; wordWrap = other.wordWrap;
   normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
  }
 }
 public class GUIContent {
  public static GUIContent none { get; } = new GUIContent();
  public string text = "";
  public GUIContent() { }
  public GUIContent(string text) { this.text = text; }
 }
 public sealed class GUISkin {
  public GUIStyle label = new GUIStyle { wordWrap = true, normal = { textColor = new Color(.9f, .9f, .9f) } };
  public GUIStyle box = new GUIStyle { alignment = TextAnchor.UpperCenter, normal = { textColor = new Color(.8f, .8f, .8f) } };
  public GUIStyle button = new GUIStyle { alignment = TextAnchor.MiddleCenter, normal = { textColor = new Color(.9f, .9f, .9f) } };
 }
}
