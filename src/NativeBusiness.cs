/*
 * Builds a walkable, three-level production center with a ground-floor wing behind it at runtime,
 * using cube and cylinder primitives. It then adds the visitor, the camera, the screen UI and
 * animated residents. Start is a coroutine that sets rendering and lighting, creates the shared
 * materials and runs the Build methods, which place geometry through Box, Cylinder and Label. It
 * then waits for the avatar load and Populate before setting Ready and unblocking input. Rooms,
 * Spawns and each sign's room tag share one room index. Visit teleports to a spawn, and Update
 * works out the room from the visitor's ground-floor position so ApplyRoom can switch signs and
 * texts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Garrito.Universe
{
    /// <summary>Продюсерский медиацентр: фасад, лобби, студийные этажи и крыло Demo Day.</summary>
    public sealed class NativeBusiness : MonoBehaviour
    {
        /// <summary>
        /// Display names indexed by room number. The same index selects the entry in Spawns, the
        /// room tag of each sign, the directory button and the note text in ApplyRoom. Visit checks
        /// bounds against Rooms.Length but then reads Spawns, so both arrays need the same 11
        /// entries.
        /// </summary>
        static readonly string[] Rooms =
        {
            "Вход", "Медиа-холл", "Павильон Upgrade", "Утренний эфир", "Режиссёрская",
            "Эфирная", "Видеоархив Upgrade", "Зал Demo Day", "Холл инвесторов",
            "Комната участников", "Комната жюри"
        };
        /// <summary>
        /// Each y value sits just above the floor top of its level. Slabs are centred at
        /// level*5-.27 and are .55 thick, so their tops are at about 0, 5 and 10. For example,
        /// index 4 at y 10.3 lands on the second deck.
        /// </summary>
        static readonly Vector3[] Spawns =
        {
            new Vector3(0f, .3f, -38f), new Vector3(0f, .3f, -8f), new Vector3(-7f, 5.3f, -6f),
            new Vector3(8f, 5.3f, -4f), new Vector3(-11f, 10.3f, -7f), new Vector3(11f, 10.3f, -7f),
            new Vector3(-13f, .3f, 23f), new Vector3(-13f, .3f, 38f), new Vector3(13f, .3f, 23f),
            new Vector3(13f, .3f, 39f), new Vector3(13f, .3f, 54f)
        };
        /// <summary>
        /// Every material made by Surface is kept here so OnDestroy can free it.
        /// </summary>
        readonly List<Material> materials = new List<Material>();
        /// <summary>
        /// Each label is paired with the room it belongs to. ApplyRoom activates only the labels
        /// whose room equals the current one, so the facade titles (room 0) disappear once the
        /// visitor enters the lobby.
        /// </summary>
        readonly List<(GameObject item, int room)> signs = new List<(GameObject, int)>();
        /// <summary>
        /// Assigned once in Start before any Build method runs. All of the geometry shares these
        /// instances.
        /// </summary>
        Material stone, dark, frame, glass, gold, white, lightPanel, screen, rose, wood;
        /// <summary>
        /// Set in BuildUI and still null before it runs, which is why ApplyRoom and ToggleDirectory
        /// check them first.
        /// </summary>
        GameObject directory;
        Text location, note;

        public VisitorMotor Visitor { get; private set; }
        /// <summary>
        /// Becomes true only after the avatar and the residents have finished loading. Update keeps
        /// input blocked and skips room tracking until then.
        /// </summary>
        public bool Ready { get; private set; }
        public int CurrentRoom { get; private set; }
        /// <summary>
        /// Counts residents actually created. Places whose model failed to load are skipped and not
        /// counted.
        /// </summary>
        public int ResidentCount { get; private set; }

        /// <summary>
        /// Runs as a coroutine, so its yields spread the avatar and model loading over several
        /// frames. The order matters: geometry and colliders exist before the visitor is placed,
        /// and the UI exists before Visit(0) writes into it.
        /// </summary>
        IEnumerator Start()
        {
            Application.targetFrameRate = NativeDevice.Mobile ? 30 : 60;
            // With vSync at 0, targetFrameRate governs the frame rate instead of the display
            // refresh.
            QualitySettings.vSyncCount = 0;
            // Stops touches from also being reported as mouse input, so touch and mouse handling
            // do not fire twice.
            Input.simulateMouseWithTouches = false;
            // The linear fog fades geometry between 90 and 230 units. Because the camera clears to
            // the same fog colour, distant objects blend into the background well before the
            // 350-unit far plane.
            RenderSettings.fog = true;
            RenderSettings.fogMode = FogMode.Linear;
            RenderSettings.fogStartDistance = 90f;
            RenderSettings.fogEndDistance = 230f;
            RenderSettings.fogColor = new Color(.58f, .72f, .8f);
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
            RenderSettings.ambientSkyColor = new Color(.62f, .72f, .8f);
            RenderSettings.ambientEquatorColor = new Color(.42f, .48f, .54f);
            RenderSettings.ambientGroundColor = new Color(.24f, .27f, .3f);
            var sun = new GameObject("Studio daylight").AddComponent<Light>();
            sun.type = LightType.Directional; sun.intensity = 1.25f; sun.color = new Color(1, .93f, .83f);
            sun.shadows = NativeDevice.Mobile ? LightShadows.None : LightShadows.Soft;
            sun.transform.rotation = Quaternion.Euler(44f, -38f, 0);
            // Places six warm or cool point lights, one on each side (x = ±11) of each level at
            // heights 4.1, 9.1 and 14.1. Only the middle level (level 1) gets the warmer tint.
            // Parenting them to this object keeps them in its space.
            for (int level = 0; level < 3; level++)
            for (int side = -1; side <= 1; side += 2)
            {
                var fill = new GameObject("Studio fill " + level + " / " + side).AddComponent<Light>();
                fill.transform.SetParent(transform, false);
                fill.transform.localPosition = new Vector3(side * 11, level * 5 + 4.1f, 1f);
                fill.type = LightType.Point; fill.range = 25; fill.intensity = NativeDevice.Mobile ? 1.3f : 2.1f;
            fill.color = level == 1 ? new Color(1f, .88f, .78f) : new Color(.82f, .91f, 1f);
                fill.shadows = LightShadows.None;
            }
            stone = Surface("Warm stone", new Color(.66f, .67f, .64f), .35f);
            dark = Surface("Midnight cladding", new Color(.065f, .105f, .13f), .7f);
            frame = Surface("Brushed metal", new Color(.19f, .27f, .31f), .85f);
            glass = Glass();
            gold = Surface("Studio champagne", new Color(.74f, .55f, .3f), .78f);
            white = Surface("Studio cream", new Color(.82f, .82f, .76f), .55f);
            lightPanel = Surface("Light panels", new Color(.95f, .91f, .76f), .8f);
            screen = Surface("Display ink", new Color(.025f, .06f, .085f), .42f);
            rose = Surface("Upgrade accent", new Color(.55f, .2f, .32f), .55f);
            wood = Surface("Studio wood", new Color(.37f, .23f, .17f), .42f);
            // The emission keyword must be on for _EmissionColor to show, so the light panels and
            // screens glow without needing actual lights.
            lightPanel.EnableKeyword("_EMISSION");
            lightPanel.SetColor("_EmissionColor", new Color(.85f, .7f, .43f) * .95f);
            screen.EnableKeyword("_EMISSION");
            screen.SetColor("_EmissionColor", new Color(.025f, .11f, .16f));

            // Build order does not affect placement, since every part uses fixed positions.
            // SyncTransforms then pushes the new transforms to physics before the
            // CharacterController is created and reset onto the entrance spawn.
            BuildArchitecture();
            BuildLobby();
            BuildUpgrade();
            BuildMorning();
            BuildDirector();
            BuildBroadcast();
            BuildDemoWing();
            Physics.SyncTransforms();

            Visitor = new GameObject("Business visitor").AddComponent<VisitorMotor>();
            // The capsule is 1.8 tall and centred at .9, so its bottom sits at the object's
            // origin. Setting minMoveDistance to 0 keeps very small per-frame moves from being
            // discarded.
            var controller = Visitor.GetComponent<CharacterController>();
            controller.height = 1.8f; controller.center = Vector3.up * .9f; controller.radius = .3f;
            controller.stepOffset = .3f; controller.minMoveDistance = 0;
            // Starts at the plaza spawn with input blocked. Input stays blocked until Ready, and
            // Update then keeps it in sync with the UI state.
            Visitor.SpawnPoint = Spawns[0]; Visitor.SpawnYaw = 0f; Visitor.AllowGuidedWalk = false;
            Visitor.ResetVisitor(); Visitor.InputBlocked = true;
            var camera = new GameObject("Production center camera").AddComponent<Camera>();
            // The MainCamera tag lets lookups such as Camera.main find this camera.
            camera.tag = "MainCamera";
            camera.fieldOfView = NativeDevice.Mobile ? 67 : 62;
            camera.nearClipPlane = .07f;
            camera.farClipPlane = 350;
            camera.clearFlags = CameraClearFlags.SolidColor;
            camera.backgroundColor = RenderSettings.fogColor;
            camera.gameObject.AddComponent<AudioListener>();
            Visitor.View = camera;
            UniverseAtmosphere.Grade(camera, false);
            BuildUI();
            // Waits first for the avatar load and then for the residents. Only after both does it
            // unblock input and call Visit(0), which respawns at the entrance, shows the room 0
            // signs and fills the note with control hints.
            yield return NativeAvatar.Load(Visitor);
            yield return Populate();
            Ready = true;
            Visitor.InputBlocked = false;
            Visit(0);
        }

        /// <summary>
        /// Clones the PilotSurface resource rather than using it directly, so each label and colour
        /// gets its own instance. The clone is recorded for cleanup in OnDestroy.
        /// </summary>
        Material Surface(string label, Color color, float smoothness)
        {
            var material = new Material(Resources.Load<Material>("PilotSurface")) { name = label, color = color };
            material.SetFloat("_Smoothness", smoothness);
            materials.Add(material); return material;
        }
        /// <summary>
        /// Turns a Surface clone into alpha-blended transparency. It sets surface type 1 with
        /// SrcAlpha/OneMinusSrcAlpha blending, turns off depth writes and uses render queue 3000.
        /// The colour's .29 alpha then decides how see-through it is.
        /// </summary>
        Material Glass()
        {
            var material = Surface("Blue architectural glass", new Color(.62f, .82f, .88f, .29f), .93f);
            material.SetFloat("_Surface", 1f); material.SetFloat("_Blend", 0f);
            material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            material.SetInt("_ZWrite", 0); material.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            material.renderQueue = 3000; return material;
        }
        /// <summary>
        /// Position and scale are in this object's local space. Boxes are solid by default. Passing
        /// false removes the collider, which turns the box into decoration the visitor walks
        /// through; Destroy takes effect at the end of the frame.
        /// </summary>
        GameObject Box(string label, Vector3 position, Vector3 scale, Material material, bool solid = true)
        {
            var box = GameObject.CreatePrimitive(PrimitiveType.Cube); box.name = label;
            box.transform.SetParent(transform, false);
            box.transform.localPosition = position;
            box.transform.localScale = scale; box.GetComponent<Renderer>().sharedMaterial = material;
            if (!solid) Destroy(box.GetComponent<Collider>());
            return box;
        }
        /// <summary>
        /// Unlike Box, cylinders default to no collider. A Unity cylinder is 2 units tall at scale
        /// 1, so a y scale of .9 gives 1.8 units of height.
        /// </summary>
        GameObject Cylinder(string label, Vector3 position, Vector3 scale, Material material, bool solid = false)
        {
            var cylinder = GameObject.CreatePrimitive(PrimitiveType.Cylinder); cylinder.name = label;
            cylinder.transform.SetParent(transform, false);
            cylinder.transform.localPosition = position;
            cylinder.transform.localScale = scale; cylinder.GetComponent<Renderer>().sharedMaterial = material;
            if (!solid) Destroy(cylinder.GetComponent<Collider>());
            return cylinder;
        }
        /// <summary>
        /// Builds a world-space TextMesh. The size is turned into characterSize (size*.22) at a
        /// fixed font size of 64, and the text is drawn with the built-in font's own material. With
        /// identity rotation the text reads correctly when viewed looking along +z, which is why
        /// every sign faces the approaching visitor. Each sign is registered with its room so
        /// ApplyRoom can show it.
        /// </summary>
        void Label(string text, Vector3 position, float size, Color color, int room)
        {
            var item = new GameObject("Sign · " + text);
            item.transform.SetParent(transform, false); item.transform.localPosition = position; item.transform.localRotation = Quaternion.identity;
            var label = item.AddComponent<TextMesh>(); label.text = text;
            label.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf"); label.fontSize = 64;
            label.characterSize = size * .22f; label.anchor = TextAnchor.MiddleCenter; label.alignment = TextAlignment.Center;
            label.color = color; item.GetComponent<MeshRenderer>().sharedMaterial = label.font.material;
            signs.Add((item, room));
        }

        /// <summary>
        /// Shell of the main building. The plaza and lobby slabs plus two upper decks are solid and
        /// walkable, while the roof is visual only. Side walls get colliders only on level 0. All
        /// glass, cornices and mullions have no collider.
        /// </summary>
        void BuildArchitecture()
        {
            Box("Permanent plaza support", new Vector3(0, -.27f, -30), new Vector3(74, .55f, 48), stone);
            Box("Permanent lobby support", new Vector3(0, -.27f, 0), new Vector3(48, .55f, 38), stone);
            for (int level = 1; level <= 2; level++)
                Box("Walkable production deck " + level, new Vector3(0, level * 5 - .27f, 0), new Vector3(48, .55f, 38), stone);
            Box("Roof", new Vector3(0, 15.2f, 0), new Vector3(50, .5f, 40), dark, false);
            for (int level = 0; level < 3; level++)
            {
                float y = level * 5;
                // On the ground floor the rear wall is split into two 21-wide halves centred at x
                // = ±14, which covers x ±3.5 to ±24.5. That leaves a 7-wide opening under a
                // non-solid lintel, and this opening is the walkway into the wing behind.
                if (level == 0)
                {
                    for (int side = -1; side <= 1; side += 2)
                        Box("Rear wall around Demo Day passage", new Vector3(side * 14, y + 2.5f, 18.9f), new Vector3(21, 4.9f, .25f), dark);
                    Box("Demo Day passage lintel", new Vector3(0, y + 4.5f, 18.9f), new Vector3(7, 1, .25f), dark, false);
                }
                else
                    Box("Dark stage rear wall", new Vector3(0, y + 2.5f, 18.9f), new Vector3(49, 4.9f, .25f), dark, false);
                Box("West wall", new Vector3(-24, y + 2.5f, 0), new Vector3(.3f, 4.9f, 38), frame, level == 0);
                Box("East wall", new Vector3(24, y + 2.5f, 0), new Vector3(.3f, 4.9f, 38), frame, level == 0);
                for (int side = -1; side <= 1; side += 2)
                {
                    Box("Glass front bay", new Vector3(side * 13, y + 2.5f, -18.9f), new Vector3(21, 4.5f, .09f), glass, false);
                    Box("Side glass", new Vector3(side * 23.9f, y + 2.5f, 0), new Vector3(.08f, 4.5f, 37), glass, false);
                }
                Box("Floor cornice", new Vector3(0, y + 4.9f, -19), new Vector3(50, .22f, .45f), frame, false);
                Box("West room divider", new Vector3(0, y + 2.45f, 8), new Vector3(.16f, 4.6f, 19), glass, false);
                // Places mullions at x = -22, -11, 0, 11 and 22 along the front, and at z = -17,
                // -6, 5 and 16 down the west side.
                for (int x = -22; x <= 22; x += 11)
                    Box("Facade mullion", new Vector3(x, y + 2.5f, -19), new Vector3(.13f, 5, .18f), frame, false);
                for (int z = -17; z <= 16; z += 11)
                    Box("Side mullion", new Vector3(-24, y + 2.5f, z), new Vector3(.15f, 5, .18f), frame, false);
            }
            for (int x = -22; x <= 22; x += 11)
                Box("Roof line", new Vector3(x, 15.52f, 0), new Vector3(.12f, .18f, 38), gold, false);
            Box("Main entrance arch", new Vector3(0, 2.7f, -19), new Vector3(11, .25f, .45f), gold, false);
            Box("Entrance rug", new Vector3(0, .04f, -15), new Vector3(8, .08f, 7), dark, false);
            for (int side = -1; side <= 1; side += 2)
            {
                Box("Entrance canopy", new Vector3(side * 7, 4.45f, -22), new Vector3(7, .22f, 8), dark, false);
                Box("Glass door", new Vector3(side * 3.35f, 2f, -19), new Vector3(3, 4, .07f), glass, false);
                for (int i = 0; i < 4; i++)
                    Box("Promenade light", new Vector3(side * (8 + i * 5), 3f, -33), new Vector3(.16f, 6, .16f), frame, false);
            }
            Box("Facade title", new Vector3(0, 12.7f, -19.25f), new Vector3(17, 2.5f, .22f), dark, false);
            // The facade signs are tagged room 0, so they are visible only while the visitor is on
            // the plaza.
            Label("GARRITO MEDIA", new Vector3(0, 12.75f, -19.42f), 1.1f, new Color(1, .87f, .65f), 0);
            Label("ПРОДЮСЕРСКИЙ ЦЕНТР", new Vector3(0, 11.55f, -19.42f), .31f, Color.white, 0);
        }

        /// <summary>
        /// Ground-floor lobby. The reception desk and the sofas are solid; the tops, tables and
        /// lights are not. Its three signs are tagged room 1.
        /// </summary>
        void BuildLobby()
        {
            Box("Reception desk", new Vector3(0, .7f, 3), new Vector3(11, 1.4f, 2.4f), wood);
            Box("Reception stone top", new Vector3(0, 1.48f, 3), new Vector3(11.4f, .16f, 2.6f), white, false);
            for (int side = -1; side <= 1; side += 2)
                Box("Reception backdrop flank", new Vector3(side * 12, 2.6f, 7), new Vector3(8, 4, .3f), dark, false);
            Label("GARRITO MEDIA", new Vector3(0, 4.35f, 6.78f), .85f, new Color(1, .88f, .69f), 1);
            Label("КРЫЛО DEMO DAY  →", new Vector3(0, 3.75f, 7.1f), .28f, Color.white, 1);
            for (int side = -1; side <= 1; side += 2)
            {
                Box("Lounge sofa", new Vector3(side * 14, .55f, -3), new Vector3(6, 1.1f, 2.2f), rose);
                Box("Lounge back", new Vector3(side * 14, 1.2f, -2), new Vector3(6, 1.5f, .35f), rose);
                Cylinder("Lounge table", new Vector3(side * 14, .55f, -7), new Vector3(1.7f, .5f, 1.7f), gold, false);
                Box("Vertical light", new Vector3(side * 20, 2.5f, 12), new Vector3(.18f, 4, .18f), lightPanel, false);
            }
            Box("Lift display", new Vector3(19, 2.5f, 17.8f), new Vector3(5, 4, .18f), screen, false);
            Label("01  /  02  /  03", new Vector3(19, 2.6f, 17.55f), .37f, new Color(.84f, .9f, 1), 1);
        }

        /// <summary>
        /// West half of level 1 (y = 5). Three solid podiums stand at x = -19, -11 and -3, each
        /// with a studio camera 9 units in front that is aimed back at the host desk area (-11, 7,
        /// 9).
        /// </summary>
        void BuildUpgrade()
        {
            float y = 5;
            Box("Upgrade black stage", new Vector3(-11, y + .13f, 11), new Vector3(21, .25f, 11), dark, false);
            Box("Upgrade video wall", new Vector3(-11, y + 3.1f, 17.5f), new Vector3(16, 3.8f, .24f), screen, false);
            Label("UPGRADE", new Vector3(-11, y + 3.7f, 17.25f), 1.05f, Color.white, 2);
            Label("БИЗНЕС-РЕАЛИТИ  ·  ДЕМО", new Vector3(-11, y + 2.65f, 17.25f), .3f, new Color(1, .67f, .76f), 2);
            Box("Host desk", new Vector3(-11, y + .85f, 7), new Vector3(9, 1.5f, 1.8f), wood);
            Box("Host desk top", new Vector3(-11, y + 1.68f, 7), new Vector3(9.4f, .16f, 2.1f), white, false);
            for (int contestant = 0; contestant < 3; contestant++)
            {
                float x = -19 + contestant * 8;
                Box("Participant podium", new Vector3(x, y + .5f, -1), new Vector3(4, 1, 2.4f), dark);
                Box("Podium rim", new Vector3(x, y + 1.06f, -1), new Vector3(4.3f, .12f, 2.6f), gold, false);
                StudioCamera(new Vector3(x, y, -10), new Vector3(-11, y + 2, 9));
            }
            for (int i = -18; i <= -4; i += 7)
                Box("Upgrade light bar", new Vector3(i, y + 4.4f, 5), new Vector3(2.5f, .12f, .55f), lightPanel, false);
        }

        void BuildMorning()
        {
            float y = 5;
            Box("Morning window scene", new Vector3(11, y + 2.5f, 17.55f), new Vector3(19, 4.6f, .18f), glass, false);
            Label("УТРЕННИЙ ЭФИР", new Vector3(11, y + 4.1f, 17.18f), .75f, new Color(.98f, .88f, .68f), 3);
            Box("Morning sofa", new Vector3(11, y + .5f, 7), new Vector3(9, 1, 2.5f), rose);
            Box("Morning sofa back", new Vector3(11, y + 1.2f, 8), new Vector3(9, 1.5f, .45f), rose);
            Cylinder("Morning coffee table", new Vector3(11, y + .45f, 3), new Vector3(2, .45f, 1.35f), gold, false);
            // Places cameras and softboxes at x = 4, 11 and 18. The cameras are aimed at the sofa
            // 15 units behind them.
            for (int x = 4; x <= 18; x += 7) StudioCamera(new Vector3(x, y, -8), new Vector3(11, y + 1.7f, 7));
            for (int x = 4; x <= 18; x += 7)
                Box("Morning softbox", new Vector3(x, y + 4.2f, 4), new Vector3(2.8f, .2f, .7f), lightPanel, false);
        }

        /// <summary>
        /// West half of level 2 (y = 10). Three control desks sit at x = -18, -11 and -4, each
        /// carrying two monitors offset by ±1.05 on x.
        /// </summary>
        void BuildDirector()
        {
            float y = 10;
            Box("Director window", new Vector3(-11, y + 2.7f, 17.5f), new Vector3(19, 4.2f, .16f), glass, false);
            Label("РЕЖИССЁРСКАЯ", new Vector3(-11, y + 4.15f, 17.22f), .7f, Color.white, 4);
            for (int row = 0; row < 3; row++)
            {
                float x = -18 + row * 7;
                Box("Control desk", new Vector3(x, y + .65f, 4), new Vector3(5.7f, 1.2f, 2), dark);
                for (int display = 0; display < 2; display++)
                {
                    Box("Preview monitor", new Vector3(x + (display - .5f) * 2.1f, y + 1.92f, 5.04f), new Vector3(1.85f, 1.1f, .18f), screen, false);
                    Box("Preview tally", new Vector3(x + (display - .5f) * 2.1f, y + 2.5f, 5), new Vector3(1.85f, .07f, .08f), display == 0 ? rose : lightPanel, false);
                }
            }
            Box("Vision mixer", new Vector3(-11, y + 1.3f, 0), new Vector3(12, .18f, 2), frame, false);
            // There are seven mixer keys from x = -17 to -5. When (button + 1) is divisible by 4
            // the key is rose: -17, -13, -9 and -5. The others (-15, -11, -7) are gold. A negative
            // remainder is never 0, so those three fall through to gold.
            for (int button = -17; button <= -5; button += 2)
                Box("Mixer key", new Vector3(button, y + 1.45f, 0), new Vector3(.8f, .1f, .7f), (button + 1) % 4 == 0 ? rose : gold, false);
        }

        void BuildBroadcast()
        {
            float y = 10;
            Box("Broadcast background", new Vector3(11, y + 2.5f, 17.4f), new Vector3(19, 4.6f, .2f), screen, false);
            Label("ЭФИРНАЯ", new Vector3(11, y + 4.15f, 17.12f), .75f, new Color(.98f, .84f, .65f), 5);
            for (int rack = 0; rack < 4; rack++)
            {
                // Lays the four racks out in a 2×2 grid. rack % 2 picks x 5 or 17, and rack / 2
                // picks z 2 or 10. For example, rack 3 sits at (17, 10). The lowest channel on
                // each rack is the rose one.
                float x = 5 + rack % 2 * 12, z = 2 + rack / 2 * 8;
                Box("Signal rack", new Vector3(x, y + 1.7f, z), new Vector3(3, 3.3f, 1.3f), dark);
                for (int channel = 0; channel < 4; channel++)
                    Box("Signal channel", new Vector3(x, y + .65f + channel * .67f, z - .69f), new Vector3(2.3f, .22f, .05f), channel == 0 ? rose : lightPanel, false);
            }
            Box("Live monitor", new Vector3(11, y + 2.2f, 16.5f), new Vector3(7, 2.9f, .18f), frame, false);
            Box("Live monitor image", new Vector3(11, y + 2.2f, 16.35f), new Vector3(6.4f, 2.3f, .08f), screen, false);
            Label("LIVE  /  DEMO", new Vector3(11, y + 2.2f, 16.2f), .45f, new Color(1, .7f, .72f), 5);
        }

        /// <summary>
        /// Ground-floor wing spanning z 19–65 behind the lobby. Solid glass dividers at x = ±4 form
        /// a central corridor, and the gaps between divider segments are the doorways. West side: z
        /// 23–27 and 38–42. East side: z 25–29, 43–47 and 57–61. Glass separations at z 35 (west)
        /// and z 37 and 53 (east) split the side rooms, matching the z thresholds in Update.
        /// </summary>
        void BuildDemoWing()
        {
            Box("Demo Day permanent floor", new Vector3(0, -.27f, 42), new Vector3(48, .55f, 46), stone);
            Box("Demo Day roof", new Vector3(0, 5.18f, 42), new Vector3(49, .35f, 47), dark, false);
            Box("Demo Day rear wall", new Vector3(0, 2.5f, 65), new Vector3(48, 5, .28f), dark);
            for (int side = -1; side <= 1; side += 2)
            {
                Box("Demo Day glass outer wall", new Vector3(side * 24, 2.5f, 42), new Vector3(.22f, 5, 46), glass);
                for (int z = 24; z <= 62; z += 8)
                    Box("Demo Day ceiling strip", new Vector3(side * 13, 5.04f, z), new Vector3(6, .05f, .25f), lightPanel, false);
            }
            WingDivider(-4, 19, 23);
            WingDivider(-4, 27, 38);
            WingDivider(-4, 42, 65);
            WingDivider(4, 19, 25);
            WingDivider(4, 29, 43);
            WingDivider(4, 47, 57);
            WingDivider(4, 61, 65);
            Box("Screening / pitch separation", new Vector3(-14, 2.5f, 35), new Vector3(20, 5, .2f), glass);
            Box("Investor / prep separation", new Vector3(14, 2.5f, 37), new Vector3(20, 5, .2f), glass);
            Box("Prep / jury separation", new Vector3(14, 2.5f, 53), new Vector3(20, 5, .2f), glass);
            for (int z = 24; z <= 60; z += 9)
            {
                Box("Demo Day corridor line", new Vector3(0, .015f, z), new Vector3(4, .04f, 1.5f), gold, false);
                Box("Demo Day corridor light", new Vector3(0, 4.98f, z), new Vector3(5, .08f, .24f), lightPanel, false);
            }
            for (int z = 28; z <= 58; z += 15)
            {
                var fill = new GameObject("Demo Day fill " + z).AddComponent<Light>();
                fill.transform.SetParent(transform, false); fill.transform.localPosition = new Vector3(0, 4.1f, z);
                fill.type = LightType.Point; fill.range = 24; fill.intensity = NativeDevice.Mobile ? 1.15f : 1.8f;
                fill.color = new Color(.95f, .88f, .76f); fill.shadows = LightShadows.None;
            }
            Label("ЗАЛ ПРОСМОТРА", new Vector3(-14, 3.8f, 34.6f), .62f, Color.white, 6);
            Box("Screening display frame", new Vector3(-14, 2.35f, 34.55f), new Vector3(10, 2.75f, .2f), frame, false);
            Box("Screening display", new Vector3(-14, 2.35f, 34.38f), new Vector3(9.5f, 2.35f, .08f), screen, false);
            Label("UPGRADE  /  ВИДЕО", new Vector3(-14, 2.35f, 34.27f), .4f, new Color(.9f, .78f, .6f), 6);
            // Six screening sofas in two rows (z 24 and 29) at x = -19, -14 and -9.
            for (int z = 24; z <= 29; z += 5)
                for (int x = -19; x <= -9; x += 5)
                    Box("Screening sofa", new Vector3(x, .45f, z), new Vector3(2.3f, .9f, 1.8f), rose);
            Label("DEMO DAY", new Vector3(-14, 3.8f, 64.55f), .98f, new Color(1, .87f, .67f), 7);
            Label("ПИТЧИНГИ  /  ИНВЕСТОРЫ", new Vector3(-14, 2.95f, 64.5f), .33f, Color.white, 7);
            Box("Pitch stage", new Vector3(-14, .25f, 61), new Vector3(19, .5f, 6), dark);
            Box("Pitch screen", new Vector3(-14, 2.8f, 64.4f), new Vector3(13, 2.6f, .15f), screen, false);
            Box("Pitch lectern", new Vector3(-14, 1.03f, 58.8f), new Vector3(2.3f, 1.55f, 1.25f), wood);
            // Twelve seats in a 3-wide grid. seat % 3 gives x -20, -14 or -8, and seat / 3 gives
            // rows at z 40, 44.1, 48.2 and 52.3. For example, seat 7 is at (-14, 48.2).
            for (int seat = 0; seat < 12; seat++)
            {
                float x = -20 + seat % 3 * 6, z = 40f + seat / 3 * 4.1f;
                Box("Pitch audience seat", new Vector3(x, .42f, z), new Vector3(1.4f, .75f, 1.4f), rose);
                Box("Pitch audience back", new Vector3(x, 1.04f, z + .58f), new Vector3(1.4f, .75f, .2f), rose);
            }
            StudioCamera(new Vector3(-21, 0, 57), new Vector3(-14, 2, 62));
            StudioCamera(new Vector3(-7, 0, 57), new Vector3(-14, 2, 62));
            Label("ХОЛЛ ИНВЕСТОРОВ", new Vector3(14, 3.75f, 36.5f), .58f, new Color(.98f, .86f, .67f), 8);
            // Four networking tables at x 9 or 19 and z 25 or 32, each with a solid chair 2 units
            // to either side.
            for (int x = 9; x <= 19; x += 10)
                for (int z = 25; z <= 32; z += 7)
                {
                    Cylinder("Networking table", new Vector3(x, .75f, z), new Vector3(1.5f, .12f, 1.5f), wood, false);
                    Box("Networking chair", new Vector3(x - 2, .38f, z), new Vector3(.8f, .75f, .8f), rose);
                    Box("Networking chair", new Vector3(x + 2, .38f, z), new Vector3(.8f, .75f, .8f), rose);
                }
            Label("КОМНАТА УЧАСТНИКОВ", new Vector3(14, 3.8f, 52.5f), .58f, Color.white, 9);
            for (int x = 9; x <= 19; x += 10)
            {
                Box("Preparation desk", new Vector3(x, .7f, 48), new Vector3(3, 1.25f, 1.5f), wood);
                Box("Preparation mirror", new Vector3(x, 2.4f, 52.45f), new Vector3(2.6f, 2, .13f), glass, false);
            }
            Label("КОМНАТА ЖЮРИ", new Vector3(14, 3.8f, 64.5f), .65f, new Color(1, .79f, .79f), 10);
            Box("Jury conference desk", new Vector3(14, .76f, 59), new Vector3(10, 1.4f, 2.3f), wood);
            for (int x = 9; x <= 19; x += 5)
                Box("Jury chair", new Vector3(x, .4f, 56), new Vector3(1, .75f, 1), rose);
            Label("ГОЛОСОВАНИЕ  ·  МАКЕТ", new Vector3(14, 2.7f, 64.5f), .33f, Color.white, 10);
        }
        /// <summary>
        /// Creates one solid glass wall segment on x that runs from start to end along z. For
        /// example, (-4, 19, 23) is centred at z 21 and is 4 units long.
        /// </summary>
        void WingDivider(float x, float start, float end)
        {
            Box("Demo Day divider", new Vector3(x, 2.5f, (start + end) * .5f), new Vector3(.18f, 5, end - start), glass);
        }
        /// <summary>
        /// Builds a decorative camera with no colliders. A 1.8-tall column sits at the given point,
        /// with three legs 120° apart at radius .37. The body is rotated so its forward axis points
        /// at focus, and the lens is then pushed .52 along that forward axis with the tally light
        /// on top.
        /// </summary>
        void StudioCamera(Vector3 at, Vector3 focus)
        {
            Cylinder("Studio tripod", at + Vector3.up * .9f, new Vector3(.08f, .9f, .08f), frame, false);
            for (int leg = 0; leg < 3; leg++)
            {
                float angle = leg * Mathf.PI * 2 / 3;
                Box("Tripod leg", at + new Vector3(Mathf.Sin(angle) * .37f, .32f, Mathf.Cos(angle) * .37f), new Vector3(.07f, .8f, .07f), frame, false);
            }
            var cameraBody = Box("Studio camera", at + Vector3.up * 1.85f, new Vector3(.55f, .42f, .85f), dark, false);
            cameraBody.transform.rotation = Quaternion.LookRotation((focus - cameraBody.transform.position).normalized);
            Cylinder("Lens", cameraBody.transform.position + cameraBody.transform.forward * .52f, new Vector3(.19f, .2f, .19f), frame, false);
            Box("Tally light", cameraBody.transform.position + Vector3.up * .27f, new Vector3(.26f, .09f, .12f), rose, false);
        }
        /// <summary>
        /// First loads every model listed by NativeAvatar.Models, waiting on each request. It then
        /// creates one resident per place, cycling through the models with n % models.Length, and
        /// yields a frame after each resident so creation is spread out.
        /// </summary>
        IEnumerator Populate()
        {
            var models = new GameObject[NativeAvatar.Models.Length];
            for (int i = 0; i < models.Length; i++)
            {
                ResourceRequest request = Resources.LoadAsync<GameObject>("World/" + NativeAvatar.Models[i]);
                yield return request;
                models[i] = request.asset as GameObject;
            }
            // Each pair gives the two points a resident moves between. Heights of .06 (plus 5 or
            // 10 per level) sit just above the floors; .56 sits on the pitch stage, whose top is
            // at .5. Pairs with equal points describe residents who stay in place.
            var places = new[]
            {
                (new Vector3(-9,.06f,-10), new Vector3(-18,.06f,-10)), (new Vector3(9,.06f,-9), new Vector3(18,.06f,-9)),
                (new Vector3(-18,5.06f,1), new Vector3(-4,5.06f,1)), (new Vector3(4,5.06f,1), new Vector3(18,5.06f,1)),
                (new Vector3(-9,5.06f,9), new Vector3(-9,5.06f,9)), (new Vector3(11,5.06f,5.2f), new Vector3(11,5.06f,5.2f)),
                (new Vector3(-12,10.06f,2), new Vector3(-12,10.06f,2)), (new Vector3(11,10.06f,2), new Vector3(11,10.06f,2)),
                (new Vector3(0,.06f,25), new Vector3(0,.06f,50)), (new Vector3(11,.06f,29), new Vector3(17,.06f,29)),
                (new Vector3(-14,.56f,60.2f), new Vector3(-14,.56f,60.2f)), (new Vector3(14,.06f,42), new Vector3(14,.06f,42)),
                (new Vector3(14,.06f,61), new Vector3(14,.06f,61))
            };
            for (int n = 0; n < places.Length; n++)
            {
                var model = models[n % models.Length];
                // A model that failed to load leaves a null entry. The place is skipped and
                // ResidentCount is not incremented.
                if (!model) continue;
                var resident = new GameObject("Media resident " + (n + 1));
                resident.transform.SetParent(transform, false);
                var body = PilotWorld.CreateHuman(model, resident.transform, "Studio colleague", NativeAvatar.Models[n % models.Length]);
                var motion = resident.AddComponent<PromenadeResident>();
                motion.Body = body.transform; motion.Walk = body.GetComponent<WalkAnimation>();
                motion.Viewer = Visitor.transform; motion.A = places[n].Item1; motion.B = places[n].Item2;
                // Progress n*.17 gives each resident a different starting offset so they do not
                // move in step.
                motion.Progress = n * .17f;
                // A resident whose A equals B does not travel, so its body is turned 180° to face
                // -z, toward where visitors arrive.
                if (motion.A == motion.B) body.transform.rotation = Quaternion.Euler(0, 180, 0);
                ResidentCount++;
                yield return null;
            }
        }

        /// <summary>
        /// Builds the overlay. A title panel top-left holds the location text, the top-right
        /// buttons open the directory or leave to the universe scene, a scrolling room list sits
        /// below them and a note panel is at the bottom-left. Sizes shrink on mobile.
        /// </summary>
        void BuildUI()
        {
            var content = NativeUI.Content(NativeUI.Canvas(transform));
            var title = NativeUI.Panel(content, new Vector2(18, -15), new Vector2(NativeDevice.Mobile ? 410 : 510, 86), new Vector2(0, 1));
            NativeUI.Text(title, "ПЛАНЕТА ПРЕДПРИНИМАТЕЛЬСТВА", new Vector2(14, -8), new Vector2(480, 30), NativeDevice.Mobile ? 19 : 22);
            location = NativeUI.Text(title, "Медиацентр", new Vector2(14, -45), new Vector2(470, 28), 16);
            var top = NativeUI.Panel(content, new Vector2(-18, -15), new Vector2(330, 62), new Vector2(1, 1));
            NativeUI.Button(top, "Помещения", new Vector2(6, -7), new Vector2(151, 48), ToggleDirectory);
            NativeUI.Button(top, "В космос", new Vector2(165, -7), new Vector2(158, 48), () => NativeNavigation.Go("Universe"));
            var list = NativeUI.ScrollPanel(content, new Vector2(-18, -90), new Vector2(NativeDevice.Mobile ? 330 : 365, NativeDevice.Mobile ? 390 : 560), 660, new Vector2(1, 1));
            // The directory is the parent of the list content, so showing or hiding it covers the
            // whole scroll panel.
            directory = list.parent.gameObject;
            for (int room = 0; room < Rooms.Length; room++)
            {
                // Copies the loop variable so each button's lambda keeps its own room number
                // instead of sharing the final value. Buttons are 56 apart and labelled like "01
                // Вход"; the last of the 11 buttons starts at -568, inside the 660 content height.
                int index = room;
                NativeUI.Button(list, (room + 1).ToString("00") + "  " + Rooms[room], new Vector2(8, -8 - room * 56), new Vector2(NativeDevice.Mobile ? 314 : 349, 50), () => Visit(index));
            }
            directory.SetActive(false);
            var bottom = NativeUI.Panel(content, new Vector2(18, 18), new Vector2(NativeDevice.Mobile ? 680 : 860, 72), new Vector2(0, 0));
            note = NativeUI.Text(bottom, "", new Vector2(14, -9), new Vector2(NativeDevice.Mobile ? 645 : 830, 55), 15);
        }
        void ToggleDirectory() { if (directory) directory.SetActive(!directory.activeSelf); }

        public void Visit(int index)
        {
            // Does nothing before the visitor exists or for an index outside Rooms, so a stray UI
            // call cannot index Spawns out of range.
            if (!Visitor || index < 0 || index >= Rooms.Length) return;
            // Looks slightly downward (pitch -9) on the plaza and slightly upward (pitch 8) in all
            // other rooms. It then resets the visitor onto the new spawn and updates the room
            // state.
            Visitor.SpawnPoint = Spawns[index]; Visitor.SpawnYaw = 0; Visitor.SpawnPitch = index == 0 ? -9 : 8;
            Visitor.ResetVisitor(); ApplyRoom(index);
        }
        /// <summary>
        /// Records the room, shows only that room's signs, closes the directory and rewrites the
        /// location and note texts. Rooms 0 and 1 have no note of their own and fall through to the
        /// control hints in the last branch.
        /// </summary>
        void ApplyRoom(int index)
        {
            CurrentRoom = index;
            foreach (var marker in signs) marker.item.SetActive(marker.room == index);
            if (directory) directory.SetActive(false);
            if (location) location.text = "Продюсерский медиацентр  ·  " + Rooms[index];
            if (note) note.text = index == 10 ? "Комната жюри — макет голосования. Настоящие голоса здесь не принимаются." :
                index == 9 ? "Комната участников — подготовка и будущая настройка персонального аватара." :
                index == 8 ? "Холл инвесторов — пространство встреч перед питчингами." :
                index == 7 ? "Demo Day — сцена и 12 мест для питчингов. Зал соединён с лобби пешим маршрутом." :
                index == 6 ? "Видеоархив — на веб-сайте доступны ролики Upgrade. В приложении экран пока демонстрационный." :
                index == 5 ? "Эфирная — имитация трансляции без реального вещания." :
                index == 4 ? "Режиссёрская — пульты, камеры и мониторинг кадров." :
                index == 3 ? "Утреннее шоу — павильон для будущих программ." :
                index == 2 ? "Upgrade — демонстрационная съёмка. Реальных выпусков и голосования здесь пока нет." :
                "WASD / стрелки — идти · Shift — быстрее · ПКМ / справа — обзор · Помещения — этажи";
        }
        void Update()
        {
            if (!Visitor) return;
            // Escape toggles the room directory and F11 switches between windowed and full-screen
            // window modes.
            if (Input.GetKeyDown(KeyCode.Escape) && directory) ToggleDirectory();
            if (Input.GetKeyDown(KeyCode.F11)) Screen.fullScreenMode = Screen.fullScreen ? FullScreenMode.Windowed : FullScreenMode.FullScreenWindow;
            // Recomputed every frame, so input stays blocked while loading, while the directory is
            // open, or while either external flag is set. It unblocks as soon as none of these
            // apply.
            Visitor.InputBlocked = !Ready || (directory && directory.activeSelf) || NativeNavigation.Busy || NativeAccount.Open;
            // Room tracking works only on the ground floor (y below 4.5). On the upper decks the
            // room stays whatever Visit last set.
            if (!Ready || Visitor.transform.position.y >= 4.5f) return;
            var position = Visitor.transform.position;
            // Maps position to a room in this order. z < -19 is the plaza (0). Next, z < 19 or the
            // corridor |x| < 4 is the lobby (1). On the west side (x < 0), z < 35 is 6, otherwise
            // 7. On the east side, z < 37 is 8, z < 53 is 9, otherwise 10. For example, (14, 0.3,
            // 45) passes the first three tests, is east, and is not below 37 but is below 53, so
            // it maps to 9.
            int room = position.z < -19f ? 0 :
                position.z < 19f || Mathf.Abs(position.x) < 4f ? 1 :
                position.x < 0f ? position.z < 35f ? 6 : 7 :
                position.z < 37f ? 8 : position.z < 53f ? 9 : 10;
            // Only a change of room calls ApplyRoom, so the signs and texts are not rewritten
            // every frame. Walking into a new room also closes the directory.
            if (room != CurrentRoom) ApplyRoom(room);
        }
        /// <summary>
        /// Destroys every material created by Surface, because instances made with new Material are
        /// not released with the scene objects.
        /// </summary>
        void OnDestroy() { foreach (var material in materials) if (material) Destroy(material); }
    }
}
