// Engine stand-in: AudioSource, keeps its playback state and moves its time on while playing (nothing is heard).
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f, spatialBlend, panStereo;
        public bool loop, mute, playOnAwake = true;

        bool playing, paused;
        float oneShot;

        public float time { get; set; }
        public bool isPlaying => (playing && !paused && clip) || oneShot > 0f;

        public void Play() { if (!clip) return; playing = true; paused = false; if (time >= clip.length) time = 0f; }
        public void Pause() { if (playing) paused = true; }
        public void UnPause() { if (playing) paused = false; }
        public void Stop() { playing = paused = false; oneShot = 0f; time = 0f; }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { if (clip) oneShot = Mathf.Max(oneShot, clip.length); }

        void Start() { if (playOnAwake) Play(); }

        void Update()
        {
            // Playback follows Time.deltaTime, so timeScale slows it and negative pitch runs
            // forward; Unity audio ignores timeScale and reverses on negative pitch.
            float step = Time.deltaTime * Mathf.Abs(pitch);
            if (oneShot > 0f) oneShot = Mathf.Max(0f, oneShot - step);
            if (!playing || paused || !clip) return;
            time += step;
            if (time < clip.length) return;
            if (loop) time = clip.length > 0f ? time % clip.length : 0f;
            else { playing = false; time = 0f; }
        }
    }
}
