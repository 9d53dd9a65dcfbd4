// Engine stand-in: AudioLowPassFilter, keeps its cutoff (nothing is filtered).
namespace UnityEngine
{
    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency = 5007.7f;
    }
}
