// Engine stand-in: what a coroutine can yield — WaitForSeconds, WaitForSecondsRealtime, custom waits, AsyncOperation.
namespace UnityEngine {
 public class YieldInstruction { }

 public sealed class WaitForSeconds : YieldInstruction {
  internal readonly float seconds;
  public WaitForSeconds(float seconds) { this.seconds = seconds; }
 }

 public abstract class CustomYieldInstruction {
  public abstract bool keepWaiting { get; }
 }

 public class WaitForSecondsRealtime : CustomYieldInstruction {
  double until = -1;
  readonly float waitTime;
  public WaitForSecondsRealtime(float time) { waitTime = time; }
  public override bool keepWaiting {
   get {
    if (until < 0) until = Time.realtimeSinceStartupAsDouble + waitTime;
    if (Time.realtimeSinceStartupAsDouble < until) return true;
    until = -1; return false;
   }
  }
 }

 /// <summary>Done when completed through Complete(), once Time.frameCount reaches the frame given to
 /// CompleteOnFrame, or when a subclass's Poll says so.</summary>
 public class AsyncOperation : YieldInstruction {
  volatile bool done;
  int readyFrame = int.MaxValue;
  public bool isDone => done || Time.frameCount >= readyFrame || Poll();
  internal void Complete() => done = true;
  internal void CompleteOnFrame(int frame) => readyFrame = frame;
  internal virtual bool Poll() => false;
 }
}
