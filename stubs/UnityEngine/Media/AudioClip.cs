// Engine stand-in: AudioClip, a named block of samples (nothing is heard).
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        float[] sampleData;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        /// <summary>
        /// The stream argument is ignored and every clip keeps its samples in memory, whereas Unity
        /// streams a clip created with stream set.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0) throw new ArgumentException("AudioClip.Create needs positive length, channels and frequency");
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, sampleData = new float[lengthSamples * channels] };
        }

        // Copies interleaved samples in from offsetSamples (a per-channel sample index), clipped to the clip's end.
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0 || offsetSamples >= samples) return false;
            int start = offsetSamples * channels;
            Array.Copy(data, 0, sampleData, start, Math.Min(data.Length, sampleData.Length - start));
            return true;
        }

        internal override Object CloneForInstantiate()
        {
            var copy = (AudioClip)base.CloneForInstantiate();
            copy.sampleData = (float[])sampleData?.Clone();
            return copy;
        }
    }
}
