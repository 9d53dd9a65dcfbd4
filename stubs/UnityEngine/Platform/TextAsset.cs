// Engine stand-in: TextAsset (a text file loaded from Resources).
namespace UnityEngine {
 public class TextAsset : Object {
  public string text { get; }
  internal TextAsset(string text) { this.text = text ?? ""; }
 }
}
