// Player stand-in: the start. Builds the named scene (Universe by default), runs frames paced to
// Application.targetFrameRate, each given the real time since the previous one (at most 1/3 s, as the
// engine caps a long frame), and reads typed commands from standard input, one a line.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Garrito.Player {
 static class Program {
  static int Main(string[] args) {
   var scene = args.FirstOrDefault(a => !a.StartsWith("--")) ?? "Universe";
   Scenes.Register();
   if (!SceneManager.Builders.ContainsKey(scene)) { Console.Error.WriteLine("unknown scene " + scene + "; scenes: " + string.Join(", ", SceneManager.Builders.Keys)); return 2; }
   SceneManager.LoadSceneAsync(scene);
   var clock = Stopwatch.StartNew(); double next = 0, last = 0;
   var commands = new Commands(Console.Out);
   commands.RunFrames = n => { for (int i = 0; i < n && !EngineLoop.QuitRequested; i++) { Pace(clock, ref next, commands.FrameTime);
    double now = clock.Elapsed.TotalSeconds; EngineLoop.Frame((float)Math.Min(now - last, 1.0 / 3)); last = now; } };
   var lines = new BlockingCollection<string>();
   new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
   while (!EngineLoop.QuitRequested) {
    if (lines.TryTake(out var line)) { Console.WriteLine("> " + line); if (!commands.Run(line)) break; }
    else if (lines.IsCompleted) break;
    else commands.Frames(1);
   }
   return 0;
  }

  static void Pace(Stopwatch clock, ref double next, float frame) {
   double wait = next - clock.Elapsed.TotalSeconds;
   if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
   next = Math.Max(next, clock.Elapsed.TotalSeconds - frame) + frame;
  }
 }
}
