// Engine stand-in: the text layout enums shared by UI Text, TextMesh and IMGUI styles.
namespace UnityEngine {
 public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
 public enum TextAlignment { Left, Center, Right }
 public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
 public enum VerticalWrapMode { Truncate, Overflow }
 public enum HorizontalWrapMode { Wrap, Overflow }
}
