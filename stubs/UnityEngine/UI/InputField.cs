// Engine stand-in: InputField, an editable text line whose text is mirrored into its Text and hides the placeholder.
using UnityEngine.EventSystems;
namespace UnityEngine.UI {
 public class InputField : Selectable {
  public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
  string value = "";
  Graphic placeholderGraphic;
  Text textShown;
  public LineType lineType;
  public int characterLimit;
  public Text textComponent { get => textShown; set { textShown = value; Show(); } }
  public Graphic placeholder { get => placeholderGraphic; set { placeholderGraphic = value; Show(); } }
  public string text {
   get => value;
   set {
    var v = value ?? "";
    if (lineType == LineType.SingleLine) v = v.Replace("\r", "").Replace("\n", "");
    if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
    this.value = v; Show();
   }
  }
  /// <summary>True while this field is the selected object.</summary>
  internal bool isFocused { get { var events = EventSystem.current; return events && events.currentSelectedGameObject == gameObject; } }
  void Show() {
   if (textShown) textShown.text = value;
   if (placeholderGraphic) placeholderGraphic.enabled = value.Length == 0;
  }
 }
}
