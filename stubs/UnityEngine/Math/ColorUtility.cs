// Engine stand-in: ColorUtility, parsing HTML hex colours (#RGB, #RGBA, #RRGGBB, #RRGGBBAA).
using System.Globalization;
namespace UnityEngine {
 public static class ColorUtility {
  public static bool TryParseHtmlString(string html, out Color color) {
   color = new Color(0, 0, 0, 1);
   // A string not starting with '#' fails here, whereas Unity also parses colour names such as
   // "red".
   if (string.IsNullOrEmpty(html) || html[0] != '#') return false;
   string h = html.Substring(1);
   if (h.Length == 3 || h.Length == 4) { var e = new char[h.Length * 2]; for (int i = 0; i < h.Length; i++) e[2 * i] = e[2 * i + 1] = h[i]; h = new string(e); }
   if (h.Length != 6 && h.Length != 8) return false;
   if (!uint.TryParse(h, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint v)) return false;
   if (h.Length == 6) v = (v << 8) | 0xFF;
   color = new Color((v >> 24 & 0xFF) / 255f, (v >> 16 & 0xFF) / 255f, (v >> 8 & 0xFF) / 255f, (v & 0xFF) / 255f);
   return true;
  }
 }
}
