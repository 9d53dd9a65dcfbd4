// Engine stand-in: coroutines — a stack of nested enumerators stepped after each frame's Update.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
 public sealed class Coroutine : YieldInstruction {
  internal MonoBehaviour owner;
  internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
  internal object wait;
  internal double waitUntil;
  internal int frame;
  internal bool finished;
  internal Coroutine() { }
 }

 internal static class Coroutines {
  static readonly List<Coroutine> running = new List<Coroutine>();

  internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine) {
   var co = new Coroutine { owner = owner };
   co.stack.Push(routine);
   owner.coroutines.Add(co); running.Add(co);
   Step(co);
   return co;
  }

  internal static void Stop(Coroutine co) {
   if (co.finished) return;
   co.finished = true; co.stack.Clear(); co.wait = null;
   co.owner?.coroutines.Remove(co);
  }

  /// <summary>Advances the routine until it yields something to wait for, or ends.</summary>
  static void Step(Coroutine co) {
   while (!co.finished) {
    var top = co.stack.Peek();
    bool moved;
    try { moved = top.MoveNext(); }
    catch (Exception e) { Debug.LogException(e); Stop(co); return; }
    if (co.finished) return;
    if (!moved) { co.stack.Pop(); if (co.stack.Count == 0) { Stop(co); return; } continue; }
    var y = top.Current;
    if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
    if (y is CustomYieldInstruction custom && !custom.keepWaiting) continue;
    co.wait = y; co.frame = Time.frameCount;
    if (y is WaitForSeconds w) co.waitUntil = Time.timeAsDouble + w.seconds;
    return;
   }
  }

  static bool Ready(Coroutine co) {
   switch (co.wait) {
    case null: return true;
    case WaitForSeconds _: return Time.timeAsDouble >= co.waitUntil;
    case CustomYieldInstruction c: return !c.keepWaiting;
    case AsyncOperation a: return a.isDone;
    case Coroutine other: return other.finished;
    // Any other yielded object resumes on the next frame's Tick, after Update, whereas Unity
    // resumes WaitForEndOfFrame at the end of the same frame and WaitForFixedUpdate after
    // FixedUpdate.
    default: return true;
   }
  }

  /// <summary>Resumes every routine whose wait is over; a routine never resumes in the frame it yielded.</summary>
  internal static void Tick() {
   foreach (var co in running.ToArray()) {
    if (co.finished) continue;
    if (!co.owner) { Stop(co); continue; }
    if (co.frame == Time.frameCount) continue;
    bool ready;
    try { ready = Ready(co); } catch (Exception e) { Debug.LogException(e); Stop(co); continue; }
    if (ready) Step(co);
   }
   running.RemoveAll(c => c.finished);
  }

  internal static void Clear() { foreach (var co in running.ToArray()) Stop(co); running.Clear(); }
 }
}
