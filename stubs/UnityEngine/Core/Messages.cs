// Engine stand-in: engine messages (Awake, Update, ...) found by reflection on Behaviour types, with their execution order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
 /// <summary>
 /// Only these ten messages are looked up and sent; FixedUpdate, collision and trigger callbacks,
 /// OnValidate and the like have no entry here, though Unity calls them.
 /// </summary>
 internal enum Msg { Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy, OnApplicationFocus, OnApplicationPause }

 internal static class Messages {
  const int Count = 10;
  const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
  static readonly Dictionary<Type, MethodInfo[]> table = new Dictionary<Type, MethodInfo[]>();

  static MethodInfo[] For(Type type) {
   lock (table) {
    if (table.TryGetValue(type, out var methods)) return methods;
    methods = new MethodInfo[Count];
    for (int m = 0; m < Count; m++) {
     var msg = (Msg)m;
     var args = msg == Msg.OnApplicationFocus || msg == Msg.OnApplicationPause ? new[] { typeof(bool) } : Type.EmptyTypes;
     for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType) {
      var found = t.GetMethod(msg.ToString(), Declared, null, args, null);
      if (found != null && !found.IsGenericMethodDefinition) { methods[m] = found; break; }
     }
    }
    return table[type] = methods;
   }
  }

  internal static bool Has(Behaviour b, Msg m) => For(b.GetType())[(int)m] != null;

  internal static int Order(Type type) => type.GetCustomAttribute<DefaultExecutionOrder>(false)?.order ?? 0;

  /// <summary>Calls the message if the behaviour's type has it; exceptions are logged, as the engine does.
  /// A Start that returns IEnumerator runs as a coroutine.</summary>
  internal static void Send(Behaviour b, Msg m) {
   var method = For(b.GetType())[(int)m];
   if (method == null) return;
   try {
    if (method.ReturnType == typeof(void)) {
     b.calls ??= new Action[Count];
     var call = b.calls[(int)m] ??= (Action)Delegate.CreateDelegate(typeof(Action), b, method);
     call();
    } else {
     var result = Invoke(method, b, null);
     if (m == Msg.Start && result is IEnumerator routine && b is MonoBehaviour mb) mb.StartCoroutine(routine);
    }
   } catch (Exception e) { Debug.LogException(e); }
  }

  internal static void Send(Behaviour b, Msg m, bool value) {
   var method = For(b.GetType())[(int)m];
   if (method == null) return;
   try { Invoke(method, b, new object[] { value }); } catch (Exception e) { Debug.LogException(e); }
  }

  static object Invoke(MethodInfo method, object target, object[] args) {
   try { return method.Invoke(target, args); }
   catch (TargetInvocationException e) when (e.InnerException != null) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
  }
 }
}
