// Engine stand-in: MonoBehaviour — the base of the project's scripts; owns their coroutines.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
 public class MonoBehaviour : Behaviour {
  internal List<Coroutine> coroutines = new List<Coroutine>();

  /// <summary>Runs the routine at once up to its first yield, then after each frame's Update.</summary>
  public Coroutine StartCoroutine(IEnumerator routine) {
   if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
   if (destroyed || m_GameObject == null || !m_GameObject.Live) {
    Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
    return null;
   }
   return Coroutines.Start(this, routine);
  }
  public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) Coroutines.Stop(routine); }
  public void StopAllCoroutines() { foreach (var c in coroutines.ToArray()) Coroutines.Stop(c); }

  internal override void ResetForClone(GameObject owner) { base.ResetForClone(owner); coroutines = new List<Coroutine>(); }
 }
}
