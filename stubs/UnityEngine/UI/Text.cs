// Engine stand-in: Text, a UI text label (kept as settings; UiQuery lists the visible ones).
namespace UnityEngine.UI {
 public class Text : MaskableGraphic {
  public Text() { color = new Color(50 / 255f, 50 / 255f, 50 / 255f); }
  public string text = "";
  public Font font;
  public int fontSize = 14, resizeTextMinSize = 10, resizeTextMaxSize = 40;
  public TextAnchor alignment;
  public VerticalWrapMode verticalOverflow;
  public bool resizeTextForBestFit, supportRichText = true;
 }
}
