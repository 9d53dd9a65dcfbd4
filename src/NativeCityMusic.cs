/*
 * Plays looping background music for each city zone, mixed by the listener's distance to that
 * zone's speaker points and by whether a large collider lies between them. Start reads the zone
 * catalog from Resources, builds one channel per zone (an AudioSource plus a low-pass filter),
 * restores the enabled flag, level and per-zone track choice from PlayerPrefs, and builds the
 * music panel. Update calls Sample every 0.12 s of unscaled time to set each channel's target
 * gain, pan and cutoff, then eases the real source values towards those targets every frame. Clips
 * are loaded by the Load coroutine only while a channel is audible, and Release unloads them after
 * a track change or 20 s of quiet.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Garrito.Universe
{
    [Serializable] public sealed class NativeMusicCatalog { public NativeMusicZone[] zones; }
    public sealed class NativeCityMusic : MonoBehaviour
    {
        /// <summary>
        /// index is the chosen track and loadedIndex the track now in the clip, with -1 meaning
        /// none. gain, pan and cutoff are targets written by Sample. quiet counts the seconds the
        /// channel has spent not allowed or inaudible.
        /// </summary>
        sealed class Channel { public AudioSource source; public AudioLowPassFilter filter; public int index, loadedIndex = -1; public bool loading; public float gain, pan, quiet, cutoff = 18000; }
        Channel[] channels = Array.Empty<Channel>();
        /// <summary>
        /// Shared scratch buffer for Blocked; RaycastNonAlloc fills at most 32 entries and drops
        /// any further hits.
        /// </summary>
        readonly RaycastHit[] hits = new RaycastHit[32];
        GameObject panel; Text label,toggleText,levelText; bool focused=true,paused; string error=""; float nextSample;
        public NativeCity City;
        public float Level { get; private set; } = 0.28f;
        public bool MusicEnabled  { get; private set; }
        public int ActiveZone { get; private set; } = -1;
        public NativeMusicZone[] Zones { get; private set; }
        public bool PanelOpen => panel && panel.activeSelf;
        public int LoadedClips { get { int n=0; foreach(var c in channels) if(c.source.clip) n++; return n; } }
        /// <summary>
        /// Ready needs exactly three channels, so a catalog with any other zone count leaves Update
        /// and Next inert.
        /// </summary>
        public bool Ready => channels.Length == 3;
        /// <summary>
        /// A paused source whose volume is still above zero counts as not silent.
        /// </summary>
        public bool Silent  { get { foreach (var c in channels) if (c.source.isPlaying || c.source.volume > 0) return false; return true; } }

        IEnumerator Start()
        {
            var asset=Resources.Load<TextAsset>("Native/music");
            // Returning here leaves channels empty, so Ready stays false and Update does nothing.
            if(!asset) { Debug.LogError("GARRITO_MUSIC_CATALOG_MISSING"); yield break; }
            Zones=JsonUtility.FromJson<NativeMusicCatalog>(asset.text).zones;
            channels=new Channel[Zones.Length];
            MusicEnabled=PlayerPrefs.GetInt("native.music.enabled",0)==1;
            Level=Mathf.Clamp01(PlayerPrefs.GetFloat("native.music.level",.28f));
            for(int i=0;i<channels.Length;i++)
            {
                var go=new GameObject("Music · "+Zones[i].id); go.transform.SetParent(transform,false);
                var source=go.AddComponent<AudioSource>(); source.playOnAwake=false; source.loop=true; source.volume=0; source.spatialBlend=0;
                var filter=go.AddComponent<AudioLowPassFilter>(); filter.cutoffFrequency=18000;
                // The saved track index is clamped into the zone's track range; for example, a
                // stored 5 with two tracks becomes 1.
                channels[i]=new Channel { source=source, filter=filter, index=Mathf.Clamp(PlayerPrefs.GetInt("native.music."+Zones[i].id,0),0,Zones[i].tracks.Length-1) };
            }
            var canvas=NativeUI.Canvas(transform); canvas.sortingOrder=30; var root=NativeUI.Content(canvas);
            // Only non-mobile devices show the G shortcut, which matches the key that Update
            // checks.
            NativeUI.Button(NativeUI.Panel(root,new Vector2(0,-18),new Vector2(180,54),new Vector2(.5f,1)),NativeDevice.Mobile?"♫ Музыка":"♫ Музыка · G",new Vector2(4,-4),new Vector2(172,46),TogglePanel);
            var music=NativeUI.Panel(root,new Vector2(0,-82),new Vector2(350,260),new Vector2(.5f,1));
            panel=music.gameObject; label=NativeUI.Text(music,"Музыка города",new Vector2(16,-12),new Vector2(318,68),18);
            toggleText=NativeUI.Button(music,"",new Vector2(12,-88),new Vector2(326,44),()=>SetEnabled(!MusicEnabled)).GetComponentInChildren<Text>();
            NativeUI.Button(music,"−",new Vector2(12,-140),new Vector2(54,44),()=>SetLevel(Level-.1f));
            levelText=NativeUI.Text(music,"",new Vector2(83,-148),new Vector2(188,32),17);
            NativeUI.Button(music,"+",new Vector2(284,-140),new Vector2(54,44),()=>SetLevel(Level+.1f));
            NativeUI.Button(music,"Другой трек",new Vector2(12,-198),new Vector2(186,44),Next);
            NativeUI.Button(music,"Закрыть",new Vector2(207,-198),new Vector2(131,44),TogglePanel);
            // The panel is hidden only after its label, toggle and level texts are assigned, so
            // Update can fill them as soon as it is opened.
            panel.SetActive(false);
            // The speaker prop loads last and is optional; if it is missing, nothing is spawned
            // and the music still works.
            var speakers=Resources.LoadAsync<GameObject>("Native/prop-city-speakers");
            yield return speakers;
            if(speakers.asset) Instantiate((GameObject)speakers.asset,transform,false);
        }
        public void TogglePanel()  { if (panel) panel.SetActive(!panel.activeSelf); }
        /// <summary>
        /// Disabling silences every channel at once instead of waiting for the fade. It also clears
        /// any load error shown in the panel.
        /// </summary>
        public void SetEnabled(bool value)  { MusicEnabled=value; error = ""; PlayerPrefs.SetInt("native.music.enabled",value?1:0); PlayerPrefs.Save(); if(!value) Silence(); }
        /// <summary>
        /// The clamp makes the ± buttons stop at the ends; 0.28 lowered three times gives 0.18,
        /// then 0.08, then 0.
        /// </summary>
        public void SetLevel(float level)  { Level=Mathf.Clamp01(level); PlayerPrefs.SetFloat("native.music.level",Level); PlayerPrefs.Save(); }
        /// <summary>
        /// Only the index changes here. Update then sees loadedIndex ≠ index, fades the channel to
        /// zero, releases the old clip, and Load fetches the new track. With two tracks, index 1
        /// wraps to 0.
        /// </summary>
        public void Next()  { if (!Ready || ActiveZone < 0) return; var c=channels[ActiveZone]; c.index=(c.index+1)%Zones[ActiveZone].tracks.Length; PlayerPrefs.SetInt("native.music."+Zones[ActiveZone].id,c.index); PlayerPrefs.Save(); }
        /// <summary>
        /// Quadratic falloff: at radius 20 and distance 10, falloff is 0.5 and the result is level
        /// × 0.25. A second factor fades linearly from listener z 27 to 0 at z 36, so z 31.5 halves
        /// the gain. Blocked paths are scaled by 0.23.
        /// </summary>
        public static float Gain(Vector3 listener, Vector3 speaker, float radius, float level, bool blocked)
        {
            float falloff = Mathf.Clamp01(1 - Vector3.Distance(listener,speaker)/radius);
            return level*falloff*falloff*(1-Mathf.Clamp01((listener.z-27)/9))*(blocked ? .23f : 1);
        }
        bool Blocked(Vector3 speaker, Vector3 listener)
        {
            var vector = listener - speaker; float distance = vector.magnitude;
            // The ray stops 0.05 short of the listener so it does not hit whatever sits at the
            // listener's position; near-coincident points count as open.
            if (distance < .1f) return false;
            int n = Physics.RaycastNonAlloc(speaker,vector/distance,hits,distance-.05f,~0,QueryTriggerInteraction.Ignore);
            for(int i=0;i<n;i++)
            {
                var bounds=hits[i].collider.bounds;
                // Benches/props are not buildings or sound barriers.
                if(bounds.size.y < 1.2f || Mathf.Max(bounds.size.x,bounds.size.z) < 4f || bounds.Contains(speaker)) continue;
                // One qualifying hit is enough, because the non-alloc results are unordered and
                // the loop does not look for the nearest.
                return true;
            }
            return false;
        }
        /// <summary>
        /// Each zone keeps only its loudest speaker's gain, pan and cutoff. ActiveZone becomes the
        /// zone with the highest gain above 0.001, or -1 if none passes.
        /// </summary>
        public void Sample(Vector3 eye, Vector3 right)
        {
            ActiveZone=-1;
            float best=.001f;
            for(int i=0;i<channels.Length;i++)
            {
                var c=channels[i]; c.gain=0; c.pan=0; c.cutoff=18000;
                foreach(var speaker in Zones[i].sources)
                {
                    bool blocked = Blocked(speaker,eye);
                    float gain = Gain(eye,speaker,Zones[i].radius,Zones[i].level,blocked);
                    // Pan is the direction to the speaker projected on the camera's right axis,
                    // clamped to ±0.85 so it never goes fully to one side. A blocked loudest
                    // speaker drops the cutoff to 850 Hz, which muffles it.
                    if(gain > c.gain) { c.gain=gain; c.pan=Mathf.Clamp(Vector3.Dot((speaker-eye).normalized,right),-.85f,.85f); c.cutoff=blocked?850:18000; }
                }
                // The strict comparison means a tie keeps the lower zone index.
                if(c.gain>best) { best=c.gain; ActiveZone=i; }
            }
        }
        void Update()
        {
            if (!Ready || !City || !City.Ready) return;
            if (Input.GetKeyDown(KeyCode.G)) TogglePanel();
            // Unscaled time keeps the sampling and fades running when timeScale is 0, and the 0.12
            // s throttle keeps the raycasts from running every frame.
            var camera=City.Visitor.View; if(Time.unscaledTime>=nextSample) { Sample(camera.transform.position,camera.transform.right); nextSample=Time.unscaledTime+.12f; }
            bool allowed= MusicEnabled && focused && !paused && !NativeNavigation.Busy;
            // While a demonstration runs, music is held to 16 % of its normal target.
            float activity = City.Activities && City.Activities.Demonstrating ? .16f : 1;
            for(int i=0;i<channels.Length;i++)
            {
                var c=channels[i]; float target=allowed ? c.gain*Level*activity : 0;
                // A new voice never starts until the old one is silent and unloaded.
                if (c.loadedIndex != c.index) target=0;
                // Volume moves by 0.7 per second, so a fade from 1 to 0 takes about 1.4 s. Pan and
                // cutoff use frame-scaled Lerp instead, so they close most of the gap within a
                // fraction of a second.
                c.source.volume=Mathf.MoveTowards(c.source.volume,target,Time.unscaledDeltaTime*.7f);
                c.source.panStereo=Mathf.Lerp(c.source.panStereo,c.pan,Time.unscaledDeltaTime*6);
                c.filter.cutoffFrequency=Mathf.Lerp(c.filter.cutoffFrequency,c.cutoff,Time.unscaledDeltaTime*5);
                // The old clip is unloaded only after the fade has brought the volume below 0.001,
                // so a track change never cuts off abruptly.
                if(c.loadedIndex != c.index && c.source.volume < .001f && c.source.clip) Release(c);
                // Level 0 counts as inaudible, so at zero volume the clip is neither loaded nor
                // kept playing.
                if(allowed && c.gain>.001f && Level>0)
                {
                    c.quiet=0;
                    // Inaudible music is not loaded.
                    if(!c.source.clip && !c.loading) StartCoroutine(Load(i));
                    // Keep the elapsed phase.
                    if(c.source.clip && !c.source.isPlaying) c.source.UnPause();
                }
                else
                {
                    // Once volume is near zero the source is paused, which keeps its position.
                    // After more than 20 s of quiet the clip is released, and hearing the zone
                    // again requires a fresh load.
                    c.quiet+=Time.unscaledDeltaTime;
                    if(c.source.volume<.001f && c.source.isPlaying) c.source.Pause();
                    if(c.quiet>20 && c.source.clip) Release(c);
                }
            }
            if (panel && panel.activeSelf)
            {
                // The panel shows an error first if there is one. With no active zone it shows one
                // of two quiet-zone texts, split at visitor z 36, where Gain reaches zero.
                // Otherwise it shows the zone name, title and current track number.
                label.text=error.Length>0 ? error : ActiveZone<0 ? City.Visitor.transform.position.z>=36?"Palm Reserve · тишина":"Тихая зона" : Zones[ActiveZone].name+"\n"+Zones[ActiveZone].title+" · "+(channels[ActiveZone].index+1)+" / 2";
                toggleText.text=MusicEnabled?"Выключить музыку":"Включить музыку"; levelText.text="Громкость · "+Mathf.RoundToInt(Level*100)+"%";
            }
        }
        IEnumerator Load(int index)
        {
            // version captures the track chosen at start, so a Next pressed during the load can be
            // detected afterwards.
            var c=channels[index]; c.loading=true; int version=c.index;
            var request=Resources.LoadAsync<AudioClip>("Music/"+Zones[index].tracks[version]);
            yield return request;
            var clip=request.asset as AudioClip; c.loading=false;
            // SetEnabled(false) clears error, so the message is written again after the call to
            // keep it visible in the panel.
            if(!clip) { error="Трек недоступен. Выключи и включи музыку."; SetEnabled(false); error="Трек недоступен. Включи музыку ещё раз."; yield break; }
            // A load that finishes after the track changed is unloaded at once; Update starts a
            // new Load for the current index.
            if(version!=c.index) { Resources.UnloadAsset(clip); yield break; }
            c.source.clip=clip; c.loadedIndex=version;
            // In both branches the source starts from the beginning. When music is not currently
            // allowed it is paused right away, and Update's UnPause resumes it later. Volume then
            // fades in from zero because loadedIndex now matches index.
            if(MusicEnabled && focused && !paused && c.gain>.001f) c.source.Play(); else { c.source.Play(); c.source.Pause(); }
        }
        /// <summary>
        /// Stop and clearing the clip come before UnloadAsset, so the source no longer refers to
        /// the asset when it is freed.
        /// </summary>
        static void Release(Channel c) { var clip=c.source.clip; c.source.Stop(); c.source.clip=null; c.loadedIndex=-1; if(clip) Resources.UnloadAsset(clip); }
        void Silence() { foreach(var c in channels) { c.source.volume=0; c.source.Pause(); } }
        /// <summary>
        /// Losing focus or pausing mutes at once. The flags then keep allowed false, so nothing
        /// resumes until both are restored.
        /// </summary>
        void OnApplicationFocus(bool value) { focused=value; if(!value) Silence(); }
        void OnApplicationPause(bool value) { paused=value; if(value) Silence(); }
        void OnDestroy() { foreach(var c in channels) if(c.source) Release(c); }
        public float TargetGain(int index) => channels[index].gain;
        /// <summary>
        /// Returns an empty string while a channel has nothing loaded.
        /// </summary>
        public string LoadedTrack(int index) => channels[index].loadedIndex<0 ? "" : Zones[index].tracks[channels[index].loadedIndex];
    }
}
