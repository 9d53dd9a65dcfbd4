/*
 * Builds and runs a walkable city scene. Start sets rendering and quality, then creates the sun,
 * materials, ground, water, the visitor with its camera, one NativeDistrict per catalog entry, the
 * UI and helper components, loading the hero and avatar before setting Ready. Each NativeDistrict
 * loads or unloads its own prefab by the visitor's ground distance, while Visit forces a load and
 * moves the visitor to the place's entry. Update handles the menu, shortcuts and status, and
 * recomputes whether the visitor may move from every open panel. Nothing can be visited until
 * Ready is true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Garrito.Universe
{
    public sealed class NativeCity : MonoBehaviour
    {
        /// <summary>
        /// Filled in Start before BuildUI. BuildPlaces and the shortcuts in Update read
        /// catalog.city, so they depend on that order.
        /// </summary>
        NativeCatalog catalog;
        /// <summary>
        /// Holds one district per catalog.city entry, in catalog order. Each starts empty and
        /// streams its prefab in later.
        /// </summary>
        readonly List<NativeDistrict> districts = new List<NativeDistrict>();
        Material ground, road, stone;
        GameObject menu;
        Text status;
        /// <summary>
        /// True while Visit is running. It turns away a second Visit and keeps input blocked.
        /// </summary>
        bool travelling;
        public VisitorMotor Visitor { get; private set; }
        public NativeHall Hall { get; set; }
        public NativeCityCommerce Commerce { get; private set; }
        /// <summary>
        /// Needs both a district with the id and a live instance. A destroyed instance converts to
        /// false through UnityEngine.Object's bool conversion.
        /// </summary>
        public bool IsDistrictLoaded(string id)
        {
            return districts.Exists(v => v.Place.id == id && v.Instance);
        }
        public NativeCityCrowd Crowd { get; private set; }
        public NativeCityMusic Music { get; private set; }
        public NativeCityActivities Activities { get; private set; }

        public bool MenuOpen { get { return menu && menu.activeSelf; } }

        /// <summary>
        /// Returns null when no district has the id, when its prefab is not loaded, or when the
        /// instance has no NativeVenue. Only pub, wheel and party get one in EnsureLoaded.
        /// </summary>
        public NativeVenue GetVenue(string id)
        {
            var zone = districts.Find(v => v.Place.id == id);
            return zone && zone.Instance ? zone.Instance.GetComponent<NativeVenue>() : null;
        }

        /// <summary>
        /// Gets up from any Hall seat and ends any ride before the scene changes.
        /// </summary>
        void LeaveCity(string scene)
        {
            if (Hall) Hall.Stand();
            if (Activities && Activities.Riding) Activities.RestoreVisitor();
            NativeNavigation.Go(scene);
        }

        public bool Ready { get; private set; }
        public bool FoundationReady { get; private set; }
        /// <summary>
        /// Recounted on each read. Update shows it every frame in the status line.
        /// </summary>
        public int LoadedDistricts
        {
            get { int n = 0; foreach (var d in districts) if (d.Instance) n++; return n; }
        }

        /// <summary>
        /// Runs as a coroutine so the asset loads can yield. If the hero asset fails, it stops
        /// early with Ready false, so Visit, the shortcuts and walking all stay disabled.
        /// </summary>
        IEnumerator Start()
        {
            // The frame cap only takes effect because vSync is turned off below.
            Application.targetFrameRate = NativeDevice.Mobile ? 30 : 60;
            Input.simulateMouseWithTouches = false;
            QualitySettings.vSyncCount = 0;

            RenderSettings.fog = true;
            RenderSettings.fogMode = FogMode.ExponentialSquared;
            RenderSettings.fogDensity = 0.0018f;
            RenderSettings.fogColor = new Color(.6f,.74f,.78f);
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
            RenderSettings.ambientSkyColor = new Color(.60f,.70f,.79f);
            RenderSettings.ambientEquatorColor = new Color(.46f,.50f,.50f);
            RenderSettings.ambientGroundColor = new Color(.28f,.30f,.28f);

            var sun = new GameObject("Coastal sun").AddComponent<Light>();
            sun.type = LightType.Directional; sun.intensity = 1.4f; sun.color = new Color(1,.91f,.78f); sun.shadows = LightShadows.Soft;
            sun.transform.rotation = Quaternion.Euler(42,-35,0);

            var source = Resources.Load<Material>("PilotSurface");
            ground = new Material(source) { color = new Color(.66f,.64f,.58f) };
            ground.mainTexture = Resources.Load<Texture2D>("Textures/stone-color"); ground.mainTextureScale = new Vector2(70, 70);
            road = new Material(source) { color = new Color(.17f,.21f,.23f) };
            stone = new Material(source) { color = new Color(.62f,.73f,.73f) };
            // Настоящие PBR-карты: каменный настил и асфальт/зебра.
            ground.EnableKeyword("_NORMALMAP");
            ground.SetTexture("_BumpMap", Resources.Load<Texture2D>("Textures/stone-normal"));
            ground.SetFloat("_BumpScale", .55f);
            road.color = Color.white;
            road.mainTexture = Resources.Load<Texture2D>("Textures/asphalt-color");
            road.mainTextureScale = new Vector2(3, 65);
            road.EnableKeyword("_NORMALMAP");
            road.SetTexture("_BumpMap", Resources.Load<Texture2D>("Textures/asphalt-normal"));
            road.SetFloat("_BumpScale", .5f);

            // FoundationReady becomes true only when the prefab loads. Otherwise a flat cube of
            // the ground material stands in.
            var baseRequest = Resources.LoadAsync<GameObject>("Native/city-foundation");
            yield return baseRequest;
            if (baseRequest.asset)
            {
                Instantiate((GameObject)baseRequest.asset, transform, false);
                FoundationReady = true;
            }
            else
            {
                // Аварийная встроенная основа: если отдельный ресурс не загрузится, город всё равно не откроется в небо.
                Box("Fallback city floor", new Vector3(0, -.23f, 42), new Vector3(220, .5f, 244), ground, true);
                Debug.LogError("GARRITO_CITY_FOUNDATION_MISSING");
            }
            // Нова Хол является постоянной частью здания и не зависит от потоковых зон.
            Box("Nova Hall permanent foundation", new Vector3(-105, -.37f, -16.5f), new Vector3(106, .6f, 89f), ground, true);
            var bay = Resources.Load<Material>("Visuals/CoastalWater");
            Box("Coastal water", new Vector3(0, -.32f, -570), new Vector3(2400, .1f, 1000), bay, false);

            // The capsule is 1.8 high with its center at 0.9, so its base sits at the visitor's
            // origin.
            Visitor = new GameObject("City visitor").AddComponent<VisitorMotor>();
            var body = Visitor.GetComponent<CharacterController>();
            body.height = 1.8f; body.center = Vector3.up * .9f; body.radius = .3f; body.stepOffset = .3f; body.minMoveDistance = 0;
            Visitor.SpawnPoint = new Vector3(0,.3f,27); Visitor.SpawnYaw = 180;
            Physics.SyncTransforms();
            Visitor.ResetVisitor();
            // Walking stays blocked until Ready. Update overwrites this flag every frame from its
            // own conditions.
            Visitor.InputBlocked = true;

            var cameraObject = new GameObject("City camera"); cameraObject.tag = "MainCamera";
            // The clear color equals the fog color, so sky beyond the 600 far plane blends into
            // the fog.
            var cam = cameraObject.AddComponent<Camera>(); cam.fieldOfView = 62; cam.nearClipPlane = .08f; cam.farClipPlane = 600; cam.clearFlags = CameraClearFlags.SolidColor; cam.backgroundColor = RenderSettings.fogColor;
            cameraObject.AddComponent<AudioListener>();
            Visitor.View = cam;
            Visitor.AllowGuidedWalk = false;
            cameraObject.AddComponent<NativeCoastalLighting>();

            // Districts start with no instance and load themselves in their Update once the
            // visitor comes within range.
            catalog = NativeCatalog.Read();
            foreach (var place in catalog.city)
            {
                var zone = new GameObject(place.id).AddComponent<NativeDistrict>();
                zone.Place = place; zone.Visitor = Visitor.transform; districts.Add(zone);
            }
            BuildUI();
            Music = gameObject.AddComponent<NativeCityMusic>();
            Music.City = this;
            Activities = gameObject.AddComponent<NativeCityActivities>();
            Activities.City = this;

            var hero = Resources.LoadAsync<GameObject>("World/mark");
            // Only checks that the hero asset exists. On failure the status text reports it and
            // Start ends here.
            yield return hero; if (!hero.asset) { status.text = "Не удалось загрузить героя"; yield break; }
            yield return NativeAvatar.Load(Visitor);
            Crowd = gameObject.AddComponent<NativeCityCrowd>();
            Crowd.City = this;
            Commerce = gameObject.AddComponent<NativeCityCommerce>();
            Commerce.City = this;
            Ready = true; Visitor.InputBlocked = false;
            // Any entry other than "square" starts a Visit to the place with that id. If no id
            // matches, the visitor stays at the spawn point.
            if (NativeNavigation.CityEntry != "square")
                foreach (var place in catalog.city) if (place.id == NativeNavigation.CityEntry) { StartCoroutine(Visit(place)); break; }
        }

        /// <summary>
        /// Both layouts set status and call BuildPlaces, which assigns menu. Update does nothing
        /// until menu exists.
        /// </summary>
        void BuildUI()
        {
            if (NativeDevice.Mobile) { BuildMobileUI(); return; }
            var can = NativeUI.Canvas(transform);
            var back = NativeUI.Panel(can.transform, new Vector2(24,-24), new Vector2(460,80), new Vector2(0,1));
            NativeUI.Text(back, "НОВА СИТИ · UNITY", new Vector2(18,-10), new Vector2(425,30), 24);
            status = NativeUI.Text(back, "Загружаем город…", new Vector2(18,-47), new Vector2(425,24), 15);
            var top = NativeUI.Panel(can.transform, new Vector2(-24,-24), new Vector2(390,58), new Vector2(1,1));
            NativeUI.Button(top, "Места · Esc", new Vector2(7,-7), new Vector2(181,44), ToggleMenu);
            NativeUI.Button(top, "Во вселенную", new Vector2(195,-7), new Vector2(187,44), () => LeaveCity("Universe"));
            var controls = NativeUI.Panel(can.transform, new Vector2(24,24), new Vector2(1030,44), new Vector2(0,0));
            NativeUI.Text(controls, "WASD / стрелки — идти · ПКМ — обзор · Колесо — масштаб · C — камера · Esc — места · F11 — экран", new Vector2(14,-9), new Vector2(1000,26), 15);
            BuildPlaces(can.transform, false);
        }

        void BuildMobileUI()
        {
            var content = NativeUI.Content(NativeUI.Canvas(transform));
            var back = NativeUI.Panel(content, new Vector2(14,-12), new Vector2(350,70), new Vector2(0,1));
            NativeUI.Text(back, "НОВА СИТИ", new Vector2(14,-8), new Vector2(325,30), 23);
            status = NativeUI.Text(back, "Загружаем город…", new Vector2(14,-43), new Vector2(325,23), 15);
            var top = NativeUI.Panel(content, new Vector2(-14,-12), new Vector2(320,60), new Vector2(1,1));
            NativeUI.Button(top, "Места", new Vector2(6,-6), new Vector2(150,48), ToggleMenu);
            NativeUI.Button(top, "В космос", new Vector2(162,-6), new Vector2(152,48), () => LeaveCity("Universe"));
            var modes = NativeUI.Panel(content, new Vector2(-14,16), new Vector2(212,60), new Vector2(1,0));
            NativeUI.Button(modes, "Сменить камеру", new Vector2(6,-6), new Vector2(200,48), () => Visitor.FirstPerson = !Visitor.FirstPerson);
            NativeUI.Text(content, "Слева — идти · Тяни дальше — бег · Справа — обзор", new Vector2(24,-661), new Vector2(650,32), 16);
            BuildPlaces(content, true);
        }

        void BuildPlaces(Transform root, bool mobile)
        {
            int width = mobile ? 320 : 390;
            // The content height leaves one extra 54-unit row for the hotel button. For example, 8
            // places give 9*54+24 = 510.
            var list = NativeUI.ScrollPanel(root, new Vector2(-14, mobile ? -84 : -104), new Vector2(width, mobile ? 536 : 610), (catalog.city.Length + 1) * 54 + 24);
            // Toggling menu shows or hides the whole scroll panel, not just its content.
            menu = list.parent.gameObject;
            for (int i=0;i<catalog.city.Length;i++)
            {
                // Since PlaceKey skips 6, the row index skips 5. Index 5 gets key 7 and row 6,
                // which leaves y = -10-5*54 = -280 free for the hotel button below.
                NativePlace place=catalog.city[i]; int key=PlaceKey(i); int row=key-1;
                // Desktop labels prefix the key, showing keys 10 to 13 as 0, F, T and H. Mobile
                // labels show only the title.
                NativeUI.Button(list, (mobile ? "" : (key == 10 ? "0" : (key == 11 ? "F" : (key == 12 ? "T" : (key == 13 ? "H" : key.ToString())))) + " · ") + place.title, new Vector2(8,-10-row*54), new Vector2(width-16,48), () => StartCoroutine(Visit(place)));
            }
            NativeUI.Button(list, "6 · Отель Aurelia", new Vector2(8,-280), new Vector2(width-16,48), () => LeaveCity("Waterfront"));
            menu.SetActive(false);
        }

        /// <summary>
        /// Does nothing while another Visit runs or before Ready. It first leaves any Hall seat and
        /// ride.
        /// </summary>
        public IEnumerator Visit(NativePlace place)
        {
            if (travelling || !Ready) yield break;
            if (Hall) { Hall.Stand(); Hall.Hide(); }
            if (Activities && Activities.Riding) Activities.RestoreVisitor();
            travelling = true; Visitor.InputBlocked = true;
            NativeDistrict zone = districts.Find(z => z.Place.id == place.id);
            // If the district is already loading or unloading, EnsureLoaded waits for that to
            // finish first.
            yield return zone.EnsureLoaded();
            // The yaw comes from the place id: nova-hall, nova-tv and bank face 270, vip faces 0,
            // and quarter, marina, pub and wheel face 180. Every other place faces 90.
            if (zone.Instance) { Visitor.SpawnPoint = place.entry; Visitor.SpawnYaw = place.id == "nova-hall" ? 270 : (place.id == "nova-tv" ? 270 : (place.id == "bank" ? 270 : (place.id=="vip"?0 : ((place.id == "quarter" || place.id == "marina" || place.id == "pub" || place.id == "wheel") ? 180 : 90)))); Visitor.ResetVisitor(); Physics.SyncTransforms(); menu.SetActive(false); }
            else status.text = "Не удалось загрузить зону. Попробуй ещё раз.";
            // Clearing this lets Update unblock input on the next frame, unless a panel is still
            // open.
            travelling=false;
        }

        /// <summary>
        /// Maps index 0-4 to keys 1-5 and index 5 and up to index+2, so index 5 gets 7 and 8 gets
        /// 10. Key 6 is the hotel.
        /// </summary>
        static int PlaceKey(int index)
        {
            if (index>=5) return index + 2;
            return index + 1;
        }

        void ToggleMenu() { menu.SetActive(!menu.activeSelf); }

        void Update()
        {
            // Both are created in Start. Before that, nothing is handled.
            if (!Visitor || !menu) return;
            if (!Commerce || !Commerce.PanelOpen)
            {
                // Esc and M are ignored while the commerce panel or the account screen is open.
                if (!NativeAccount.Open && (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.M))) ToggleMenu();
            }
            if (Input.GetKeyDown(KeyCode.F11)) Screen.fullScreenMode = Screen.fullScreen ? FullScreenMode.Windowed : FullScreenMode.FullScreenWindow;
            if (menu.activeSelf && Ready)
            {
                if (Input.GetKeyDown(KeyCode.H)) StartCoroutine(Visit(Array.Find(catalog.city, p => p.id == "nova-hall")));
                // Only keys 1-9 get digit shortcuts. Adding the key to KeyCode.Alpha0 works
                // because the Alpha codes run in order.
                for (int i=0;i<catalog.city.Length;i++) { int key = PlaceKey(i); if (key <= 9 && Input.GetKeyDown(KeyCode.Alpha0 + key)) StartCoroutine(Visit(catalog.city[i])); }
                // Alpha6 always leaves for the Waterfront scene, matching the hotel button.
                if (Input.GetKeyDown(KeyCode.Alpha6)) LeaveCity("Waterfront");
                if (Input.GetKeyDown(KeyCode.Alpha0)) StartCoroutine(Visit(Array.Find(catalog.city,p=>p.id=="wheel")));
                if (Input.GetKeyDown(KeyCode.T)) StartCoroutine(Visit(Array.Find(catalog.city,p=>p.id=="nova-tv")));
                if (Input.GetKeyDown(KeyCode.F)) StartCoroutine(Visit(Array.Find(catalog.city,p=>p.id=="party")));
            }
            // Rebuilt every frame, so any open panel, seat, benchmark, travel or navigation stops
            // walking. It also overrides the values set in Start and Visit.
            Visitor.InputBlocked = !Ready || travelling || menu.activeSelf || (Music && Music.PanelOpen) || (Crowd && (Crowd.PanelOpen || Crowd.Benchmarking)) || (Commerce && Commerce.PanelOpen) || (Hall && (Hall.PanelOpen || Hall.Seated)) || NativeAccount.Open || NativeNavigation.Busy;
            // The text only changes when Ready is true and no Visit is running, so a load failure
            // message stays during a Visit and the hero failure message stays for good.
            if (Ready && !travelling) status.text = "Зоны в памяти: " + LoadedDistricts + " / " + districts.Count + " · прогулка · v" + Application.version;
        }

        /// <summary>
        /// These three materials are created with new Material in Start, so this is where they are
        /// destroyed.
        /// </summary>
        void OnDestroy() { if (ground) Destroy(ground); if (road) Destroy(road); if (stone) Destroy(stone); }
        /// <summary>
        /// The cube is parented, then placed in world space. A non-solid box, as used for the
        /// water, loses its collider.
        /// </summary>
        GameObject Box(string name,Vector3 p,Vector3 size,Material m,bool solid=true)
        {
            var o=GameObject.CreatePrimitive(PrimitiveType.Cube);o.name=name;o.transform.SetParent(transform);o.transform.position=p;o.transform.localScale=size;o.GetComponent<Renderer>().sharedMaterial=m;if(!solid)Destroy(o.GetComponent<Collider>());return o;
        }
    }

    /// <summary>
    /// Streams one place's prefab with hysteresis. On desktop it loads below radius+30 and unloads
    /// above radius+65. On mobile it loads below max(35, radius-30) and unloads above that plus 40.
    /// For radius 80 that is 110/145 on desktop and 50/90 on mobile.
    /// </summary>
    public sealed class NativeDistrict : MonoBehaviour
    {
        public NativePlace Place;
        public Transform Visitor;
        /// <summary>
        /// Set during a load or unload, so Update starts neither while the other runs.
        /// </summary>
        bool busy;
        public GameObject Instance { get; private set; }
        void Update()
        {
            if (!Visitor || busy) return;
            // The visitor's height is zeroed and compared with Place.center as given.
            float d=Vector3.Distance(new Vector3(Visitor.position.x,0,Visitor.position.z),Place.center);
            if(!Instance && d<(NativeDevice.Mobile?Mathf.Max(35,Place.radius-30):Place.radius+30)) StartCoroutine(EnsureLoaded());
            if(Instance && d>(NativeDevice.Mobile?Mathf.Max(35,Place.radius-30)+40:Place.radius+65)) StartCoroutine(Unload());
        }
        /// <summary>
        /// Shared by Update and NativeCity.Visit. It waits for any running load or unload, then
        /// returns at once if an instance exists.
        /// </summary>
        public IEnumerator EnsureLoaded()
        {
            while(busy) yield return null;
            if(Instance) yield break;
            busy=true;
            var request=Resources.LoadAsync<GameObject>(Place.resource);
            yield return request;
            if(request.asset)
            {
                Instance=Instantiate((GameObject)request.asset,transform,false);
                Physics.SyncTransforms();
                // Loading nova-hall registers a new NativeHall on the city as its Hall.
                if(Place.id=="nova-hall"){var city=FindAnyObjectByType<NativeCity>();city.Hall=Instance.AddComponent<NativeHall>();city.Hall.City=city;}
                if(Place.id=="nova-tv")Instance.AddComponent<NativeInterview>();
                // Bank and mall get staff tagged with the place id, and the three venues get a
                // NativeVenue bound to the visitor's motor.
                if(Place.id=="bank" || Place.id=="mall"){var staff=Instance.AddComponent<NativeCommerceStaff>();staff.Place=Place.id;}
                if(Place.id=="pub" || Place.id=="wheel" || Place.id=="party")
                {
                    var venue=Instance.AddComponent<NativeVenue>();
                    venue.Id=Place.id;
                    venue.Visitor=Visitor.GetComponent<VisitorMotor>();
                }
            }
            // Also cleared when the asset is missing. While the visitor stays in range, Update
            // starts another attempt on a later frame.
            busy=false;
        }
        IEnumerator Unload()
        {
            busy=true;
            // Waiting one frame lets the Destroy complete, so UnloadUnusedAssets can release the
            // prefab's assets.
            Destroy(Instance);Instance=null;yield return null;
            yield return Resources.UnloadUnusedAssets();
            busy=false;
        }
    }
}
