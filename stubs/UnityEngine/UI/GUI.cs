// Engine stand-in: IMGUI's GUI. Nothing is drawn; each call made from OnGUI is recorded for the Player.
using System.Collections.Generic;
namespace UnityEngine {
 /// <summary>One thing OnGUI drew this frame: kind (label, box, texture), screen rect in GUI pixels (y from the top) and text.</summary>
 internal sealed class GUIDrawing {
  public string kind, text;
  public Rect rect;
  public Color color;
  public int depth;
 }
 public class GUI {
  static readonly List<GUIDrawing> drawn = new List<GUIDrawing>();
  static GUISkin defaultSkin;
  public static Color color = Color.white;
  public static int depth;
  public static Matrix4x4 matrix = Matrix4x4.identity;
  public static GUISkin skin { get => defaultSkin ??= new GUISkin(); set => defaultSkin = value; }
  /// <summary>What OnGUI drew since the last BeginFrame, in call order.</summary>
  internal static IReadOnlyList<GUIDrawing> Drawn => drawn;
  /// <summary>Called by the frame loop before OnGUI: clears the record and resets the GUI state.</summary>
  internal static void BeginFrame() { drawn.Clear(); color = Color.white; depth = 0; matrix = Matrix4x4.identity; }
  public static void Label(Rect position, string text, GUIStyle style) => Record("label", position, text);
  public static void Box(Rect position, string text, GUIStyle style) => Record("box", position, text);
  public static void Box(Rect position, GUIContent content, GUIStyle style) => Record("box", position, content?.text);
  public static void DrawTexture(Rect position, Texture image) => Record("texture", position, null);
  static void Record(string kind, Rect r, string text) {
   Vector3 a = matrix.MultiplyPoint3x4(new Vector3(r.xMin, r.yMin, 0)), b = matrix.MultiplyPoint3x4(new Vector3(r.xMax, r.yMax, 0));
   var screen = new Rect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y));
   drawn.Add(new GUIDrawing { kind = kind, rect = screen, text = text, color = color, depth = depth });
  }
 }
}
