/*
 * Runs two venue activities through one shared panel. Each frame Update picks the nearby venue (or
 * the running ride), fills the panel's title, detail and action button, and routes the E key,
 * number keys and pad buttons to Act and PressPad. A wheel ride takes over the visitor's camera:
 * BeginRide saves the view and disables the visitor, StepRide moves through boarding, riding and
 * arrived phases, ReadLook collects look angles, LateUpdate places the camera, and RestoreVisitor
 * hands control back. The rhythm game plays a note sequence in the Demonstrate coroutine, then
 * checks pad presses against it with a cursor, raising CompletedRounds up to three.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Garrito.Universe
{
    // Two real, playable activities: a first-person panoramic glass-capsule ride and a Simon-style bar rhythm game.
    [DefaultExecutionOrder(200)]
    public sealed class NativeCityActivities : MonoBehaviour
    {
        public static Color[] Colors = { new Color(1f, .72f, .2f), new Color(1f, .35f, .64f), new Color(.58f, .42f, 1f) };
        public NativeCity City;
        /// <summary>
        /// venue is the venue the visitor currently stands near, recomputed each frame while not
        /// riding; ridden is the wheel being ridden and is set only while Riding.
        /// </summary>
        GameObject panel; Text title, detail, actionText; Button action; Button[] pads; NativeVenue venue, ridden;
        /// <summary>
        /// Indexed by CompletedRounds; each value 0 to 2 picks a pad, a tone and a venue flash, and
        /// the rounds grow from three to five notes.
        /// </summary>
        readonly int[][] sequences = { new[] {0,1,2}, new[] {2,0,1,0}, new[] {1,2,0,2,1} };
        public string RidePhase { get; private set; } = "ready";
        public bool Riding { get; private set; }
        public float RideProgress { get; private set; }
        /// <summary>
        /// Camera pose and first-person flag saved in BeginRide; LateUpdate blends away from them
        /// and RestoreVisitor puts the flag back.
        /// </summary>
        float rideTime; Vector3 oldEye; Quaternion oldRotation; bool oldFirstPerson; float lookYaw, lookPitch;
        public int CompletedRounds { get; private set; }
        /// <summary>
        /// cursor counts correctly repeated notes of the current sequence; focused goes false while
        /// the app is unfocused or paused, which freezes ride progress.
        /// </summary>
        int cursor; string feedback = "Запомни цвета, затем повтори мелодию."; bool focused = true;
        public bool Demonstrating { get; private set; }
        Coroutine demonstration; AudioSource sound; AudioClip[] tones;

        void Start()
        {
            var canvas = NativeUI.Canvas(transform); canvas.sortingOrder = 20;
            var p = NativeUI.Panel(NativeUI.Content(canvas), new Vector2(18, 76), new Vector2(440, 216), Vector2.zero); panel = p.gameObject;
            title = NativeUI.Text(p, "", new Vector2(18, -12), new Vector2(404, 34), 23);
            detail = NativeUI.Text(p, "", new Vector2(18, -49), new Vector2(404, 61), 16);
            action = NativeUI.Button(p, "", new Vector2(14, -112), new Vector2(412, 46), Act);
            actionText = action.GetComponentInChildren<Text>();
            // index copies i so each lambda captures its own pad number instead of the shared loop
            // variable.
            pads = new Button[3]; for (int i=0;i<3;i++){int index=i; pads[i]=NativeUI.Button(p, new[]{"1 · Цитрус","2 · Джелли","3 · Мэджик"}[i], new Vector2(14+i*139,-166), new Vector2(134,40), ()=>PressPad(index));}
            sound = gameObject.AddComponent<AudioSource>(); sound.playOnAwake=false; sound.volume=.13f;
            tones = new AudioClip[3]; float[] notes={261.63f,329.63f,392f};
            // Each clip is 11025 samples at 44100 Hz, a quarter second: a sine times a half-sine
            // window that is zero at both ends, times exp(-8t), so at t=0.125 s the decay is about
            // 0.37.
            for(int n=0;n<3;n++){float[] s=new float[11025]; float f=notes[n]; for(int i=0;i<s.Length;i++){float t=i/44100f; s[i]=Mathf.Sin(Mathf.PI*2*f*t)*Mathf.Sin(Mathf.PI*i/s.Length)*Mathf.Exp(-t*8);}
                tones[n]=AudioClip.Create("Festival note "+n,s.Length,1,44100,false); tones[n].SetData(s,0);}
            // Hidden until Update finds a venue or a ride.
            panel.SetActive(false);
        }
        void Update()
        {
            if (!City || !City.Ready || !panel) return;
            if (Riding)
            {
                // If the ridden wheel is destroyed mid-ride, the visitor is handed back at once.
                if (!ridden) { RestoreVisitor(); return; }
                // Progress stops while unfocused or in the menu, but looking around is still read.
                if (focused && !City.MenuOpen) StepRide(Time.deltaTime);
                ReadLook();
            }
            else
            {
            var prior = venue; venue = null;
            // Venues are checked in a fixed order and the first match wins: the wheel zone is a
            // box around x=14, the pub a box, the party a radius-11 circle.
            foreach(string id in new[]{"wheel","pub","party"}){var candidate=City.GetVenue(id); if(candidate && candidate.Ready){var visitor=City.Visitor.transform.position;
                bool near=id=="wheel"?Mathf.Abs(visitor.x-14f)<8f&&visitor.z<-65f&&visitor.z>-78f:id=="pub"?visitor.x>55f&&visitor.x<79f&&visitor.z<-32f&&visitor.z>-59f:Vector3.Distance(visitor,new Vector3(30f,.3f,-63f))<11f;
                if(near){venue=candidate;break;}}}
            // Changing venue cancels a running demonstration and resets the cursor.
            if (prior != venue && demonstration != null){StopCoroutine(demonstration);demonstration=null;Demonstrating=false;cursor=0;}
            }
            panel.SetActive((Riding || venue) && !City.MenuOpen && (!City.Music || !City.Music.PanelOpen) && !NativeNavigation.Busy);
            if (!panel.activeSelf) return;
            // venue is non-null here, since the panel is only active when riding or near a venue.
            bool rhythm = !Riding && venue.Id=="party";
            foreach(var b in pads){b.gameObject.SetActive(rhythm); b.interactable=!Demonstrating && CompletedRounds<3;}
            if (Riding)
            {
                title.text = "FRESH EYE · ПАНОРАМА";
                // Height is the capsule's y minus 5.2, clamped at zero.
                detail.text = RidePhase == "boarding" ? "Заходим в стеклянную капсулу…" :
                    RidePhase == "arrived" ? "Мы вернулись на посадочную площадку." :
                    $"Высота {Mathf.Max(0,NativeVenue.CapsulePosition(ridden.Angle,0).y-5.2f):0} м · {RideProgress*100:0}%" +
                    "\nПотяни пальцем или ПКМ — осмотреть город.";
                actionText.text = RidePhase == "arrived" ? "Выйти из капсулы" : "Завершить поездку";
            }
            else if (venue.Id=="wheel")
            {
                title.text = "FRESH EYE"; detail.text = "Стеклянная капсула, один круг над городом.\nПоездка — около двух минут.";
                actionText.text = "E · Сесть в капсулу";
            }
            else if (rhythm)
            {
                title.text = "FRESH BAR · ПОЙМАЙ РИТМ";
                detail.text = $"Раунд {Mathf.Min(3,CompletedRounds+1)} / 3 · {feedback}";
                actionText.text = CompletedRounds==3 ? "Сыграть заново" : Demonstrating ? "Слушай и запоминай…" : "Послушать мелодию";
            }
            else { title.text="CLOVER & CHROME"; detail.text="Ирландский паб, байкеры и барная стойка.\nПодойди к двери — она откроется."; actionText.text="E · Осмотреть бар"; }
            action.interactable = !Demonstrating;
            if (Input.GetKeyDown(KeyCode.E) && !Demonstrating) Act();
            // Alpha1+i maps keys 1 to 3 onto pads 0 to 2.
            if (rhythm) for(int i=0;i<3;i++) if(Input.GetKeyDown(KeyCode.Alpha1+i)) PressPad(i);
        }
        public void Act()
        {
            // During a ride the first press skips to arrived with the door open; the next press
            // leaves the capsule.
            if (Riding) { if (RidePhase == "arrived") RestoreVisitor(); else { ridden.Angle = 0; RidePhase = "arrived"; RideProgress = 1; rideTime = 0; ridden.DoorOpen = 1; ridden.ApplyWheel(); } return; }
            if (!venue || !venue.Ready) return;
            if (venue.Id=="wheel") { BeginRide(venue); return; }
            if (venue.Id=="party")
            {
                // After all three rounds, the button restarts from round one.
                if (CompletedRounds==3) { CompletedRounds=0; cursor=0; }
                demonstration=StartCoroutine(Demonstrate());
            }
            else { City.Visitor.SpawnPoint=new Vector3(65,.3f,-48.4f); City.Visitor.SpawnYaw=180; City.Visitor.ResetVisitor(); }
        }
        public bool BeginRide(NativeVenue wheel)
        {
            // Returns false and changes nothing if a ride is already running or the venue is not a
            // ready wheel.
            if (Riding || !wheel || !wheel.Ready || wheel.Id!="wheel" || !City.Ready) return false;
            ridden = wheel; Riding = true; RidePhase = "boarding"; RideProgress = 0; rideTime = 0; lookYaw=lookPitch=0;
            var visitor = City.Visitor; oldFirstPerson = visitor.FirstPerson; oldEye = visitor.View.transform.position; oldRotation = visitor.View.transform.rotation;
            visitor.enabled = false; visitor.InputBlocked = true; if (visitor.Body) visitor.Body.gameObject.SetActive(false); if (visitor.Walk) visitor.Walk.Speed=0;
            ridden.Angle=0; ridden.DoorOpen=1; ridden.ApplyWheel(); return true;
        }
        public void StepRide(float dt)
        {
            if (!Riding || !ridden || !float.IsFinite(dt) || dt<0) return;
            // dt is capped at 0.15 s so a long frame advances the ride by at most that much.
            rideTime += Mathf.Min(dt, .15f);
            // Boarding lasts 2.5 s and the door closes when riding starts; riding lasts 100 s with
            // angle θ−sin θ, which eases at both ends: at 10% θ≈0.628 gives about 0.040, at 50% it
            // gives π.
            if (RidePhase=="boarding") { if(rideTime>=2.5f){RidePhase="riding"; rideTime=0; ridden.DoorOpen=0;} }
            else if (RidePhase=="riding") { RideProgress=Mathf.Clamp01(rideTime/100f); float angle=RideProgress*Mathf.PI*2; ridden.Angle=angle-Mathf.Sin(angle); if(RideProgress>=1){RidePhase="arrived"; rideTime=0; ridden.Angle=0; ridden.DoorOpen=1;}}
            ridden.ApplyWheel();
        }
        void ReadLook()
        {
            if (City.MenuOpen) return;
            Vector2 delta=Vector2.zero;
            if (Input.GetMouseButton(1)) delta+=new Vector2(Input.GetAxisRaw("Mouse X")*2,Input.GetAxisRaw("Mouse Y")*2);
            // Touches over UI are ignored so tapping pads doesn't turn the view; scaling by
            // 110/Screen.height makes a full-height drag about 110 degrees.
            foreach(var touch in Input.touches) if (touch.phase==TouchPhase.Moved && (!EventSystem.current || !EventSystem.current.IsPointerOverGameObject(touch.fingerId))) delta+=touch.deltaPosition*(110f/Screen.height);
            // Pitch is clamped to ±65 degrees; yaw is unbounded.
            lookYaw+=delta.x; lookPitch=Mathf.Clamp(lookPitch-delta.y,-65,65);
        }
        void LateUpdate()
        {
            if (!Riding || !ridden || !City.Visitor.View) return;
            // The eye sits 2.9 units below the capsule position.
            Vector3 target=NativeVenue.CapsulePosition(ridden.Angle,0)+new Vector3(0,-2.9f,0);
            Quaternion rotation=Quaternion.Euler(lookPitch,lookYaw,0);
            // During boarding the camera eases from the saved pose over 2.5 s; at rideTime 1.25
            // the ratio 0.5 gives a blend of 0.5.
            float blend = RidePhase=="boarding" ? Mathf.SmoothStep(0,1,rideTime/2.5f) : 1;
            City.Visitor.View.transform.SetPositionAndRotation(Vector3.Lerp(oldEye,target,blend), Quaternion.Slerp(oldRotation,rotation,blend));
        }
        public void RestoreVisitor()
        {
            // Returns without action when not riding, so later calls such as the one from
            // OnDestroy do nothing.
            if (!Riding) return;
            Riding=false; RidePhase="ready";
            if (ridden) { ridden.Angle=0; ridden.DoorOpen=1; ridden.ApplyWheel(); }
            // Respawns the visitor at a fixed point and restores first-person mode and body
            // visibility.
            if (City && City.Visitor) { var v=City.Visitor; v.SpawnPoint=new Vector3(10,.3f,-72.5f); v.SpawnYaw=0; v.FirstPerson=oldFirstPerson; v.ResetVisitor(); v.enabled=true; v.InputBlocked=false; if(v.Body)v.Body.gameObject.SetActive(!oldFirstPerson); }
            ridden=null;
        }
        IEnumerator Demonstrate()
        {
            Demonstrating=true; cursor=0; feedback="Слушай последовательность.";
            // Each note sounds for 0.65 s, then all flashes clear for 0.18 s; the loop stops early
            // if the visitor leaves the party venue.
            foreach(int n in sequences[CompletedRounds]){Play(n);yield return new WaitForSeconds(.65f);if(!venue || venue.Id!="party")break;venue.Flash(-1);yield return new WaitForSeconds(.18f);}
            feedback="Теперь повтори цветными кнопками."; Demonstrating=false; demonstration=null;
        }
        void Play(int n){if(venue)venue.Flash(n);if(sound&&tones!=null)sound.PlayOneShot(tones[n]);}
        public bool PressPad(int note)
        {
            if (Demonstrating || CompletedRounds>=3 || note<0 || note>2 || !venue || venue.Id!="party") return false;
            Play(note);
            // A wrong note restarts the same sequence from its first note; the round is not lost.
            if (sequences[CompletedRounds][cursor]!=note) { cursor=0; feedback="Попробуй ещё раз: можно переслушать мелодию."; return false; }
            cursor++;
            // Finishing a sequence advances the round; after the third, pads stay disabled until
            // restart.
            if (cursor==sequences[CompletedRounds].Length) { CompletedRounds++; cursor=0; feedback=CompletedRounds==3?"Все три мелодии собраны! Отличный ритм.":"Верно! Послушай следующую мелодию."; }
            else feedback=$"Верно: {cursor} / {sequences[CompletedRounds].Length}";
            return true;
        }
        void OnApplicationFocus(bool value){focused=value;}
        /// <summary>
        /// Pause clears focused just as losing focus does.
        /// </summary>
        void OnApplicationPause(bool value){focused=!value;}
        /// <summary>
        /// Ends any ride and destroys the generated clips, which Unity does not free with the
        /// component.
        /// </summary>
        void OnDestroy(){RestoreVisitor();if(tones!=null)foreach(AudioClip clip in tones)if(clip)Destroy(clip);}
    }
}
