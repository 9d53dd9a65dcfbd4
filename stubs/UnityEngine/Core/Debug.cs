// Engine stand-in: Debug — log lines go to standard output; warnings and errors carry a prefix.
using System;

namespace UnityEngine {
 public class Debug {
  /// <summary>Errors and exceptions logged so far (tests can check it stays 0).</summary>

  public static void Log(object message) => Write("", message);
  public static void LogWarning(object message) => Write("[warn] ", message);
  public static void LogError(object message) { Write("[error] ", message); }
  internal static void LogException(Exception e) { Write("[error] ", e); }

  static void Write(string prefix, object message) => Console.Out.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
 }
}
