// Engine stand-in: Profiler — memory figures from the managed heap.
namespace UnityEngine.Profiling {
 public sealed class Profiler {
  public static long GetTotalAllocatedMemoryLong() => System.GC.GetTotalMemory(false);
 }
}
