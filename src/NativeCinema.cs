/*
 * Runs a cinema scene. Films come from a JSON resource, the auditorium is built at runtime, and
 * its screen material shows either the selected film's poster or a render texture fed by a
 * VideoPlayer. Start builds everything over two frames and then sets Ready, which gates most
 * public actions. Selecting a film saves progress and destroys the player. Watch creates a new
 * player on demand, and OnPrepared resumes from the position stored per film in PlayerPrefs.
 * Update handles keys, touch look, chrome auto-hide, a prepare timeout and periodic saves, and
 * LateUpdate fits the camera beside the open catalog.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Video;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Garrito.Universe
{
    [Serializable] public sealed class NativeFilm
    {
        public string id, title, kind, duration, genre, description, credit, video, poster;
    }
    [Serializable] public sealed class NativeFilms { public NativeFilm[] films; }

    public sealed class NativeCinema : MonoBehaviour
    {
        public NativeFilm[] Films { get; private set; }
        public int Selected { get; private set; }
        public int Seat { get; private set; } = 1;
        public bool Ready { get; private set; }
        /// <summary>
        /// The status line shows this phrase after the film title, and each action overwrites it.
        /// </summary>
        public string State { get; private set; } = "Выбери фильм в программе";
        public bool Prepared => video && video.isPrepared;
        public bool Playing => video && video.isPlaying;
        public double PlaybackTime => Prepared ? video.time : 0d;
        public bool FullView { get; private set; }
        public bool Muted { get; private set; }

        /// <summary>
        /// paused and focused mirror the application state, so a prepared film only starts while
        /// the app is in the foreground. seeking stays true from a time change until seekCompleted
        /// and blocks further seeks. hidden records whether the control chrome is hidden.
        /// </summary>
        bool paused, focused = true, seeking, hidden;
        /// <summary>
        /// saveAt is the next unscaled time for a periodic save. prepareDeadline is the time after
        /// which a player that is still unprepared counts as failed.
        /// </summary>
        float saveAt, prepareDeadline;
        Camera view;
        GameObject island, catalog, chrome, fullRoot;
        RawImage poster, fullImage;
        Text filmInfo, status, playText, watchText, muteText, seatText, viewText;
        VideoPlayer video;
        AudioSource audio;
        RenderTexture target;
        Material screen;
        MeshRenderer screenRenderer;
        /// <summary>
        /// The target pose of the chosen seat. Update eases the camera toward it and adds yaw and
        /// pitch as look offsets in degrees.
        /// </summary>
        Vector3 destination;
        Quaternion rotation;
        float yaw, pitch;
        /// <summary>
        /// Finger id of the touch that drives looking, or -1 when no touch does.
        /// </summary>
        int lookFinger = -1;
        /// <summary>
        /// True while the viewer wants playback, so a player that finishes preparing later starts
        /// on its own. Pausing, errors, the film's end, choosing a film and opening the catalog
        /// clear it.
        /// </summary>
        bool intent;
        AspectRatioFitter fullFit;
        RectTransform catalogRect;
        /// <summary>
        /// Unscaled time after which the chrome hides during playback. Any key or touch pushes it 5
        /// seconds ahead.
        /// </summary>
        float hideAt;
        readonly Vector3[] seats = NativeCinemaHall.Seats;

        /// <summary>
        /// The camera, lighting and hall are built first; the render target, audio and UI follow
        /// after one frame. Ready is set only after BuildUI because SelectFilm touches UI fields.
        /// SelectFilm opens the catalog, and the last line closes it again so the scene opens on
        /// the hall.
        /// </summary>
        IEnumerator Start()
        {
            Application.targetFrameRate = NativeDevice.Mobile ? 30 : 60;
            QualitySettings.vSyncCount = 0;
            Input.simulateMouseWithTouches = false;
            Films = JsonUtility.FromJson<NativeFilms>(Resources.Load<TextAsset>("Native/films").text).films;
            view = new GameObject("Cinema camera").AddComponent<Camera>();
            view.nearClipPlane = 0.04f; view.farClipPlane = 300f; view.fieldOfView = 45f;
            view.backgroundColor = Color.black; view.clearFlags = CameraClearFlags.SolidColor;
            view.gameObject.AddComponent<AudioListener>();
            gameObject.AddComponent<UniverseAtmosphere>();
            RenderSettings.fog = false;
            RenderSettings.ambientLight = new Color(.35f, .30f, .48f);
            UniverseAtmosphere.Grade(view, false);
            Camera background = new GameObject("Cinema backdrop").AddComponent<Camera>();
            // This camera has an empty culling mask and lower depth, so it only clears to a dark
            // colour beneath the hall camera. That colour fills the area left of the hall camera's
            // narrowed viewport.
            background.transform.SetParent(transform); background.depth = -10f; background.cullingMask = 0; background.clearFlags = CameraClearFlags.SolidColor; background.backgroundColor = new Color(.009f,.009f,.025f);
            island = new GameObject("Orbital auditorium"); island.transform.SetParent(transform, false);
            var hall = island.AddComponent<NativeCinemaHall>(); hall.Build(); screenRenderer = hall.Screen;
            // The material is copied from the resource, so texture and float changes stay off the
            // shared asset. OnDestroy destroys the copy.
            screen = new Material(Resources.Load<Material>("Native/CinemaScreen")); screenRenderer.sharedMaterial = screen;
            yield return null;
            target = new RenderTexture(NativeDevice.Mobile ? 1280 : 1920, NativeDevice.Mobile ? 720 : 1080, 0); target.Create();
            audio = gameObject.AddComponent<AudioSource>(); audio.playOnAwake=false; audio.spatialBlend=0f; audio.volume=.6f;
            // The mute state persists across sessions as 0 or 1 under a PlayerPrefs key.
            Muted = PlayerPrefs.GetInt("native.cinema.muted",0)==1; audio.mute=Muted;
            BuildUI();
            Ready = true;
            ChooseSeat(1, true);
            SelectFilm(0);
            catalog.SetActive(false);
        }

        /// <summary>
        /// The shortcut key is appended to the label only when NativeDevice.Mobile is false.
        /// </summary>
        static string Hint(string label, string key) { return label + (NativeDevice.Mobile ? "" : " · " + key); }

        void BuildUI()
        {
            Transform ui = NativeUI.Content(NativeUI.Canvas(transform));
            // The full-view picture is created first under the content root, so the chrome built
            // after it draws on top.
            fullRoot = new GameObject("Full screen film", typeof(RectTransform)); fullRoot.transform.SetParent(ui, false);
            RectTransform fullRect = (RectTransform)fullRoot.transform; fullRect.anchorMin=Vector2.zero; fullRect.anchorMax=Vector2.one; fullRect.offsetMin=fullRect.offsetMax=Vector2.zero;
            var picture = new GameObject("Picture", typeof(RectTransform), typeof(RawImage), typeof(AspectRatioFitter)); picture.transform.SetParent(fullRoot.transform, false);
            fullImage = picture.GetComponent<RawImage>(); fullImage.texture = target; fullImage.raycastTarget=false;
            // FitInParent letterboxes the picture. ShowTexture replaces this 16:9 default with the
            // ratio of the texture actually shown.
            fullFit = picture.GetComponent<AspectRatioFitter>(); fullFit.aspectMode = AspectRatioFitter.AspectMode.FitInParent; fullFit.aspectRatio=16f/9f;
            fullRoot.SetActive(false);

            chrome = new GameObject("Cinema controls", typeof(RectTransform)); chrome.transform.SetParent(ui,false);
            RectTransform chromeRect = (RectTransform)chrome.transform; chromeRect.anchorMin=Vector2.zero; chromeRect.anchorMax=Vector2.one; chromeRect.offsetMin=chromeRect.offsetMax=Vector2.zero;
            RectTransform title = NativeUI.Panel(chromeRect, new Vector2(16,-14), new Vector2(470,62), new Vector2(0,1));
            NativeUI.Text(title, "ОРБИТАЛЬНОЕ КИНО · GARRITO", new Vector2(14,-10), new Vector2(442,26), 22);
            NativeUI.Text(title, "Четыре истории · выбери своё место", new Vector2(14,-37), new Vector2(442,20), 14);
            RectTransform actions = NativeUI.Panel(chromeRect, new Vector2(-16,-14), new Vector2(346,60), new Vector2(1,1));
            NativeUI.Button(actions, Hint("Программа", "M"), new Vector2(5,-6), new Vector2(170,48), ToggleCatalog);
            NativeUI.Button(actions, "В космос", new Vector2(181,-6), new Vector2(160,48), Leave);
            RectTransform controls = NativeUI.Panel(chromeRect, new Vector2(0,14), new Vector2(1010,108), new Vector2(.5f,0));
            status = NativeUI.Text(controls, "", new Vector2(14,-8), new Vector2(977,30), 17);
            playText = NativeUI.Button(controls, Hint("Смотреть","Space"), new Vector2(10,-46), new Vector2(188,46), TogglePlay).GetComponentInChildren<Text>();
            NativeUI.Button(controls, "−10 с", new Vector2(204,-46), new Vector2(102,46), () => Seek(-10));
            NativeUI.Button(controls, "+10 с", new Vector2(312,-46), new Vector2(102,46), () => Seek(10));
            muteText = NativeUI.Button(controls, "Звук", new Vector2(420,-46), new Vector2(140,46), ToggleMute).GetComponentInChildren<Text>();
            // Each press moves to the next of the four seats, wrapping from 3 to 0.
            seatText = NativeUI.Button(controls, "Место", new Vector2(566,-46), new Vector2(190,46), () => ChooseSeat((Seat+1)%4)).GetComponentInChildren<Text>();
            viewText = NativeUI.Button(controls, "Только фильм", new Vector2(762,-46), new Vector2(236,46), ToggleView).GetComponentInChildren<Text>();
            // This toggle sits outside the chrome, so it stays reachable while the chrome is
            // hidden.
            NativeUI.Button(NativeUI.Panel(ui,new Vector2(-16,138),new Vector2(174,48),new Vector2(1,0)), Hint("Панели","H"), new Vector2(3,-3), new Vector2(168,42), ToggleChrome);

            RectTransform library = NativeUI.Panel(chromeRect, new Vector2(16,-92), new Vector2(380,490), new Vector2(0,1));
            catalog=library.gameObject; catalogRect=library;
            // The per-iteration copy gives each lambda its own index; a C# for variable is shared,
            // so capturing i would make every button use its final value. Buttons are stacked 48
            // units apart.
            for(int i=0;i<Films.Length;i++){ int index=i; NativeUI.Button(library,(i+1)+" · "+Films[i].title,new Vector2(12,-12-i*48),new Vector2(356,42),()=>SelectFilm(index)); }
            var preview = new GameObject("Film poster", typeof(RectTransform), typeof(RawImage)); preview.transform.SetParent(library,false);
            poster=preview.GetComponent<RawImage>(); poster.raycastTarget=false;
            RectTransform posterRect=poster.rectTransform; posterRect.pivot=new Vector2(0,1); posterRect.anchorMax=posterRect.anchorMin=new Vector2(0,1); posterRect.anchoredPosition=new Vector2(14,-218); posterRect.sizeDelta=new Vector2(122,96);
            filmInfo = NativeUI.Text(library, "", new Vector2(150,-214), new Vector2(213,200), 16);
            NativeUI.Text(library, "Прогресс сохраняется на этом устройстве", new Vector2(14,-411), new Vector2(350,25), 14);
            watchText = NativeUI.Button(library,"Смотреть",new Vector2(12,-444),new Vector2(356,42),Watch).GetComponentInChildren<Text>();
        }
        void ShowTexture(Texture texture)
        {
            // The same texture goes to the hall screen and the full-view image. The shader gets
            // the source aspect beside a fixed 16:9 frame; a 1000x1500 poster, for example, passes
            // 0.667.
            screen.mainTexture=texture; screen.SetTexture("_BaseMap",texture); float ratio=(float)texture.width/texture.height;
            screen.SetFloat("_SourceAspect",ratio); screen.SetFloat("_FrameAspect",16f/9f);
            if(fullImage){ fullImage.texture=texture; fullFit.aspectRatio=ratio; }
        }
        public void SelectFilm(int index)
        {
            // The call is ignored before Start completes or for an out-of-range index. Progress is
            // saved before DisposePlayer because Save reads the live player.
            if(!Ready||index<0||index>=Films.Length) return; Save(); DisposePlayer();
            Selected=index; intent=false; State="Готов к просмотру"; seeking=false; var film=Films[index];
            poster.texture=Resources.Load<Texture2D>(film.poster); ShowTexture(poster.texture);
            // Fits the poster into a 122x96 box by its aspect. A 1920x1080 image (1.78 > 1.27)
            // becomes 122x68.6, and a 1000x1500 image (0.667) becomes 64x96.
            var p=poster.rectTransform; float ratio=(float)poster.texture.width/poster.texture.height; p.sizeDelta=ratio>122f/96f?new Vector2(122,122/ratio):new Vector2(96*ratio,96);
            filmInfo.text=film.kind+" · "+film.duration+"\n"+film.genre+"\n\n"+film.description+"\n\n"+film.credit;
            // The label offers to continue only past 5 s saved, matching the threshold OnPrepared
            // uses to resume. The catalog and chrome are then shown.
            watchText.text=PlayerPrefs.GetFloat(Key(),0)>5?"Продолжить просмотр":"Смотреть"; catalog.SetActive(true); chrome.SetActive(true); hidden=false;
            // Leaves full view so the opened catalog is visible.
            if(FullView) ToggleView();
        }
        string Key(){return "native.cinema.time."+Films[Selected].id;}
        /// <summary>
        /// Sets intent and hides the catalog. An existing player is resumed only if it is prepared.
        /// A player still preparing is left alone, and OnPrepared starts it because intent is now
        /// true.
        /// </summary>
        public void Watch()
        {
            if(!Ready) return; intent=true; catalog.SetActive(false); hideAt=Time.unscaledTime+5f;
            if(video){ if(Prepared){ video.Play(); State="Просмотр"; } return; }
            // Each watch of a new selection gets a fresh VideoPlayer component. Its audio is
            // routed through the scene's AudioSource, so the mute flag applies to it.
            video=gameObject.AddComponent<VideoPlayer>(); video.playOnAwake=false; video.isLooping=false; video.waitForFirstFrame=true; video.skipOnDrop=true;
            video.renderMode=VideoRenderMode.RenderTexture; video.targetTexture=target; video.aspectRatio=VideoAspectRatio.FitInside;
            video.audioOutputMode=VideoAudioOutputMode.AudioSource; video.controlledAudioTrackCount=1; video.EnableAudioTrack(0,true); video.SetTargetAudioSource(0,audio);
            video.url=System.IO.Path.Combine(Application.streamingAssetsPath,"Cinema",Films[Selected].video);
            video.prepareCompleted+=OnPrepared; video.errorReceived+=OnError; video.loopPointReached+=OnEnd; video.seekCompleted+=OnSeek;
            // Preparation gets 30 unscaled seconds before Update reports a timeout through
            // OnError.
            State="Подготавливаем фильм…"; prepareDeadline=Time.unscaledTime+30; video.Prepare();
        }
        void OnPrepared(VideoPlayer player)
        {
            // Callbacks from a player that has since been replaced are ignored.
            if(player!=video) return; ShowTexture(target); double resume=PlayerPrefs.GetFloat(Key(),0);
            // Only a position more than 5 s from either end is resumed. In a 600 s film, 3 s and
            // 597 s both start from 0.
            if(resume>5&&resume<player.length-5){seeking=true;player.time=resume;}
            // Playback starts only if it is still wanted and the app is focused and unpaused.
            if(intent&&focused&&!paused){player.Play();State="Просмотр";} else State="Пауза";
        }
        void OnError(VideoPlayer player,string message)
        {
            // Clears intent and destroys the player, so the next Watch builds a fresh one, then
            // puts the poster back on the screen.
            if(player!=video) return; State="Не удалось открыть видео. Нажми «Смотреть», чтобы повторить."; Debug.LogWarning("GARRITO_CINEMA_VIDEO_ERROR "+Films[Selected].id+": "+message); intent=false; DisposePlayer(); ShowTexture(poster.texture);
        }
        /// <summary>
        /// Stores 0 at the end so the next viewing starts from the beginning.
        /// </summary>
        void OnEnd(VideoPlayer player){ if(player!=video)return; intent=false; State="Просмотр завершён · выбери следующую историю"; PlayerPrefs.SetFloat(Key(),0);PlayerPrefs.Save(); }
        void OnSeek(VideoPlayer player){ if(player==video) seeking=false; }
        public void TogglePlay()
        {
            if(!Ready) return; if(!video){Watch();return;}
            // Pauses when the film is playing or playback is merely wanted, which also cancels
            // autoplay for a player still preparing. Otherwise it records intent and plays at once
            // if the player is prepared and the app is in the foreground.
            if(Playing||intent){intent=false;video.Pause();State="Пауза";}else{intent=true;if(Prepared&&focused&&!paused){video.Play();State="Просмотр";}}
        }
        /// <summary>
        /// The target is clamped to [0, length−0.15]. At 4 s, −10 gives 0; at 595 s in a 600 s
        /// film, +10 gives 599.85. Further presses are dropped until OnSeek.
        /// </summary>
        public void Seek(float seconds){ if(!Prepared||!video.canSetTime||seeking)return; seeking=true;video.time=Math.Max(0,Math.Min(video.length-.15,video.time+seconds)); }
        public void ToggleMute(){Muted=!Muted;audio.mute=Muted;PlayerPrefs.SetInt("native.cinema.muted",Muted?1:0);PlayerPrefs.Save();}
        /// <summary>
        /// In full view the hall camera renders no layers and only clears to black, while the
        /// overlay image shows the film.
        /// </summary>
        public void ToggleView(){FullView=!FullView;fullRoot.SetActive(FullView);view.cullingMask=FullView?0:-1;}
        /// <summary>
        /// Clamps the index to the four seats, resets the look offsets and aims at the screen's
        /// bounds centre. Without immediate, the camera glides there in Update.
        /// </summary>
        public void ChooseSeat(int index, bool immediate=false)
        {
            Seat=Mathf.Clamp(index,0,3);
            yaw=pitch=0;
            destination=seats[Seat];
            rotation=Quaternion.LookRotation(screenRenderer.bounds.center-destination);
            if(immediate)
                view.transform.SetPositionAndRotation(destination,rotation);
        }
        /// <summary>
        /// Opening the catalog pauses playback, clears intent and shows the chrome. Closing it
        /// changes nothing else.
        /// </summary>
        public void ToggleCatalog(){ catalog.SetActive(!catalog.activeSelf); if(catalog.activeSelf){chrome.SetActive(true);hidden=false;intent=false;if(video)video.Pause();State="Выбор фильма";} }
        /// <summary>
        /// Restarts the 5-second auto-hide timer as well.
        /// </summary>
        public void ToggleChrome(){hidden=!hidden;chrome.SetActive(!hidden);hideAt=Time.unscaledTime+5f;}
        /// <summary>
        /// Called on losing focus or pausing. It stops playback without clearing the film and
        /// stores the position.
        /// </summary>
        public void Suspend(){intent=false;if(video)video.Pause();Save();State="Пауза";}
        /// <summary>
        /// Saves before DisposePlayer because Save needs the prepared player.
        /// </summary>
        public void Leave(){Save();DisposePlayer();NativeNavigation.Go("Universe");}
        void Save()
        {
            // Stores only a prepared player with a valid time. A position within 2 s of the end is
            // stored as 0, so the film restarts next time.
            if(!Prepared||video.time<0||double.IsNaN(video.time))return;
            PlayerPrefs.SetFloat(Key(),video.time>=video.length-2?0:(float)video.time);PlayerPrefs.Save();
        }
        /// <summary>
        /// Handlers are removed before Destroy, which only takes effect later in the frame. The
        /// player!=video checks cover any callback that still arrives.
        /// </summary>
        void DisposePlayer(){if(!video)return;video.prepareCompleted-=OnPrepared;video.errorReceived-=OnError;video.loopPointReached-=OnEnd;video.seekCompleted-=OnSeek;video.Stop();Destroy(video);video=null;}
        /// <summary>
        /// Formats whole seconds as minutes:seconds without wrapping to hours; 125.7 gives 2:05.
        /// </summary>
        static string Clock(double t){return ((int)t/60)+":"+((int)t%60).ToString("00");}
        void Update()
        {
            if(!Ready)return;
            if(Input.anyKeyDown||Input.touchCount>0)hideAt=Time.unscaledTime+5f;
            // The chrome hides only while playing with the catalog closed, once hideAt has passed.
            if(Playing&&!catalog.activeSelf&&!hidden&&Time.unscaledTime>hideAt){hidden=true;chrome.SetActive(false);}
            if(Input.GetKeyDown(KeyCode.Space))TogglePlay();
            if(Input.GetKeyDown(KeyCode.M)||Input.GetKeyDown(KeyCode.Escape))ToggleCatalog();
            if(Input.GetKeyDown(KeyCode.H))ToggleChrome();
            if(Input.GetKeyDown(KeyCode.F))ToggleView();
            if(Input.GetKeyDown(KeyCode.C))ChooseSeat((Seat+1)%4);
            if(Input.GetKeyDown(KeyCode.LeftArrow))Seek(-10);
            if(Input.GetKeyDown(KeyCode.RightArrow))Seek(10);
            if(Input.GetKeyDown(KeyCode.F11))Screen.fullScreenMode=Screen.fullScreen?FullScreenMode.Windowed:FullScreenMode.FullScreenWindow;
            // While the catalog is open, number keys from 1 upward pick films by position.
            if(catalog.activeSelf)for(int i=0;i<Films.Length;i++)if(Input.GetKeyDown((KeyCode)((int)KeyCode.Alpha1+i)))SelectFilm(i);
            // A player still unprepared past its deadline is handled as a failed load.
            if(video&&!Prepared&&Time.unscaledTime>prepareDeadline)OnError(video,"Preparation timed out");
            // Saves progress every 5 unscaled seconds while a film is prepared.
            if(Prepared&&Time.unscaledTime>saveAt){Save();saveAt=Time.unscaledTime+5;}
            // Looking around only works in the hall view with the catalog closed: right-drag with
            // the mouse, or drag with a touch.
            if(!FullView&&!catalog.activeSelf)
            {
                if(Input.GetMouseButton(1)){yaw+=Input.GetAxis("Mouse X")*2;pitch-=Input.GetAxis("Mouse Y")*2;}
                foreach(Touch t in Input.touches)
                {
                    // A touch becomes the look finger only if it begins off the UI, so pressing
                    // buttons doesn't turn the camera.
                    if(t.phase==TouchPhase.Began&&(!EventSystem.current||!EventSystem.current.IsPointerOverGameObject(t.fingerId)))lookFinger=t.fingerId;
                    if(t.fingerId==lookFinger)
                    {
                        // Dragging across the full screen height turns 70 degrees, whatever the
                        // resolution.
                        if(t.phase==TouchPhase.Moved){yaw+=t.deltaPosition.x*70f/Screen.height;pitch-=t.deltaPosition.y*70f/Screen.height;}
                        if(t.phase==TouchPhase.Ended||t.phase==TouchPhase.Canceled)lookFinger=-1;
                    }
                }
            }
            // Limits looking to 55 degrees sideways and 25 degrees up or down from the screen
            // direction.
            yaw=Mathf.Clamp(yaw,-55,55);pitch=Mathf.Clamp(pitch,-25,25);
            // Each frame covers deltaTime×5 of the remaining gap, about 8% at 60 fps, giving an
            // easing that slows near the seat.
            view.transform.position=Vector3.Lerp(view.transform.position,destination,Time.deltaTime*5);
            view.transform.rotation=Quaternion.Slerp(view.transform.rotation,rotation*Quaternion.Euler(pitch,yaw,0),Time.deltaTime*5);
            // The time is appended only once the player is prepared.
            status.text=Films[Selected].title+" · "+State+(Prepared?" · "+Clock(video.time)+" / "+Clock(video.length):"");
            playText.text=Playing?Hint("Пауза","Space"):Hint("Смотреть","Space");muteText.text=Muted?"Без звука":"Звук включён";
            // Label order follows the seat indices used by ChooseSeat.
            seatText.text=Hint(new[]{"Передний ряд","Задний ряд","Слева","Справа"}[Seat],"C");viewText.text=FullView?Hint("Вернуться в зал","F"):Hint("Только фильм","F");
        }
        void LateUpdate()
        {
            if(!Ready)return;
            float left=0;
            // When the catalog is open in the hall view, the camera viewport starts 16 pixels
            // right of the catalog's right edge. An edge at x=396 on a 1920-pixel screen gives
            // left = 412/1920 ≈ 0.21.
            if(!FullView&&catalog.activeInHierarchy)
            {
                Vector3[] corners=new Vector3[4];catalogRect.GetWorldCorners(corners);
                left=Mathf.Clamp01((corners[2].x+16)/Screen.width);
            }
            view.rect=new Rect(left,0,1-left,1);
            // Aspect of the remaining viewport, floored at 0.5.
            float displayAspect=Mathf.Max(.5f,Screen.width*(1-left)/Screen.height);
            float distance=Vector3.Distance(view.transform.position,screenRenderer.bounds.center);
            // Picks a vertical FOV wide enough to show 8 units either side horizontally at the
            // screen's distance. At distance 10 and aspect 1.5 this is 2·atan(8/15) ≈ 56°. The
            // result never drops below 45°, and distances under 1 count as 1.
            float needed=2*Mathf.Atan(8f/(Mathf.Max(1f,distance)*displayAspect))*Mathf.Rad2Deg;
            view.fieldOfView=Mathf.Max(45f,needed);
        }
        /// <summary>
        /// Losing focus suspends playback. Regaining it does not resume, because Suspend cleared
        /// intent.
        /// </summary>
        void OnApplicationFocus(bool value){focused=value;if(!value&&Ready)Suspend();}
        void OnApplicationPause(bool value){paused=value;if(value&&Ready)Suspend();}
        /// <summary>
        /// Saves progress, then releases the render texture and the copied material.
        /// </summary>
        void OnDestroy(){Save();DisposePlayer();if(target){target.Release();Destroy(target);}if(screen)Destroy(screen);}
    }
}
