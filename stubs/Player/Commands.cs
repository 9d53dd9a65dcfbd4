// Player stand-in: the typed commands that drive a running scene (DESIGN.md, "The Player").
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Garrito.Universe;

namespace Garrito.Player {
 public sealed class Commands {
  readonly TextWriter output;
  public Commands(TextWriter output) { this.output = output; }
  public float FrameTime => 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
  public Action<int> RunFrames;

  public void Frames(int n) { if (RunFrames != null) RunFrames(n); else for (int i = 0; i < n && !EngineLoop.QuitRequested; i++) EngineLoop.Frame(FrameTime); }

  static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
  static string Rest(string[] words, int from) => string.Join(" ", words.Skip(from));

  /// <summary>Runs one command line; false when the Player should end.</summary>
  public bool Run(string line) {
   var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
   if (words.Length == 0) return true;
   switch (words[0]) {
    case "frames": Frames(words.Length > 1 ? int.Parse(words[1]) : 1); break;
    case "key": if (words.Length > 2 && (words[2] == "down" || words[2] == "up")) Hold(words[1], words[2] == "down"); else Key(words[1], words.Length > 2 ? int.Parse(words[2]) : 1); break;
    case "click": Click(Rest(words, 1)); break;
    case "type": Type(Rest(words, 1)); break;
    case "mouse": Mouse(words); break;
    case "scroll": Input.AddScroll(F(words[1])); Frames(1); break;
    case "touch": Touch(words); break;
    case "wait": Wait(words); break;
    case "ui": PrintUi(); break;
    case "where": Where(); break;
    case "quit": return false;
    default: output.WriteLine("? " + words[0] + " — frames N · key NAME[+NAME] [frames]|down|up · click TEXT · type TEXT · mouse X Y|down|up B · scroll D · touch begin|move|end ID [X Y] · wait TEXT [s] · ui · where · quit"); break;
   }
   return !EngineLoop.QuitRequested;
  }

  /// <summary>Presses (or releases) a key and keeps it so across the next commands, e.g. Shift during a mouse drag.</summary>
  void Hold(string name, bool down) {
   if (!Enum.TryParse(name, true, out KeyCode key)) { output.WriteLine("? key " + name); return; }
   Input.SetKey(key, down); Frames(1);
  }

  /// <summary>NAME may join keys held together with '+', e.g. LeftShift+W.</summary>
  void Key(string name, int frames) {
   var keys = new KeyCode[name.Split('+').Length]; int k = 0;
   foreach (var part in name.Split('+')) if (!Enum.TryParse(part, true, out keys[k++])) { output.WriteLine("? key " + part); return; }
   foreach (var key in keys) Input.SetKey(key, true); Frames(Math.Max(1, frames));
   foreach (var key in keys) Input.SetKey(key, false); Frames(1);
  }

  void Click(string text) {
   // A button labelled exactly TEXT comes before one whose label only contains it («Обновить» vs «Обновить до 1.5.0»).
   var button = UiQuery.Buttons().Where(b => b.interactable && UiQuery.Label(b).Contains(text)).OrderBy(b => UiQuery.Label(b) != text).FirstOrDefault();
   if (button) { UiQuery.Click(button); Frames(1); return; }
   var drawn = GUI.Drawn.LastOrDefault(d => d.text != null && d.text.Contains(text));
   if (drawn != null) { Tap(new Vector2(drawn.rect.center.x, Screen.height - drawn.rect.center.y)); return; }
   output.WriteLine("no button: " + text);
  }

  void Tap(Vector2 at) {
   Input.mousePosition = at; Frames(1);
   Input.SetMouseButton(0, true); Frames(1);
   Input.SetMouseButton(0, false); Frames(1);
  }

  void Type(string text) {
   var field = UiQuery.InputFields().FirstOrDefault();
   if (!field) { output.WriteLine("no input field"); return; }
   UiQuery.Type(field, text); Frames(1);
  }

  void Mouse(string[] words) {
   if (words[1] == "down" || words[1] == "up") Input.SetMouseButton(int.Parse(words[2]), words[1] == "down");
   else Input.mousePosition = new Vector3(F(words[1]), F(words[2]));
   Frames(1);
  }

  void Touch(string[] words) {
   int id = int.Parse(words[2]);
   var phase = words[1] switch { "begin" => TouchPhase.Began, "move" => TouchPhase.Moved, _ => TouchPhase.Ended };
   var position = words.Length > 4 ? new Vector2(F(words[3]), F(words[4])) : (Vector2?)null;
   Input.SetTouch(id, phase, position); Frames(1);
  }

  void Wait(string[] words) {
   float seconds = 10; var parts = words.Skip(1).ToList();
   if (parts.Count > 1 && float.TryParse(parts[^1], NumberStyles.Float, CultureInfo.InvariantCulture, out var s)) { seconds = s; parts.RemoveAt(parts.Count - 1); }
   string text = string.Join(" ", parts); float end = Time.realtimeSinceStartup + seconds;
   while (Time.realtimeSinceStartup < end && !EngineLoop.QuitRequested) {
    if (UiQuery.Texts().Any(t => t.text.Contains(text)) || GUI.Drawn.Any(d => d.text != null && d.text.Contains(text))) { output.WriteLine("seen: " + text); return; }
    Frames(1);
   }
   output.WriteLine("not seen: " + text);
  }

  public void PrintUi() {
   foreach (var t in UiQuery.Texts()) if (!t.GetComponentInParent<Button>()) output.WriteLine("  " + t.text.Replace("\n", " / "));
   foreach (var b in UiQuery.Buttons()) output.WriteLine("  [" + UiQuery.Label(b) + "]" + (b.interactable ? "" : " [off]"));
   foreach (var d in GUI.Drawn) if (!string.IsNullOrEmpty(d.text)) output.WriteLine("  " + d.text.Replace("\n", " / "));
  }

  void Where() {
   var visitor = UnityEngine.Object.FindAnyObjectByType<VisitorMotor>();
   var p = visitor ? visitor.transform.position : Camera.main ? Camera.main.transform.position : Vector3.zero;
   var c = visitor && Camera.main ? Camera.main.transform.position : p;
   output.WriteLine($"scene {SceneManager.GetActiveScene().name} · {(visitor ? "visitor" : "camera")} ({p.x:0.0}, {p.y:0.0}, {p.z:0.0})" + (c != p ? $" · camera ({c.x:0.0}, {c.y:0.0}, {c.z:0.0})" : "") + (Screen.fullScreen ? " · full screen" : ""));
   // The visitor's body and the personal accessories NativeAvatarStyle hung on its bones.
   if (visitor && visitor.Body) output.WriteLine("  body " + visitor.Body.name + string.Concat(visitor.Body.GetComponentsInChildren<Transform>()
    .Where(t => t.name.StartsWith("Personal ")).Select(t => " · " + t.name + " on " + t.parent.name)));
   // Other people within 12 m: the object that holds them, their body, and where that body stands and faces
   // (a holder places some people; others walk their body inside a resting holder).
   if (visitor) foreach (var walk in UnityEngine.Object.FindAll<WalkAnimation>()) {
    var holder = walk.transform.parent; var at = walk.transform.position;
    if (!holder || walk.transform.IsChildOf(visitor.transform) || Vector3.Distance(at, p) > 12) continue;
    output.WriteLine($"  person {holder.name} · {walk.name} ({at.x:0.0}, {at.y:0.0}, {at.z:0.0}) facing {walk.transform.eulerAngles.y:0.0}");
   }
  }
 }
}
