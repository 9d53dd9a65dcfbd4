// Engine stand-in: ScriptableObject (data assets; Resources fills them from .asset JSON).
using System;

namespace UnityEngine {
 public class ScriptableObject : Object {
  public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
  public static ScriptableObject CreateInstance(Type type) {
   if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract) return null;
   return (ScriptableObject)Activator.CreateInstance(type, true);
  }
 }
}
