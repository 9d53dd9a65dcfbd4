/*
 * Runs a performance hall: a screen that shows a poster or a looping video, sliding doors, a UI
 * panel for choosing a seat, and an instanced crowd of seated, walking and standing figures.
 * NativeHall's Start coroutine builds everything, sets Ready only at the end, and then attaches
 * NativeHallCrowd and gives it its Hall. Each frame Update opens the doors, checks the player's
 * distance, plays or pauses the video, sets audio volume and handles keys and drag. LateUpdate
 * then moves the visitor's camera onto the chosen seat. The crowd builds its audience from the
 * same seat file and draws with Graphics.DrawMeshInstanced from its own Update.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Garrito.Universe
{
    /// <summary>
    /// Order 220 is lower than the crowd's 270, so in each frame the hall's Update runs before the
    /// crowd's.
    /// </summary>
    [DefaultExecutionOrder(220)]
    public sealed class NativeHall : MonoBehaviour
    {
        /// <summary>
        /// In this file, a seat with id % 64 == 31 is the only seat Sit can pick in a row, and the
        /// crowd never fills it.
        /// </summary>
        [System.Serializable] public class Seat { public int id; public int row; public float x, y, z; }
        /// <summary>
        /// JsonUtility cannot read a bare top-level array, so the seat list is wrapped in an object
        /// with a seats field.
        /// </summary>
        [System.Serializable] private class Seats { public Seat[] seats; }

        public NativeCity City;
        public bool Ready { get; private set; }
        public bool Seated { get; private set; }
        public bool PanelOpen => panel && panel.activeSelf;
        public bool Playing => video && video.isPlaying;
        public int SeatCount => seats == null ? 0 : seats.Length;
        public float DoorOpen { get; private set; }
        /// <summary>
        /// Uses only the horizontal (x, z) distance to (-114, -18), so height is ignored. For
        /// example, a visitor at (-80, 5, -18) is 34 units away and counts as near.
        /// </summary>
        public bool Near => City && City.Visitor && Vector2.Distance(new Vector2(City.Visitor.transform.position.x, City.Visitor.transform.position.z), new Vector2(-114, -18)) < 50;
        public NativeHallCrowd Crowd { get; private set; }

        private Seat[] seats;
        private Seat selected;
        private GameObject panel, prompt;
        private Text detail, playText;
        private VideoPlayer video;
        private AudioSource audio;
        private Material screenMaterial;
        private RenderTexture picture;
        private Texture2D poster;
        /// <summary>
        /// wantsPlay is the user's request. The video only runs while the player is also near, the
        /// app has focus, is not paused and no other panel is obscuring.
        /// </summary>
        private bool wantsPlay, paused, oldFirstPerson;
        private float yaw, pitch;
        private Vector3 walkingPosition;
        private float walkingYaw;
        private readonly Transform[] doors = new Transform[2];
        private bool focused = true;
        /// <summary>
        /// When not empty, this replaces the panel's details text. TogglePlay clears it.
        /// </summary>
        private string error = "";

        private IEnumerator Start()
        {
            seats = JsonUtility.FromJson<Seats>(Resources.Load<TextAsset>("Native/hall-seats").text).seats;
            var request = Resources.LoadAsync<GameObject>("Native/ride-hall-door");
            yield return request;
            // If the door prefab fails to load, both slots stay null and Update skips them.
            if (request.asset) for (int i = 0; i < 2; i++) doors[i] = Instantiate((GameObject)request.asset, transform).transform;
            var stage = GameObject.CreatePrimitive(PrimitiveType.Quad);
            stage.name = "THUNDER stage screen"; stage.transform.SetParent(transform, false);
            stage.transform.SetPositionAndRotation(new Vector3(-143.68f, 6.55f, -18), Quaternion.Euler(0, -90, 0));
            // The quad's default collider is removed, so the screen has no physics presence.
            stage.transform.localScale = new Vector3(5.4f, 9.6f, 1); Destroy(stage.GetComponent<Collider>());
            screenMaterial = new Material(Resources.Load<Material>("Native/CinemaScreen"));
            // Both aspects are 9:16, which matches the 540x960 render texture that TogglePlay
            // creates.
            screenMaterial.SetFloat("_SourceAspect", 9f / 16f);
            screenMaterial.SetFloat("_FrameAspect", 9f / 16f);
            // The poster stays on screen until the video is prepared. It comes back on failure or
            // when the player leaves.
            poster = Resources.Load<Texture2D>("Hall/thunder-poster");
            screenMaterial.SetTexture("_BaseMap", poster);
            stage.GetComponent<Renderer>().sharedMaterial = screenMaterial;
            video = gameObject.AddComponent<VideoPlayer>();
            video.playOnAwake = false; video.isLooping = true; video.waitForFirstFrame = true;
            video.source = VideoSource.Url;
            video.url = Path.Combine(Application.streamingAssetsPath, "Hall/thunder.mp4");
            video.renderMode = VideoRenderMode.RenderTexture; audio = gameObject.AddComponent<AudioSource>();
            // Volume starts at 0. Update sets it every frame from the play state and distance.
            audio.playOnAwake = false; audio.volume = 0;
            video.audioOutputMode = VideoAudioOutputMode.AudioSource; video.controlledAudioTrackCount = 1;
            video.EnableAudioTrack(0, true); video.SetTargetAudioSource(0, audio);
            // These handlers are removed again in OnDestroy.
            video.prepareCompleted += Prepared; video.errorReceived += Failed;
            var canvas = NativeUI.Canvas(transform); canvas.sortingOrder = 21;
            var content = NativeUI.Content(canvas);
            // The prompt and the window share one anchor. Update hides the prompt while the panel
            // is open, so only one of them shows.
            var p = NativeUI.Panel(content, new Vector2(18, 78), new Vector2(310, 58)); prompt = p.gameObject;
            NativeUI.Button(p, "Нова Холл · H", new Vector2(6, -6), new Vector2(298, 46), Show);
            var window = NativeUI.Panel(content, new Vector2(18, 78), new Vector2(440, 314)); panel = window.gameObject;
            NativeUI.Text(window, "НОВА ХОЛЛ", new Vector2(16, -10), new Vector2(390, 30), 24);
            detail = NativeUI.Text(window, "", new Vector2(16, -48), new Vector2(404, 78), 16);
            for (int i = 0; i < 3; i++)
            {
                // row is declared inside the loop, so each button's lambda captures its own value
                // (2, 12 or 23) and not the loop counter.
                int row = new[] { 2, 12, 23 }[i];
                NativeUI.Button(window, new[] { "Ближе", "Середина", "Выше" }[i], new Vector2(12 + i * 139, -134), new Vector2(134, 44), () => Sit(row));
            }
            playText = NativeUI.Button(window, "Смотреть выступление", new Vector2(12, -186), new Vector2(416, 44), TogglePlay).GetComponentInChildren<Text>();
            NativeUI.Button(window, "Встать · X", new Vector2(12, -238), new Vector2(202, 44), Stand);
            NativeUI.Button(window, "Скрыть · H", new Vector2(222, -238), new Vector2(206, 44), Hide);
            // Both start hidden. Update decides each frame whether the prompt is shown.
            panel.SetActive(false); prompt.SetActive(false);
            Ready = true;
            Crowd = gameObject.AddComponent<NativeHallCrowd>(); Crowd.Hall = this;
        }

        /// <summary>
        /// Obscured is true if City is missing or if any other menu, panel, navigation or benchmark
        /// is active. It blocks Show, Sit, TogglePlay, the hotkeys and camera drag, and it pauses
        /// playback.
        /// </summary>
        private bool Obscured => !City || City.MenuOpen || NativeAccount.Open || NativeNavigation.Busy || (City.Music && City.Music.PanelOpen)
            || (City.Crowd && (City.Crowd.PanelOpen || City.Crowd.Benchmarking)) || (City.Commerce && City.Commerce.PanelOpen);

        public void Show() { if (Ready && Near && !Obscured) panel.SetActive(true); }
        public void Hide() { if (panel) panel.SetActive(false); }

        /// <summary>
        /// Sit returns false when the hall isn't ready, the player is far away, the view is
        /// obscured or the row has no seat with id % 64 == 31. Otherwise it locks the visitor and
        /// aims the view at the stage point (-140, 5, -18) from 1.25 units above the seat.
        /// DeltaAngle turns the 0–360 pitch into the -180–180 range, for example 350 becomes -10,
        /// so the clamp in Update works.
        /// </summary>
        public bool Sit(int row)
        {
            if (!Ready || !Near || Obscured) return false;
            selected = System.Array.Find(seats, s => s.row == row && s.id % 64 == 31);
            if (selected == null) return false;
            var visitor = City.Visitor;
            // Walking state is saved only on the first sit, so switching rows still returns the
            // player to where they stood before sitting.
            if (!Seated)
            {
                oldFirstPerson = visitor.FirstPerson; walkingPosition = visitor.transform.position; walkingYaw = visitor.View.transform.eulerAngles.y;
            }
            // With the visitor disabled and input blocked, LateUpdate alone controls the camera
            // while seated.
            Seated = true; visitor.enabled = false; visitor.InputBlocked = true;
            if (visitor.Walk) visitor.Walk.Speed = 0;
            if (visitor.Body) visitor.Body.gameObject.SetActive(false);
            var look = Quaternion.LookRotation(new Vector3(-140, 5, -18) - new Vector3(selected.x, selected.y + 1.25f, selected.z));
            yaw = look.eulerAngles.y; pitch = Mathf.DeltaAngle(0, look.eulerAngles.x);
            Hide();
            return true;
        }

        /// <summary>
        /// Stand restores first-person mode, writes the saved position and yaw as the spawn, then
        /// resets the visitor so they reappear there. The body is shown only in third person.
        /// Calling it when not seated does nothing.
        /// </summary>
        public void Stand()
        {
            if (!Seated) return;
            Seated = false;
            if (City && City.Visitor)
            {
                var visitor = City.Visitor;
                visitor.FirstPerson = oldFirstPerson; visitor.SpawnPoint = walkingPosition; visitor.SpawnYaw = walkingYaw;
                visitor.ResetVisitor(); visitor.enabled = true; visitor.InputBlocked = false;
                if (visitor.Body) visitor.Body.gameObject.SetActive(!oldFirstPerson);
            }
        }

        /// <summary>
        /// TogglePlay flips the request. The first play creates the render texture and calls
        /// Prepare, and playback then starts in Prepared. Later toggles just Play or Pause the
        /// prepared player.
        /// </summary>
        public void TogglePlay()
        {
            if (!Ready || !Near || Obscured) return;
            wantsPlay = !wantsPlay; error = "";
            if (wantsPlay)
            {
                if (video.isPrepared) video.Play();
                else
                {
                    if (!picture)
                    {
                        picture = new RenderTexture(540, 960, 0); picture.Create(); video.targetTexture = picture;
                    }
                    video.Prepare();
                }
            }
            else video.Pause();
        }

        /// <summary>
        /// Prepared switches the screen to the video texture and plays only under the same
        /// conditions Update uses for shouldPlay.
        /// </summary>
        private void Prepared(VideoPlayer player)
        {
            screenMaterial.SetTexture("_BaseMap", picture);
            if (wantsPlay && Near && focused && !paused && !Obscured) player.Play();
        }
        /// <summary>
        /// Failed drops the request, stops the player and shows the poster again. The message
        /// appears the next time the open panel refreshes.
        /// </summary>
        private void Failed(VideoPlayer player, string message)
        {
            error = "Не удалось включить видео. Попробуй ещё раз."; wantsPlay = false; player.Stop();
            screenMaterial.SetTexture("_BaseMap", poster); Debug.LogWarning("NOVA_HALL_VIDEO_FAILED " + message);
        }

        private void Update()
        {
            if (!Ready || !City || !City.Ready) return;
            // The doors open while the visitor is within 12 units of (-80, -18). The easing factor
            // 1 - exp(-5·dt) does not depend on frame rate. At dt = 0.1 it is about 0.39, so each
            // frame closes about 39% of the remaining gap.
            float target = Vector2.Distance(new Vector2(City.Visitor.transform.position.x, City.Visitor.transform.position.z), new Vector2(-80, -18)) < 12 ? 1 : 0;
            DoorOpen = Mathf.Lerp(DoorOpen, target, 1 - Mathf.Exp(-Time.deltaTime * 5));
            const float frame = 1.43f, gap = 2.9f;
            // Each door sits at ±(1.43 + DoorOpen·2.9) from z = -18. That is 1.43 when closed and
            // 4.33 when fully open.
            for (int i = 0; i < 2; i++) if (doors[i]) doors[i].position = new Vector3(-80.3f, 2.43f, -18 + (i == 0 ? -1 : 1) * (frame + DoorOpen * gap));
            // This runs every frame while the player is away. Stand returns early if the player
            // isn't seated, so repeating it is harmless.
            if (!Near) { Stand(); Hide(); wantsPlay = false; video.Stop(); screenMaterial.SetTexture("_BaseMap", poster); }
            if (Obscured) Hide();
            prompt.SetActive(Near && !PanelOpen && !Obscured);
            if (!Obscured && Near && Input.GetKeyDown(KeyCode.H)) { if (PanelOpen) Hide(); else Show(); }
            if (Seated && !Obscured && Input.GetKeyDown(KeyCode.X)) Stand();
            // This is the same combined condition as in Prepared. The focus and pause callbacks
            // set the flags, and this branch resumes playback once they clear.
            bool shouldPlay = wantsPlay && Near && focused && !paused && !Obscured;
            if (!shouldPlay && video.isPlaying) video.Pause();
            else if (shouldPlay && video.isPrepared && !video.isPlaying) video.Play();
            // While seated the volume is fixed at 0.35. Otherwise it falls linearly with distance
            // from (-138, 0, -18): at 25 units it is 0.175, and from 50 units on it is 0. When not
            // playing it is 0.
            audio.volume = shouldPlay ? Seated ? .35f : Mathf.Clamp01(1 - Vector3.Distance(City.Visitor.transform.position, new Vector3(-138, 0, -18)) / 50) * .35f : 0;
            if (PanelOpen)
            {
                // Both labels are 1-based. Rows 2, 12 and 23 show as 3, 13 and 24, and the
                // selected seat, with id % 64 == 31, always shows as seat 32.
                detail.text = error.Length > 0 ? error : "THUNDER · 25 декабря 2026\n1600 мест · 2 гардероба · гримёрные\n" + (Seated ? $"Ряд {selected.row + 1} · место {selected.id % 64 + 1}" : "Выбери место. Билеты скоро в продаже.");
                playText.text = wantsPlay ? "Пауза" : "Смотреть выступление";
            }
            if (Seated && !PanelOpen && !Obscured)
            {
                Vector2 drag = Vector2.zero;
                // Mouse drag needs the right button and scales the raw axes by 2. A touch is
                // scaled by 100/Screen.height, so on a 1080-pixel screen a 108-pixel swipe turns
                // the view 10 degrees. Touches over UI are ignored.
                if (Input.GetMouseButton(1)) drag += new Vector2(Input.GetAxisRaw("Mouse X") * 2, Input.GetAxisRaw("Mouse Y") * 2);
                foreach (var touch in Input.touches) if (touch.phase == TouchPhase.Moved && (!UnityEngine.EventSystems.EventSystem.current || !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(touch.fingerId))) drag += touch.deltaPosition * (100f / Screen.height);
                // drag.y is subtracted because negative pitch tilts the view up, so dragging up
                // looks up. Pitch is limited to between -50 and 55 degrees.
                yaw += drag.x; pitch = Mathf.Clamp(pitch - drag.y, -50, 55);
            }
        }

        /// <summary>
        /// Placing the camera here, after all Updates have run, overrides any earlier camera
        /// positioning in the same frame.
        /// </summary>
        private void LateUpdate()
        {
            if (Seated && City && City.Visitor.View)
                City.Visitor.View.transform.SetPositionAndRotation(new Vector3(selected.x, selected.y + 1.25f, selected.z), Quaternion.Euler(pitch, yaw, 0));
        }

        /// <summary>
        /// Both flags feed shouldPlay. The video pauses at once and resumes through Update once
        /// focus or unpause returns.
        /// </summary>
        private void OnApplicationFocus(bool value) { focused = value; if (!value && video) video.Pause(); }
        private void OnApplicationPause(bool value) { paused = value; if (value && video) video.Pause(); }
        /// <summary>
        /// OnDestroy detaches the handlers before releasing the render texture and destroys the
        /// material instance that Start created.
        /// </summary>
        private void OnDestroy()
        {
            Stand();
            if (video)
            {
                video.Stop(); video.prepareCompleted -= Prepared; video.errorReceived -= Failed; video.targetTexture = null;
            }
            if (picture) { picture.Release(); Destroy(picture); }
            if (screenMaterial) Destroy(screenMaterial);
        }
    }

    /// <summary>
    /// Order 270 makes this Update run after NativeHall's, which is at 220.
    /// </summary>
    [DefaultExecutionOrder(270)]
    public sealed class NativeHallCrowd : MonoBehaviour
    {
        [System.Serializable] private class SeatList { public NativeHall.Seat[] seats; }

        public NativeHall Hall;
        public bool Ready { get; private set; }
        public int AudienceCount { get; private set; }
        public int WalkersCount => walkers.Count;
        public int GroupsCount => groups.Count;
        public IReadOnlyList<Person> Audience => audience;
        public IReadOnlyList<Person> Walkers => walkers;
        public int Visible { get; private set; }
        public int Batches { get; private set; }

        /// <summary>
        /// Person is shared by the audience, walker and group lists. seatId stays -1 for anyone not
        /// seated, travel adds up walked distance for the animation, and idleDuration is the number
        /// of seconds per seated loop.
        /// </summary>
        public sealed class Person { public Vector3 position; public float yaw, phase, progress, travel; public int model, seatId = -1; public bool sitting, stationary; public float idleDuration = 8; }
        /// <summary>
        /// Each batch holds 200 instances. The counts built below stay under that: at most 160
        /// seated figures (kind 0) and 26 standing or walking ones (kind 1).
        /// </summary>
        private sealed class Batch { public int count; public Matrix4x4[] matrices = new Matrix4x4[200]; public Vector4[] frames = new Vector4[200]; public MaterialPropertyBlock block = new MaterialPropertyBlock(); }

        private readonly List<Person> audience = new List<Person>(), walkers = new List<Person>(), groups = new List<Person>();
        /// <summary>
        /// Assets are indexed [kind, model]. Kind 0 is the seated set from HallCrowd and kind 1 is
        /// the walking set from Crowd.
        /// </summary>
        private readonly NativeCrowdAsset[,] assets = new NativeCrowdAsset[2, 6];
        private readonly Batch[,,] batches = new Batch[2, 6, 3];
        private readonly Plane[] planes = new Plane[6];
        private float time;
        private bool focused = true;

        /// <summary>
        /// Start stops without instancing or RGBAHalf texture support, or as soon as any asset is
        /// missing. Ready then stays false, so Step and Render do nothing.
        /// </summary>
        private IEnumerator Start()
        {
            if (!SystemInfo.supportsInstancing || !SystemInfo.SupportsTextureFormat(TextureFormat.RGBAHalf)) yield break;
            for (int kind = 0; kind < 2; kind++) for (int model = 0; model < 6; model++)
            {
                var request = Resources.LoadAsync<NativeCrowdAsset>((kind == 0 ? "HallCrowd/" : "Crowd/") + NativeAvatar.Models[model]);
                yield return request; assets[kind, model] = request.asset as NativeCrowdAsset;
                if (!assets[kind, model]) { Debug.LogError("HALL_CROWD_ASSET_MISSING"); yield break; }
                for (int lod = 0; lod < 3; lod++) batches[kind, model, lod] = new Batch();
            }
            var seats = JsonUtility.FromJson<SeatList>(Resources.Load<TextAsset>("Native/hall-seats").text).seats;
            BuildAudience(seats, NativeDevice.Mobile ? 80 : 160);
            AudienceCount = audience.Count;
            for (int i = 0; i < (NativeDevice.Mobile ? 8 : 16); i++)
            {
                // Integer division pairs the walkers: i = 0 and 1 both start at 0, i = 2 and 3 at
                // 9.6, and so on. i % 2 puts each pair side by side in the two lanes.
                float distance = i / 2 * 9.6f;
                walkers.Add(new Person { progress = distance, model = i % 6, phase = i * .17f, position = Route(distance, i % 2) });
            }
            var positions = new[]
            {
                new Vector3(-64, 0, -29), new Vector3(-65, 0, -29.7f), new Vector3(-66, 0, -28.8f),
                new Vector3(-66, 0, -7), new Vector3(-67, 0, -6.3f), new Vector3(-65.7f, 0, -5.7f),
                new Vector3(-87, 0, -27), new Vector3(-88, 0, -27.7f), new Vector3(-87, 0, -8), new Vector3(-88, 0, -8.7f)
            };
            // Ten figures stand still. Their yaw alternates between 215 and 35, so neighbours face
            // each other, and being stationary holds them on animation frame 0.
            foreach (var p in positions)
                groups.Add(new Person { position = Ground(p), model = groups.Count % 6, yaw = groups.Count % 2 == 0 ? 215 : 35, phase = groups.Count * .2f, stationary = true });
            Ready = true;
        }

        /// <summary>
        /// BuildAudience uses a fixed seed, so the layout is the same every run. It does a
        /// Fisher–Yates shuffle of the valid start seats, then makes groups of size 1 (40%), 2
        /// (40%) or 3 (20%) that extend along the seat id in a random direction. For example, a
        /// start at id 100 with direction -1 and size 3 tries ids 100, 99 and 98. It stops once the
        /// target count is reached.
        /// </summary>
        private void BuildAudience(NativeHall.Seat[] seats, int target)
        {
            System.Random random = new System.Random(18109);
            List<NativeHall.Seat> starts = new List<NativeHall.Seat>();
            Dictionary<int, NativeHall.Seat> all = new Dictionary<int, NativeHall.Seat>();
            foreach (var seat in seats)
            {
                all[seat.id] = seat;
                // Group starts exclude seats within 0.8 of z = -18 and the id % 64 == 31 seats.
                // The group loop below applies the same test to every group member.
                if (Mathf.Abs(seat.z + 18) > .8f && seat.id % 64 != 31) starts.Add(seat);
            }
            for (int i = starts.Count - 1; i > 0; i--) { int j = random.Next(i + 1); (starts[i], starts[j]) = (starts[j], starts[i]); }
            HashSet<int> occupied = new HashSet<int>();
            foreach (var first in starts)
            {
                if (audience.Count >= target) break;
                if (occupied.Contains(first.id)) continue;
                int choice = random.Next(10);
                int size = choice < 4 ? 1 : choice < 8 ? 2 : 3;
                int direction = random.Next(2) == 0 ? -1 : 1;
                for (int i = 0; i < size && audience.Count < target; i++)
                {
                    // A group ends at the first seat that is missing, in another row, in the z =
                    // -18 aisle band, reserved or already taken.
                    if (!all.TryGetValue(first.id + i * direction, out var seat) || seat.row != first.row || Mathf.Abs(seat.z + 18) <= .8f || seat.id % 64 == 31 || occupied.Contains(seat.id))
                        break;
                    // Consecutive ids can still be far apart, so the member at step i must be
                    // within i·1.2 units of the first seat.
                    if (i > 0 && Vector3.Distance(new Vector3(first.x, first.y, first.z), new Vector3(seat.x, seat.y, seat.z)) > i * 1.2f) break;
                    occupied.Add(seat.id);
                    audience.Add(new Person
                    {
                        seatId = seat.id, position = new Vector3(seat.x, seat.y, seat.z),
                        yaw = Mathf.Atan2(-128 - seat.x, -18 - seat.z) * Mathf.Rad2Deg, phase = (float)random.NextDouble(),
                        idleDuration = 7 + (float)random.NextDouble() * 9, model = random.Next(6), sitting = true
                    });
                }
            }
        }
        /// <summary>
        /// Ground casts down from y = 0.8 over 1.5 units, so down to -0.7. It keeps the highest hit
        /// that faces up (normal.y &gt; 0.7) and lies below 0.5, then adds 0.01. With no such hit
        /// top stays at -100 and the fallback height 0.09 is used.
        /// </summary>
        private static Vector3 Ground(Vector3 p)
        {
            float top = -100;
            foreach (var hit in Physics.RaycastAll(new Vector3(p.x, .8f, p.z), Vector3.down, 1.5f, -1, QueryTriggerInteraction.Ignore))
                if (hit.normal.y > .7f && hit.point.y < .5f) top = Mathf.Max(top, hit.point.y);
            p.y = top > -1 ? top + .01f : .09f;
            return p;
        }
        /// <summary>
        /// Route follows a rectangular loop of 10 + 29 + 10 + 29 = 78 units through (-61, -34),
        /// (-71, -34), (-71, -5) and (-61, -5). The lanes are offset by ±0.45 in x. For example,
        /// distance 20 falls on the second side: x = -71 and z = -34 + 29·(10/29) = -24.
        /// </summary>
        public static Vector3 Route(float distance, int lane)
        {
            float t = Mathf.Repeat(distance, 78);
            float x, z;
            if (t < 10) { x = Mathf.Lerp(-61, -71, t / 10); z = -34; }
            else if (t < 39) { x = -71; z = Mathf.Lerp(-34, -5, (t - 10) / 29); }
            else if (t < 49) { x = Mathf.Lerp(-71, -61, (t - 39) / 10); z = -5; }
            else { x = -61; z = Mathf.Lerp(-5, -34, (t - 49) / 29); }
            return new Vector3(x + (lane == 0 ? -.45f : .45f), .09f, z);
        }
        /// <summary>
        /// dt is capped at 0.15 so a hitch can't jump walkers forward. A walker stops when its next
        /// point would be within √1.3 ≈ 1.14 units of the visitor, and being stationary freezes its
        /// animation. The heading eases toward the direction of travel.
        /// </summary>
        public void Step(float dt)
        {
            if (!Ready || dt <= 0) return;
            dt = Mathf.Min(dt, .15f); time += dt;
            for (int i = 0; i < walkers.Count; i++)
            {
                var person = walkers[i]; float speed = .8f;
                var ahead = Route(person.progress + dt * speed, i % 2);
                var direction = ahead - person.position; direction.y = 0;
                var visitor = Hall.City.Visitor.transform.position; visitor.y = 0;
                if ((new Vector3(ahead.x, 0, ahead.z) - visitor).sqrMagnitude < 1.3f) speed = 0;
                person.stationary = speed == 0;
                if (speed > 0)
                {
                    person.progress += dt * speed; person.travel += dt * speed;
                    person.position = Ground(ahead);
                    if (direction.sqrMagnitude > .00001f) person.yaw = Mathf.LerpAngle(person.yaw, Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg, dt * 6);
                }
            }
        }
        /// <summary>
        /// Update steps and draws only while focused and after the hall's city is ready. The draws
        /// go to the visitor's view camera.
        /// </summary>
        private void Update()
        {
            if (!Ready || !focused || !Hall || !Hall.City || !Hall.City.Ready) return;
            Step(Time.deltaTime); Render(Hall.City.Visitor.View);
        }
        /// <summary>
        /// Render clears every batch count, gets the frustum planes, sorts each visible person into
        /// a kind, model and LOD batch, and sends one instanced draw per non-empty batch. Shadow
        /// casting and light probes are off, and the draws go only to the given camera.
        /// </summary>
        public void Render(Camera camera)
        {
            if (!Ready || !camera) return;
            Batches = Visible = 0;
            for (int kind = 0; kind < 2; kind++) for (int model = 0; model < 6; model++) for (int lod = 0; lod < 3; lod++) batches[kind, model, lod].count = 0;
            GeometryUtility.CalculateFrustumPlanes(camera, planes);
            foreach (var person in audience) Add(person, camera);
            foreach (var person in walkers) Add(person, camera);
            foreach (var person in groups) Add(person, camera);
            for (int kind = 0; kind < 2; kind++) for (int model = 0; model < 6; model++) for (int lod = 0; lod < 3; lod++)
            {
                var batch = batches[kind, model, lod];
                if (batch.count == 0) continue;
                batch.block.SetVectorArray("_CrowdFrame", batch.frames);
                Graphics.DrawMeshInstanced(assets[kind, model].lods[lod], 0, assets[kind, model].material, batch.matrices, batch.count, batch.block, ShadowCastingMode.Off, true, 0, camera, LightProbeUsage.Off);
                Batches++;
            }
        }
        /// <summary>
        /// People farther than 110 units (110² = 12100) or with their 2.3-unit box off screen are
        /// skipped. LOD 0 is under 10 units (6 on mobile), LOD 1 is under 32 units (20 on mobile),
        /// and everyone else gets LOD 2.
        /// </summary>
        private void Add(Person person, Camera camera)
        {
            float sqrDistance = (person.position - camera.transform.position).sqrMagnitude;
            if (sqrDistance > 12100 || !GeometryUtility.TestPlanesAABB(planes, new Bounds(person.position + Vector3.up * .8f, Vector3.one * 2.3f))) return;
            int kind = person.sitting ? 0 : 1;
            int lod = sqrDistance < (NativeDevice.Mobile ? 36 : 100) ? 0 : sqrDistance < (NativeDevice.Mobile ? 400 : 1024) ? 1 : 2;
            var asset = assets[kind, person.model]; var batch = batches[kind, person.model, lod];
            int i = batch.count++;
            // Seated figures loop once every idleDuration seconds. Walkers loop once per
            // asset.duration·1.1 units travelled. phase offsets the start. For example, a loop
            // position of 0.5 with 30 frames gives frame 15.
            float frame = person.stationary ? 0 : Mathf.Repeat(person.phase + (person.sitting ? time / person.idleDuration : person.travel / (asset.duration * 1.1f)), 1) * asset.frames;
            // The four values are the current frame, the next frame wrapped to 0, the blend
            // fraction between them, and 1 - model·0.015, which ranges from 1.0 down to 0.925.
            batch.frames[i] = new Vector4(Mathf.Floor(frame), (Mathf.FloorToInt(frame) + 1) % asset.frames, frame - Mathf.Floor(frame), 1 - person.model * .015f);
            // Walkers and standing figures sway their yaw slowly by ±1.5 degrees. Seated figures
            // don't sway.
            batch.matrices[i] = Matrix4x4.TRS(person.position, Quaternion.Euler(0, person.yaw + (person.sitting ? 0 : Mathf.Sin(time * .4f + person.phase) * 1.5f), 0), Vector3.one);
            Visible++;
        }

        /// <summary>
        /// Losing focus or pausing stops both Step and Render, so no crowd is drawn until focus
        /// returns.
        /// </summary>
        private void OnApplicationFocus(bool value) { focused = value; }
        private void OnApplicationPause(bool value) { focused = !value; }
    }
}
