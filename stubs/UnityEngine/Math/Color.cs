// Engine stand-in: Color, RGBA floats 0..1 (sRGB values, .linear converts to linear space).
using System;
namespace UnityEngine {
 public struct Color : IEquatable<Color> {
  public float r, g, b, a;
  public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
  public Color(float r, float g, float b) : this(r, g, b, 1f) { }
  public static Color black => new Color(0, 0, 0, 1);
  public static Color white => new Color(1, 1, 1, 1);
  public static Color clear => new Color(0, 0, 0, 0);
  public Color linear => new Color(ToLinear(r), ToLinear(g), ToLinear(b), a);
  static float ToLinear(float c) => c <= 0.04045f ? c / 12.92f : (float)Math.Pow((c + 0.055f) / 1.055f, 2.4f);
  public static Color operator *(Color c, float d) => new Color(c.r * d, c.g * d, c.b * d, c.a * d);
  /// <summary>
  /// No == operator here; Unity's compares colours with a small tolerance.
  /// </summary>
  public bool Equals(Color o) => r.Equals(o.r) && g.Equals(o.g) && b.Equals(o.b) && a.Equals(o.a);
  public override bool Equals(object o) => o is Color c && Equals(c);
  public override int GetHashCode() => HashCode.Combine(r, g, b, a);
  public override string ToString() => FormattableString.Invariant($"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})");
 }
}
