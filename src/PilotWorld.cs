using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Garrito.Universe
{
    /// <summary>
    /// Root of the Waterfront scene: the promenade, the visitor and the hotel lobby zone, read by
    /// DesktopHud and PilotHud. Also creates the walking residents every native scene uses.
    /// </summary>
    public sealed class PilotWorld : MonoBehaviour
    {
        public bool Ready { get; private set; }
        public string Status { get; private set; }
        public VisitorMotor Visitor { get; private set; }
        public WorldZone Lobby { get; private set; }
        /// <summary>
        /// Every material made by Surface is tracked here so OnDestroy can free the runtime copies.
        /// </summary>
        readonly List<Material> materials = new List<Material>();
        Material deck, stone;

        /// <summary>
        /// A coroutine, so the hero and residents load over several frames. Status tells what is
        /// loading, and the HUD keeps input blocked until Ready.
        /// </summary>
        IEnumerator Start()
        {
            Status = "Строим набережную…";
            // Touch is kept from also raising mouse events, so a touch is not handled twice.
            Input.simulateMouseWithTouches = false;
            RenderSettings.fog = true; RenderSettings.fogMode = FogMode.Linear;
            RenderSettings.fogStartDistance = 80f; RenderSettings.fogEndDistance = 240f;
            RenderSettings.fogColor = new Color(.66f, .8f, .88f);
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
            RenderSettings.ambientSkyColor = new Color(.78f, .87f, .93f);
            RenderSettings.ambientEquatorColor = new Color(.6f, .66f, .7f);
            RenderSettings.ambientGroundColor = new Color(.4f, .42f, .42f);
            var sun = new GameObject("Waterfront daylight").AddComponent<Light>();
            sun.type = LightType.Directional; sun.intensity = 1.3f; sun.color = new Color(1, .93f, .8f);
            sun.shadows = NativeDevice.Mobile ? LightShadows.None : LightShadows.Soft;
            sun.transform.rotation = Quaternion.Euler(40f, -30f, 0);
            deck = Surface("Promenade boards", new Color(.62f, .5f, .38f), .3f);
            stone = Surface("Lobby marble", new Color(.86f, .84f, .78f), .7f);

            // The two floors meet at z = 84: the promenade runs from 140 down to 84 and the lobby
            // from 84 down to 30, both with their tops at y = 0.
            Box("Promenade deck", new Vector3(0, -.25f, 112), new Vector3(80, .5f, 56), deck);
            Box("Aurelia lobby floor", new Vector3(0, -.25f, 57), new Vector3(36, .5f, 54), stone);
            // Colliders are created within this one frame; syncing lets the visitor spawn on them.
            Physics.SyncTransforms();

            // The lobby loads when the visitor comes below z 96 and unloads above 104; the band
            // between keeps a visitor standing near the door from loading and unloading in turn.
            Lobby = new GameObject("Aurelia lobby").AddComponent<WorldZone>();
            Lobby.transform.SetParent(transform, false); Lobby.transform.localPosition = new Vector3(0, 0, 57);
            Lobby.Resource = "World/aurelia-lobby"; Lobby.EnterZ = 96; Lobby.LeaveZ = 104;

            Visitor = new GameObject("Waterfront visitor").AddComponent<VisitorMotor>();
            var controller = Visitor.GetComponent<CharacterController>();
            controller.height = 1.8f; controller.center = Vector3.up * .9f; controller.radius = .3f;
            controller.stepOffset = .3f; controller.minMoveDistance = 0;
            // The motor's own spawn (0, 0.15, 124) facing 180 and its guided walk describe this
            // promenade, so they are kept.
            Visitor.ResetVisitor(); Visitor.InputBlocked = true;
            Lobby.Visitor = Visitor.transform;
            var camera = new GameObject("Waterfront camera").AddComponent<Camera>();
            camera.tag = "MainCamera"; camera.fieldOfView = NativeDevice.Mobile ? 66 : 60;
            camera.nearClipPlane = .07f; camera.farClipPlane = 320;
            camera.clearFlags = CameraClearFlags.SolidColor; camera.backgroundColor = RenderSettings.fogColor;
            camera.gameObject.AddComponent<AudioListener>();
            camera.gameObject.AddComponent<NativeCoastalLighting>();
            Visitor.View = camera;

            Status = "Загружаем героя…";
            yield return NativeAvatar.Load(Visitor);
            Status = "Приглашаем жителей…";
            yield return Populate();
            Status = "Набережная готова";
            Ready = true;
        }

        /// <summary>
        /// Each call clones the shared PilotSurface asset, so colour changes never touch the asset.
        /// </summary>
        Material Surface(string label, Color color, float smoothness)
        {
            var material = new Material(Resources.Load<Material>("PilotSurface")) { name = label, color = color };
            material.SetFloat("_Smoothness", smoothness);
            materials.Add(material); return material;
        }

        void Box(string label, Vector3 position, Vector3 scale, Material material)
        {
            var box = GameObject.CreatePrimitive(PrimitiveType.Cube); box.name = label;
            box.transform.SetParent(transform, false);
            box.transform.localPosition = position; box.transform.localScale = scale;
            box.GetComponent<Renderer>().sharedMaterial = material;
        }

        IEnumerator Populate()
        {
            // A resident whose model does not load is skipped.
            var routes = new[]
            {
                (new Vector3(-12, 0, 132), new Vector3(-12, 0, 92)), (new Vector3(14, 0, 96), new Vector3(14, 0, 130)),
                (new Vector3(-30, 0, 110), new Vector3(30, 0, 110)), (new Vector3(6, 0, 70), new Vector3(6, 0, 70))
            };
            for (int n = 0; n < routes.Length; n++)
            {
                var id = NativeAvatar.Models[(n + 1) % NativeAvatar.Models.Length];
                var request = Resources.LoadAsync<GameObject>("World/" + id);
                yield return request;
                if (!(request.asset is GameObject model)) continue;
                var resident = new GameObject("Promenade resident " + (n + 1));
                resident.transform.SetParent(transform, false);
                var body = CreateHuman(model, resident.transform, "Resident · " + id, id);
                var motion = resident.AddComponent<PromenadeResident>();
                motion.Body = body.transform; motion.Walk = body.GetComponent<WalkAnimation>();
                motion.Viewer = Visitor.transform; motion.A = routes[n].Item1; motion.B = routes[n].Item2;
                motion.Progress = n * .23f;
            }
        }

        /// <summary>
        /// Instantiates a resident model under parent with a set-up WalkAnimation on its root. The
        /// walk clip is the one imported with the model, at the same Resources path as its prefab
        /// ("World/" + id); without one the body simply keeps its pose.
        /// </summary>
        public static GameObject CreateHuman(GameObject prefab, Transform parent, string name, string id)
        {
            var human = Instantiate(prefab, parent, false);
            human.name = name;
            human.AddComponent<WalkAnimation>().Setup(Resources.Load<AnimationClip>("World/" + id));
            return human;
        }

        void OnDestroy() { foreach (var material in materials) if (material) Destroy(material); }
    }
}
