/*
 * Builds the Fame scene in code: light, camera and header first, then it reads the Native/fame
 * JSON resource and, only if its schemaVersion matches, builds a globe with one pin per market and
 * a scrolling list with one button per market. Choosing a market turns the globe so that market
 * faces the camera and replaces the creator card with the creators whose market equals the
 * market's id. yaw and pitch hold the globe's turn; Choose and the drag in Update both change
 * them, and Turn applies them. Ready stays false after a refused load, and until then Choose and
 * Update do nothing. Materials made here are kept and destroyed with the component.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Garrito.Universe
{
    /// <summary>Fame: a globe of markets and, for the chosen market, its creators.</summary>
    public sealed class NativeFame : MonoBehaviour
    {
        /// <summary>The only format of Native/fame this scene reads.</summary>
        public const int SchemaVersion = 1;
        /// <summary>Globe radius on desktop; mobile multiplies the whole globe by layout.globeMobileScale.</summary>
        const float Radius = 3;
        /// <summary>
        /// Every material cloned by Surface, so OnDestroy can destroy these instances; the
        /// PilotSurface asset itself is never changed.
        /// </summary>
        readonly List<Material> materials = new List<Material>();
        Camera view;
        /// <summary>
        /// content is the safe-area root that every panel hangs from; card is the current creator
        /// card, replaced by each Choose.
        /// </summary>
        RectTransform content, card;
        Text status;
        /// <summary>
        /// Drag state carried between frames: where the mouse was last frame, and whether the
        /// current press or touch may turn the globe.
        /// </summary>
        Vector3 lastMouse;
        bool dragging;
        /// <summary>
        /// The globe's turn in degrees. Yaw equal to a market's lon and pitch equal to minus its
        /// lat bring that market in front of the camera; both zero face lat 0, lon 0 to it.
        /// </summary>
        float yaw, pitch;

        /// <summary>
        /// Stays null when the resource is missing or its schema differs.
        /// </summary>
        public FameDataset Data { get; private set; }
        public Transform Globe { get; private set; }
        public Transform[] Pins { get; private set; }
        public bool Ready { get; private set; }
        /// <summary>
        /// -1 until a market is chosen; afterwards it is an index into Data.markets and Pins.
        /// </summary>
        public int Selected { get; private set; } = -1;

        void Start()
        {
            // vSync is switched off because Unity ignores targetFrameRate while vSyncCount is
            // above zero.
            Application.targetFrameRate = NativeDevice.Mobile ? 30 : 60; QualitySettings.vSyncCount = 0;
            // Touches are then read only by the touch branch of Update and do not also arrive as
            // mouse presses.
            Input.simulateMouseWithTouches = false;
            RenderSettings.fog = false; RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat; RenderSettings.ambientLight = new Color(.36f, .38f, .5f);
            var sun = new GameObject("Fame light").AddComponent<Light>(); sun.type = LightType.Directional; sun.intensity = 1.6f; sun.color = new Color(1, .94f, .86f); sun.transform.rotation = Quaternion.Euler(28, -30, 0);
            // The MainCamera tag lets Camera.main find this camera.
            view = new GameObject("Fame camera").AddComponent<Camera>(); view.tag = "MainCamera"; view.fieldOfView = NativeDevice.Mobile ? 55 : 45; view.nearClipPlane = .1f; view.farClipPlane = 200;
            view.backgroundColor = new Color(.03f, .02f, .07f); view.gameObject.AddComponent<AudioListener>();
            UniverseAtmosphere.Grade(view, true);
            // The UI is built before the data is read, so Refuse already has a status text to
            // write into.
            BuildUI();
            var asset = Resources.Load<TextAsset>("Native/fame");
            // On refusal, Ready stays false and only the header and the back button are shown.
            if (!asset) { Refuse("Данные Fame не найдены."); return; }
            // A JSON without schemaVersion leaves the field at 0, which differs from 1 and is
            // refused below.
            var data = JsonUtility.FromJson<FameDataset>(asset.text);
            if (data.schemaVersion != SchemaVersion) { Refuse("Данные Fame в формате " + data.schemaVersion + ", а эта версия читает только формат " + SchemaVersion + ". Обнови приложение."); return; }
            Data = data;
            BuildGlobe();
            BuildList();
            status.text = Data.markets.Length + " рынков · " + Data.creators.Length + " авторов · выбери рынок, глобус можно вращать";
            Ready = true;
        }
        void Refuse(string message)
        {
            status.text = message;
            Debug.LogWarning("NativeFame: " + message);
        }
        Material Surface(string label, Color color, float smoothness)
        {
            // A clone of the shared asset, so setting its colour leaves the asset untouched.
            var material = new Material(Resources.Load<Material>("PilotSurface")) { name = label, color = color };
            material.SetFloat("_Smoothness", smoothness);
            materials.Add(material); return material;
        }
        /// <summary>
        /// The layout arrays are positions x, y, z. The camera stands at its array and looks at the
        /// globe's centre.
        /// </summary>
        void BuildGlobe()
        {
            var layout = Data.layout;
            // place and eye must each hold at least three numbers.
            var place = NativeDevice.Mobile ? layout.globeMobile : layout.globeDesktop;
            var eye = NativeDevice.Mobile ? layout.globeCameraMobile : layout.globeCameraDesktop;
            Globe = new GameObject("Fame globe").transform; Globe.SetParent(transform, false);
            Globe.position = new Vector3(place[0], place[1], place[2]);
            // The mobile scale shrinks the sphere and the pins together, because both are children
            // of Globe.
            Globe.localScale = Vector3.one * (NativeDevice.Mobile ? layout.globeMobileScale : 1);
            view.transform.position = new Vector3(eye[0], eye[1], eye[2]);
            view.transform.rotation = Quaternion.LookRotation(Globe.position - view.transform.position);
            var ocean = Surface("Fame ocean", new Color(.16f, .3f, .55f), .6f);
            var pin = Surface("Fame pin", new Color(1, .78f, .37f), .7f);
            var sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere); sphere.name = "Globe surface";
            // The primitive sphere has a diameter of 1, so scaling it by Radius * 2 = 6 gives a
            // radius of 3, the same distance the pins stand from the centre.
            sphere.transform.SetParent(Globe, false); sphere.transform.localScale = Vector3.one * Radius * 2;
            // Colliders are removed; markets are chosen from the list, not by hitting pins.
            sphere.GetComponent<Renderer>().sharedMaterial = ocean; Destroy(sphere.GetComponent<Collider>());
            // Pins[i] belongs to Data.markets[i], the same index that the list buttons pass to
            // Choose.
            Pins = new Transform[Data.markets.Length];
            for (int i = 0; i < Pins.Length; i++)
            {
                var market = Data.markets[i];
                var marker = GameObject.CreatePrimitive(PrimitiveType.Sphere); marker.name = "Pin · " + market.city;
                marker.transform.SetParent(Globe, false);
                // The pin's centre lies on the surface, so half of its 0.22 diameter stands out of
                // the globe.
                marker.transform.localPosition = Direction(market.lat, market.lon) * Radius;
                marker.transform.localScale = Vector3.one * .22f;
                marker.GetComponent<Renderer>().sharedMaterial = pin; Destroy(marker.GetComponent<Collider>());
                Pins[i] = marker.transform;
            }
            // With yaw and pitch still 0, lat 0, lon 0 faces the camera.
            Turn();
        }
        /// <summary>
        /// The globe's local -z is lat 0, lon 0; north is +y and east is +x, so seen from the front
        /// east lies to the right. For example lat 0, lon 90 gives (1, 0, 0).
        /// </summary>
        static Vector3 Direction(float lat, float lon) =>
            Quaternion.AngleAxis(-lon, Vector3.up) * Quaternion.AngleAxis(lat, Vector3.right) * Vector3.back;
        /// <summary>The front of the globe (its local -z, turned by yaw and pitch) faces the camera.</summary>
        void Turn()
        {
            // Globe is null until BuildGlobe has run.
            if (!Globe) return;
            // LookRotation points the globe's local +z away from the camera, so its local -z faces
            // the camera.
            var facing = Quaternion.LookRotation(Globe.position - view.transform.position);
            // Yaw turns first, then pitch. Example: lon 90 lies at (1, 0, 0), and yaw 90 about y
            // carries it to (0, 0, -1), the front.
            Globe.rotation = facing * Quaternion.AngleAxis(pitch, Vector3.right) * Quaternion.AngleAxis(yaw, Vector3.up);
        }
        void BuildUI()
        {
            content = NativeUI.Content(NativeUI.Canvas(transform));
            var header = NativeUI.Panel(content, new Vector2(18, -16), new Vector2(NativeDevice.Mobile ? 400 : 520, 94), new Vector2(0, 1), new Color(.09f, .06f, .17f, .9f));
            NativeUI.Text(header, "FAME · ГЛОБУС РЫНКОВ", new Vector2(15, -9), new Vector2(490, 31), NativeDevice.Mobile ? 22 : 25);
            status = NativeUI.Text(header, "Загрузка рынков…", new Vector2(15, -48), new Vector2(NativeDevice.Mobile ? 375 : 495, 40), 15);
            var top = NativeUI.Panel(content, new Vector2(-18, -16), new Vector2(172, 62), new Vector2(1, 1));
            // Leaves for the Universe scene; NativeNavigation ignores repeated clicks while a load
            // runs.
            NativeUI.Button(top, "В космос", new Vector2(7, -7), new Vector2(158, 48), () => NativeNavigation.Go("Universe"));
        }
        void BuildList()
        {
            // Each row takes 57 units plus a 14 margin: 12 markets give 698, capped at 600 on
            // desktop or 420 on mobile, and the rest scrolls.
            float height = Data.markets.Length * 57 + 14;
            var list = NativeUI.ScrollPanel(content, new Vector2(18, -122), new Vector2(NativeDevice.Mobile ? 330 : 360, Mathf.Min(height, NativeDevice.Mobile ? 420 : 600)), height, new Vector2(0, 1));
            for (int i = 0; i < Data.markets.Length; i++)
            {
                // Copied so each button's lambda keeps its own market.
                int index = i; var market = Data.markets[i];
                // Row i starts at -8 - 57i; a 50-high button leaves a 7-unit gap.
                NativeUI.Button(list, market.flag + "  " + market.title + " · " + market.city, new Vector2(8, -8 - i * 57), new Vector2(NativeDevice.Mobile ? 314 : 344, 50), () => Choose(index));
            }
        }
        /// <summary>Turns the globe so the market faces the camera and shows that market's creators.</summary>
        public void Choose(int index)
        {
            // Clicks before Ready, or indices outside the market list, are ignored.
            if (!Ready || index < 0 || index >= Data.markets.Length) return;
            Selected = index; var market = Data.markets[index];
            // This replaces any turn made by dragging.
            yaw = market.lon; pitch = -market.lat; Turn();
            var creators = new List<FameCreator>();
            // Creators keep their order from the data; duplicates would be listed twice.
            foreach (var creator in Data.creators) if (creator.market == market.id) creators.Add(creator);
            // Only one card exists at a time.
            if (card) Destroy(card.gameObject);
            float width = NativeDevice.Mobile ? 400 : 440;
            // 56 for the title plus 64 per creator, with at least one row so the empty message
            // fits: 3 creators give 248.
            card = NativeUI.Panel(content, new Vector2(-18, -90), new Vector2(width, 56 + Mathf.Max(1, creators.Count) * 64), new Vector2(1, 1));
            NativeUI.Text(card, market.flag + "  " + market.title + " · " + market.city, new Vector2(14, -10), new Vector2(width - 28, 32), 21);
            if (creators.Count == 0) NativeUI.Text(card, "Авторов этого рынка пока нет.", new Vector2(14, -54), new Vector2(width - 28, 26), 15);
            for (int i = 0; i < creators.Count; i++)
            {
                var creator = creators[i];
                // Each creator takes two lines, at -54 - 64i and -80 - 64i.
                NativeUI.Text(card, creator.name + "  " + creator.handle, new Vector2(14, -54 - i * 64), new Vector2(width - 28, 26), 17);
                NativeUI.Text(card, creator.niche + " · аудитория " + creator.audience + " · тон: " + creator.tone, new Vector2(14, -80 - i * 64), new Vector2(width - 28, 26), 14);
            }
        }
        void Update()
        {
            if (!Ready) return;
            // A drag turns the globe by controls.globeDragRadiansPerPixel; one that starts on the
            // interface is left to it.
            float rate = Data.controls.globeDragRadiansPerPixel * Mathf.Rad2Deg; Vector2 moved = Vector2.zero;
            // Only a single finger drags; with two or more fingers the globe does not move.
            if (Input.touchCount == 1)
            {
                var touch = Input.touches[0];
                // A touch that begins over the interface sets dragging false, so the button or
                // list gets it instead.
                if (touch.phase == TouchPhase.Began) dragging = !(EventSystem.current && EventSystem.current.IsPointerOverGameObject(touch.fingerId));
                else if (touch.phase == TouchPhase.Moved && dragging) moved = touch.deltaPosition;
            }
            else if (Input.touchCount == 0)
            {
                // The mouse is read only while no finger touches the screen.
                if (Input.GetMouseButtonDown(0)) { dragging = !(EventSystem.current && EventSystem.current.IsPointerOverGameObject()); lastMouse = Input.mousePosition; }
                else if (Input.GetMouseButton(0) && dragging) { moved = Input.mousePosition - lastMouse; lastMouse = Input.mousePosition; }
            }
            // No movement, no turn. If globeDragRadiansPerPixel were 0.005, rate would be about
            // 0.286 degrees per pixel, so 100 px turns about 28.6°. Pitch is then held within
            // -89..89, while yaw is left unbounded.
            if (moved == Vector2.zero) return;
            // Dragging right carries the front of the globe right; dragging up carries it up.
            yaw -= moved.x * rate; pitch = Mathf.Clamp(pitch + moved.y * rate, -89, 89); Turn();
        }
        /// <summary>
        /// Only the cloned materials need destroying here; the globe objects go with the scene.
        /// </summary>
        void OnDestroy() { foreach (var material in materials) if (material) Destroy(material); }
    }
}
