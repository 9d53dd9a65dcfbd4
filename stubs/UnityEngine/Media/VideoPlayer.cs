// Engine stand-in: VideoPlayer, prepares from a local file's MP4 header and plays by advancing its time each frame.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event EventHandler prepareCompleted;
        public event ErrorEventHandler errorReceived;
        public event EventHandler seekCompleted;
        public event EventHandler loopPointReached;

        public VideoSource source = VideoSource.VideoClip;
        public VideoRenderMode renderMode = VideoRenderMode.CameraFarPlane;
        public RenderTexture targetTexture;
        public VideoAspectRatio aspectRatio = VideoAspectRatio.FitVertically;
        public VideoAudioOutputMode audioOutputMode = VideoAudioOutputMode.Direct;
        public ushort controlledAudioTrackCount = 1;
        public bool playOnAwake = true, waitForFirstFrame = true, skipOnDrop = true, isLooping;

        string address;
        // Setting a url switches the source to it, as the engine does.
        public string url { get => address; set { address = value; source = VideoSource.Url; } }

        /// <summary>
        /// Track settings are only stored and no audio reaches the AudioSource, unlike Unity, which
        /// routes the track to it in AudioSource mode.
        /// </summary>
        readonly Dictionary<ushort, bool> audioTracks = new Dictionary<ushort, bool>();
        readonly Dictionary<ushort, AudioSource> audioTargets = new Dictionary<ushort, AudioSource>();
        public void EnableAudioTrack(ushort trackIndex, bool enabled) => audioTracks[trackIndex] = enabled;
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) => audioTargets[trackIndex] = source;

        bool preparing, playRequested, seekPending;
        int prepareFrame, seekFrame, changes;
        double position;

        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public double length { get; private set; }
        public bool canSetTime => isPrepared;

        public double time
        {
            get => position;
            set
            {
                changes++;
                position = Math.Max(0, isPrepared ? Math.Min(value, length) : value);
                if (isPrepared) { seekPending = true; seekFrame = Time.frameCount; }
            }
        }

        // The file is read on a later frame, in Update, like the engine's asynchronous preparation.
        public void Prepare()
        {
            if (isPrepared || preparing) return;
            preparing = true; prepareFrame = Time.frameCount;
        }

        public void Play()
        {
            changes++;
            if (!isPrepared) { playRequested = true; Prepare(); return; }
            if (position >= length) position = 0;
            isPlaying = true;
        }

        public void Pause() { changes++; playRequested = false; isPlaying = false; }

        public void Stop()
        {
            changes++;
            preparing = playRequested = seekPending = isPlaying = isPrepared = false;
            position = 0;
        }

        void Start() { if (playOnAwake) Play(); }

        void Update()
        {
            if (preparing && Time.frameCount > prepareFrame) Open();
            if (seekPending && Time.frameCount > seekFrame) { seekPending = false; seekCompleted?.Invoke(this); }
            if (!isPlaying) return;
            position += Time.deltaTime;
            if (position < length) return;
            position = length;
            int before = changes;
            loopPointReached?.Invoke(this);
            // A handler that played, paused, stopped or seeked has the last word.
            if (changes != before) return;
            if (isLooping) position = 0; else isPlaying = false;
        }

        void Open()
        {
            preparing = false;
            string path = address, failure = null;
            double? seconds = null;
            // A VideoClip source always fails here, as there is no clip field; Unity plays the
            // assigned VideoClip.
            if (source != VideoSource.Url || string.IsNullOrEmpty(path)) failure = "VideoPlayer has no url to play";
            else
            {
                // Only a local path or file URI is read, and only for the MP4 header's length;
                // Unity also streams http URLs and decodes frames and audio.
                if (Uri.TryCreate(path, UriKind.Absolute, out var uri) && uri.IsFile) path = uri.LocalPath;
                try { using (var stream = File.OpenRead(path)) seconds = Mp4Header.Length(stream); }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
                { failure = "Cannot read file " + path + ": " + e.Message; }
                if (failure == null && seconds == null) failure = "No video header (moov/mvhd) in " + path;
            }
            if (failure != null) { playRequested = false; errorReceived?.Invoke(this, failure); return; }
            length = seconds.Value; isPrepared = true;
            position = Math.Min(position, length);
            if (playRequested) { playRequested = false; if (position >= length) position = 0; isPlaying = true; }
            prepareCompleted?.Invoke(this);
        }
    }
}
