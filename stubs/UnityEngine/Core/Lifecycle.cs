// Engine stand-in: the live scene — object registry, Awake/OnEnable/Start/OnDisable, per-frame messages, destruction.
using System;
using System.Collections.Generic;

namespace UnityEngine {
 internal static class Lifecycle {
  /// <summary>Every GameObject not yet destroyed (compacted after destroys), in creation order.</summary>
  internal static readonly List<GameObject> Objects = new List<GameObject>();
  static readonly List<Behaviour> behaviours = new List<Behaviour>(); // by execution order, then creation
  static readonly List<Behaviour> startQueue = new List<Behaviour>();
  static readonly List<(Object obj, double due)> destroyQueue = new List<(Object, double)>();
  static int lastSeq;
  static bool dirty;

  internal static void Register(GameObject go) => Objects.Add(go);
  internal static void Register(Behaviour b) {
   b.order = Messages.Order(b.GetType()); b.seq = ++lastSeq;
   int lo = 0, hi = behaviours.Count;
   while (lo < hi) { int mid = (lo + hi) / 2; if (behaviours[mid].order <= b.order) lo = mid + 1; else hi = mid; }
   behaviours.Insert(lo, b);
  }

  /// <summary>Brings a behaviour's messages in line with its state: Awake on first activation, then OnEnable or
  /// OnDisable when "enabled and active in the scene" changes; a first enable queues Start.</summary>
  internal static void Refresh(Behaviour b) {
   if (b.destroyed || b.dying || b.m_GameObject is null) return;
   bool live = b.m_GameObject.Live;
   if (live && !b.awoken) {
    b.awoken = true; Messages.Send(b, Msg.Awake);
    if (b.destroyed || b.dying) return;
    live = b.m_GameObject.Live;
   }
   bool want = live && b.enabled && b.awoken;
   if (want == b.enableState) return;
   b.enableState = want;
   if (want) {
    Messages.Send(b, Msg.OnEnable);
    if (!b.started && !b.startQueued) { b.startQueued = true; startQueue.Add(b); }
   } else Messages.Send(b, Msg.OnDisable);
  }

  /// <summary>After SetActive or SetParent: refreshes the behaviours of the subtree if its liveness changed;
  /// deactivation stops their coroutines.</summary>
  internal static void LiveChanged(GameObject root, bool wasLive) {
   if (root.Live == wasLive) return;
   foreach (var go in root.Subtree(false)) {
    foreach (var c in go.components.ToArray()) if (c is Behaviour b) Refresh(b);
    if (!go.Live) foreach (var c in go.components.ToArray()) if (c is MonoBehaviour mb) mb.StopAllCoroutines();
   }
  }

  internal static void RunStarts() {
   for (int round = 0; round < 100 && startQueue.Count > 0; round++) {
    var batch = startQueue.ToArray(); startQueue.Clear();
    Array.Sort(batch, (a, b) => a.order != b.order ? a.order.CompareTo(b.order) : a.seq.CompareTo(b.seq));
    foreach (var b in batch) {
     b.startQueued = false;
     if (b.destroyed || b.started || !b.enableState) continue;
     b.started = true; Messages.Send(b, Msg.Start);
    }
   }
  }

  /// <summary>Sends a per-frame message to every started, enabled behaviour on an active object.</summary>
  internal static void Send(Msg m) {
   foreach (var b in behaviours.ToArray())
    if (b.started && b.enableState && !b.destroyed && Messages.Has(b, m)) Messages.Send(b, m);
  }
  internal static void Send(Msg m, bool value) {
   foreach (var b in behaviours.ToArray())
    if (b.enableState && !b.destroyed && Messages.Has(b, m)) Messages.Send(b, m, value);
  }

  internal static void QueueDestroy(Object obj, float t) {
   if (obj is null || obj.destroyed || obj.dying) return;
   if (t > 0f) { destroyQueue.Add((obj, Time.timeAsDouble + t)); return; }
   if (obj.destroyQueued) return;
   obj.destroyQueued = true; destroyQueue.Add((obj, 0));
  }

  /// <summary>End of frame: destroys everything due, including what OnDestroy handlers destroy in turn.</summary>
  internal static void ProcessDestroys() {
   for (int round = 0; round < 100 && destroyQueue.Count > 0; round++) {
    double now = Time.timeAsDouble;
    var due = destroyQueue.FindAll(e => e.due <= now);
    if (due.Count == 0) break;
    destroyQueue.RemoveAll(e => e.due <= now);
    foreach (var e in due) DestroyNow(e.obj);
   }
   Compact();
  }

  internal static void DestroyNow(Object obj) {
   if (obj is null || obj.destroyed || obj.dying) return;
   switch (obj) {
    case GameObject go: DestroyTree(go); break;
    case Transform _: obj.destroyQueued = false; Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); break;
    case Component c: DestroyComponent(c); break;
    default: obj.destroyed = true; EngineDestroy(obj); break;
   }
  }

  static void DestroyTree(GameObject root) {
   var tree = root.Subtree(true);
   foreach (var go in tree) { go.dying = true; foreach (var c in go.components) c.dying = true; }
   foreach (var go in tree) foreach (var c in go.components.ToArray()) if (c is Behaviour b && b.enableState) { b.enableState = false; Messages.Send(b, Msg.OnDisable); }
   foreach (var go in tree) foreach (var c in go.components.ToArray()) if (c is Behaviour b && b.awoken) Messages.Send(b, Msg.OnDestroy);
   var t = root.transform;
   t.m_Parent?.m_Children.Remove(t);
   t.m_Parent = null;
   foreach (var go in tree) {
    foreach (var c in go.components) { c.destroyed = true; if (c is MonoBehaviour mb) mb.StopAllCoroutines(); EngineDestroy(c); }
    go.destroyed = true; EngineDestroy(go);
   }
   dirty = true;
  }

  /// <summary>
  /// There is no [RequireComponent] check, so a component that another one on the object requires
  /// is removed like any other, whereas Unity refuses with an error saying the other component
  /// depends on it.
  /// </summary>
  static void DestroyComponent(Component c) {
   c.dying = true;
   if (c is Behaviour b) {
    if (b.enableState) { b.enableState = false; Messages.Send(b, Msg.OnDisable); }
    if (b.awoken) Messages.Send(b, Msg.OnDestroy);
   }
   c.m_GameObject?.components.Remove(c);
   c.destroyed = true;
   if (c is MonoBehaviour mb) mb.StopAllCoroutines();
   EngineDestroy(c);
   dirty = true;
  }

  static void EngineDestroy(Object obj) { try { obj.OnEngineDestroy(); } catch (Exception e) { Debug.LogException(e); } }

  /// <summary>Scene change: destroys every root object (assets stay).</summary>
  internal static void UnloadScene() {
   foreach (var go in Objects.ToArray())
    if (!go.destroyed && go.transform.m_Parent is null && !go.isAsset) DestroyNow(go);
   Compact();
  }

  static void Compact() {
   if (!dirty) return;
   dirty = false;
   Objects.RemoveAll(g => g.destroyed);
   behaviours.RemoveAll(b => b.destroyed);
   startQueue.RemoveAll(b => b.destroyed);
  }

  internal static void Clear() {
   UnloadScene();
   destroyQueue.Clear(); startQueue.Clear();
   Compact();
  }
 }
}
