/*
 * Picks one of the bundled resident prefabs for the player from a server identity, spawns it under
 * the visitor, lowers it onto the ground and then restyles it. Apply stores the chosen model, an
 * expiry time and a sanitized appearance in static fields. Load reads Selected and then that
 * appearance, so Apply has to run before Load for any styling to show, and an expired session
 * falls back to "mark" with no styling. NativeAvatarStyle recolours textures on the GPU from
 * per-vertex masks and builds accessories from primitives. It keeps every object it creates so
 * that OnDestroy can put back the original materials and free them all.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Garrito.Universe
{
    public static class NativeAvatar
    {
        /// <summary>
        /// The ids double as resource paths under "World/" and line up by index with Names.
        /// </summary>
        public static readonly string[] Models = {"mark", "mira", "kai", "sonya", "nika", "viktor"};
        static readonly string[] Names = {"Марк", "Мира", "Кай", "Соня", "Ника", "Виктор"};
        /// <summary>
        /// Shared static session state: expires is compared with Time.realtimeSinceStartupAsDouble,
        /// and Clear puts all three fields back to their defaults.
        /// </summary>
        static string selected = "mark"; static double expires; static Avatar appearance;
        /// <summary>
        /// Reading this can reset the state. Once realtime reaches expires it returns "mark" and
        /// drops the appearance, and while expires is 0 every read clears again.
        /// </summary>
        public static string Selected { get { if (Time.realtimeSinceStartupAsDouble >= expires) Clear(); return selected; } }
        public static bool Supported(string id) => Array.IndexOf(Models, id) >= 0;
        public static void Clear() { selected = "mark"; expires = 0; appearance = null; }
        [Serializable] public class Identity { public Avatar avatar; }
        [Serializable] public class Avatar {
            public string model, styling, hair, hairColor, outfit, color, accessory;
            public bool styledHair, styledOutfit;
        }
        /// <summary>
        /// A null identity, a null avatar or an unknown model leaves "mark" selected. In the null
        /// cases appearance becomes null, so no styling is attached.
        /// </summary>
        internal static void Apply(Identity identity, double sessionExpires) {
            selected = Supported(identity?.avatar?.model) ? identity.avatar.model : "mark";
            expires = sessionExpires; appearance = NativeAvatarStyle.Sanitize(identity?.avatar);
        }
        /// <summary>
        /// Works from the identity passed in rather than the stored state; for example "kai" is at
        /// index 2, which selects the display name Names[2].
        /// </summary>
        public static string Description(Identity identity) {
            var model = identity?.avatar?.model; var index = Array.IndexOf(Models, model);
            return index >= 0 ? "Герой: " + Names[index] + " · образ применится при входе в город"
                              : "Герой Unity: Марк · выбери 3D-героя в веб-профиле";
        }
        // The browser can choose among bundled residents, but never imports a model.
        public static IEnumerator Load(VisitorMotor visitor) {
            // Selected is read once here, so if it expired, appearance was cleared too and Attach
            // at the end gets null.
            var id = Selected; var request = Resources.LoadAsync<GameObject>("World/" + id); yield return request;
            var prefab = request.asset as GameObject;
            // Falls back to "mark" only once; if that prefab is also missing, loading stops with
            // an exception.
            if (!prefab && id != "mark") { id = "mark"; request = Resources.LoadAsync<GameObject>("World/mark"); yield return request; prefab = request.asset as GameObject; }
            if (!prefab) throw new InvalidOperationException("Bundled resident missing");
            var body = PilotWorld.CreateHuman(prefab, visitor.transform, "Player avatar · " + id, id);
            body.AddComponent<NativeAvatarBody>().ModelId = id;
            visitor.Body = body.transform; visitor.Walk = body.GetComponent<WalkAnimation>();
            // AlwaysAnimate plus the one-frame yield let the animators pose the body before the
            // meshes are baked, even when it is off camera.
            foreach (var animator in body.GetComponentsInChildren<Animator>()) animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            yield return null;
            // Takes the lowest world-space vertex height over every posed skinned mesh.
            var buffer = new Mesh(); var bottom = Mathf.Infinity;
            foreach (var skin in body.GetComponentsInChildren<SkinnedMeshRenderer>()) { skin.BakeMesh(buffer, true); foreach (var v in buffer.vertices) bottom = Mathf.Min(bottom, skin.transform.TransformPoint(v).y); }
            UnityEngine.Object.Destroy(buffer); var feet = bottom - visitor.transform.position.y;
            // feet is the gap between that lowest point and the visitor root. For example, a
            // bottom 0.12 above the root moves the body down 0.12. Gaps of 0.5 or more, or no
            // skinned meshes at all (bottom stays infinite), leave it where it is.
            if (!float.IsInfinity(bottom) && Mathf.Abs(feet) < 0.5f) body.transform.position -= Vector3.up * feet;
            // Culling goes back to normal once the measurement is done.
            foreach (var animator in body.GetComponentsInChildren<Animator>()) animator.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
            NativeAvatarStyle.Attach(body, appearance);
        }
    }
    /// <summary>
    /// A marker that Dye reads to pick the model-specific mask adjustments.
    /// </summary>
    public sealed class NativeAvatarBody : MonoBehaviour { public string ModelId; }
    public sealed class NativeAvatarStyle : MonoBehaviour
    {
        /// <summary>
        /// owned holds every Unity object this component creates, so OnDestroy can free them.
        /// restore holds the material resets, and rebake holds closures that redraw the dyed
        /// textures.
        /// </summary>
        readonly List<UnityEngine.Object> owned = new();
        readonly List<Action> restore = new List<Action>();
        readonly List<Action> rebake = new List<Action>();
        T Own<T>(T obj) where T : UnityEngine.Object { owned.Add(obj); return obj; }
        /// <summary>
        /// Keeps value only when it is one of the options. For example, Pick("teal", "lilac",
        /// "lilac", "mint") gives "lilac".
        /// </summary>
        static string Pick(string value, string fallback, params string[] options) { return Array.IndexOf(options, value) < 0 ? fallback : value; }
        /// <summary>
        /// Builds a new object and leaves the input untouched. Both styled flags can only be true
        /// when styling is exactly "salon-v1", and a null input gives null.
        /// </summary>
        public static NativeAvatar.Avatar Sanitize(NativeAvatar.Avatar a) {
            if (a == null) return null;
            // Never pass server color strings into Object.name or material
            // setup. Unknown or hostile tokens become the demo defaults.
            return new NativeAvatar.Avatar { model = NativeAvatar.Supported(a.model) ? a.model : "mark",
                styling = a.styling == "salon-v1" ? "salon-v1" : null, styledHair = a.styling == "salon-v1" && a.styledHair,
                styledOutfit = a.styling == "salon-v1" && a.styledOutfit,
                hair = Pick(a.hair, "wave", "short", "wave", "bun"), hairColor = Pick(a.hairColor, "ink", "ink", "chestnut", "silver", "rose"),
                outfit = Pick(a.outfit, "explorer", "explorer", "varsity", "voyager"), color = Pick(a.color, "lilac", "lilac", "mint", "coral", "night"),
                accessory = Pick(a.accessory, "none", "none", "headphones", "pack") };
        }
        /// <summary>
        /// Sanitizing again changes nothing for data that is already clean. Accessories are added
        /// whether or not anything is dyed, but the bun also needs styledHair.
        /// </summary>
        public static void Attach(GameObject body, NativeAvatar.Avatar value) {
            var a = Sanitize(value); if (a == null) return;
            var salon = body.AddComponent<NativeAvatarStyle>();
            // The GLB already contains character textures. Hair/outfit colour
            // is an explicit identity cloth dye: hair keeps its browser choice
            // independently from personal clothing and accessories.
            if (a.styledHair || a.styledOutfit) foreach (var skin in body.GetComponentsInChildren<SkinnedMeshRenderer>()) salon.Dye(skin, a);
            salon.Accessories(a);
        }

        /// <summary>
        /// Any value not listed, "lilac" included, falls through to the last hex string. The
        /// TryParse result is ignored.
        /// </summary>
        public static Color ColorFor(string value) { Color c; ColorUtility.TryParseHtmlString(value == "mint" ? "#68b9ad" : value == "coral" ? "#d88179" : value == "night" ? "#435c82" :
                                              value == "chestnut" ? "#644031" : value == "silver" ? "#c8cbd7" : value == "rose" ? "#a86687" :
                                              value == "ink" ? "#242333" : "#a99bd7", out c); return c; }
        /// <summary>
        /// If parsing fails, c keeps its default value.
        /// </summary>
        static Color Hex(string hex) { ColorUtility.TryParseHtmlString(hex, out var c); return c; }

        // R = personal fabric, G = outfit accent, B = hairline.
        public static Color[] Masks (Mesh mesh, Transform[] bones, string outfit) {
            // If the bone weights do not match the vertex count, every vertex gets an all-zero
            // mask (alpha 0 too). t and side are a vertex's height and x position normalized from
            // 0 to 1 over the mesh bounds.
            var vertices = mesh.vertices; var weights = mesh.boneWeights; var colors = new Color[vertices.Length];
            if (weights.Length != vertices.Length) return colors;
            var minY = vertices.Min(v => v.y); var maxY = vertices.Max(v => v.y);
            var minX = vertices.Min(v => v.x); var maxX = vertices.Max(v => v.x);
            for (int i = 0; i < vertices.Length; ++i) {
                // Picks the dominant bone. A tie keeps the earlier slot, because only a strictly
                // greater weight replaces it.
                var w = weights[i]; int index = w.boneIndex0; float best = w.weight0;
                if (w.weight1 > best) { best = w.weight1; index = w.boneIndex1; }
                if (w.weight2 > best) { best = w.weight2; index = w.boneIndex2; }
                if (w.weight3 > best) { index = w.boneIndex3; }
                // An index out of range or a missing bone gives an empty name. That matches no
                // bone group, so the vertex gets no fabric, accent or hair.
                var bone = index >= 0 && index < bones.Length && bones[index] ? bones[index].name : "";
                float t = Mathf.InverseLerp(minY, maxY, vertices[i].y); float side = Mathf.InverseLerp(minX, maxX, vertices[i].x);
                // Matching is case-insensitive substring search, so "LeftHand" counts as "Hand"
                // and "RightUpLeg" counts as "Leg".
                bool face = Has(bone, "Head", "neck", "Hand", "Finger", "Thumb", "Eye", "Jaw");
                bool core = Has(bone, "Hips", "Spine", "Shoulder");
                bool torso = core && t > .28f && t < .84f;
                bool arm = Has(bone, "Arm", "ForeArm") && t > .46f && t < .82f;
                bool leg = Has(bone, "UpLeg", "Leg") && t > .05f && t < .62f;
                bool fabric = !face && (torso || arm || leg);
                // Accent appears only on fabric over core bones. Varsity gives two thin stripes
                // near 30% and 70% of the width, between heights 0.42 and 0.76. Voyager marks
                // everything above 0.72, and any other outfit gets a band from 0.34 to 0.39.
                bool detail = fabric && core && (outfit == "varsity" ? t > .42f && t < .76f && (Mathf.Abs(side - .30f) < .035f || Mathf.Abs(side - .70f) < .035f)
                                                     : outfit == "voyager" ? t > .72f : t > .34f && t < .39f);
                // Blue marks the hairline: Head vertices in the top 4.5% of the height, or above
                // 84% and behind z -0.015. Alpha is always 1.
                colors[i] = new Color(fabric ? 1 : 0, detail ? 1 : 0, bone == "Head" && (t > .955f || (t > .84f && vertices[i].z < -.015f)) ? 1 : 0, 1);
            }
            return colors;
        }

        /// <summary>
        /// value must not be null; Masks passes "" for bones it cannot resolve.
        /// </summary>
        static bool Has(string value, params string[] parts) { return parts.Any(p => value.IndexOf(p, StringComparison.OrdinalIgnoreCase) >= 0); }

        /// <summary>
        /// Works on a copy of the mesh, kept in owned, so the vertex colours never touch the shared
        /// asset. originals is kept for restore.
        /// </summary>
        void Dye(SkinnedMeshRenderer skin, NativeAvatar.Avatar a) {
            var originals = skin.sharedMaterials;
            var materials = (Material[])originals.Clone();
            var mesh = Own(Instantiate(skin.sharedMesh));
            var masks = Masks(mesh, skin.bones, a.outfit);
            var model = GetComponent<NativeAvatarBody>()?.ModelId;
            // For these models, a vertex that gets more than 0.65 of its weight from forearm or
            // hand bones loses fabric and accent. For example, ForeArm 0.5 plus Hand 0.3 is 0.8,
            // so the vertex is cleared.
            if (model == "mark" || model == "mira" || model == "sonya" || model == "nika") {
                var weights = mesh.boneWeights;
                for (int i = 0; i < weights.Length; ++i) {
                    var w = weights[i]; float forearm = 0;
                    foreach (var pair in new[] {(w.boneIndex0, w.weight0), (w.boneIndex1, w.weight1),
                                                (w.boneIndex2, w.weight2), (w.boneIndex3, w.weight3)}) {
                        if (pair.Item1 < skin.bones.Length && Has(skin.bones[pair.Item1].name, "ForeArm", "Hand")) forearm += pair.Item2;
                    }
                    if (forearm > .65f) { masks[i].r = 0; masks[i].g = 0; }
                }
            }
            // For nika only, clears extra regions on the front of the body (z above 0.015) at set
            // height and width bands.
            if (model == "nika") {
                var verts = mesh.vertices; var minY = verts.Min(v => v.y); var maxY = verts.Max(v => v.y);
                for (int i = 0; i < verts.Length; ++i) {
                    var v = verts[i]; float t = Mathf.InverseLerp(minY, maxY, v.y);
                    // Remove the old source gabardine, not its Garrito cyan outline/chest mark.
                    if (v.z > .015f && ((t > .51f && t < .665f && Mathf.Abs(v.x) < .135f) || (t > .76f && Mathf.Abs(v.x) < .095f))) { masks[i].r = 0; masks[i].g = 0; }
                }
            }
            // The masks reach the dye shader as vertex colours.
            mesh.colors = masks;
            var dyeMaterial = Resources.Load<Material>("Visuals/AvatarDye");
            // Without the dye asset the copied mesh is never used, and the renderer keeps its
            // original materials.
            if (!dyeMaterial) { Debug.LogWarning("Avatar dye material unavailable"); return; }
            // Sub-mesh index follows material index. Parts with no baseColorTexture keep their
            // original material.
            for (int part = 0; part < materials.Length && part < mesh.subMeshCount; ++part) {
                var source = originals[part];
                if (!source || !source.HasProperty("baseColorTexture") || !source.GetTexture("baseColorTexture")) continue;
                var texture = source.GetTexture("baseColorTexture");
                int width = texture.width, height = texture.height;
                // Each part gets its own dye material, with the colour choices converted to linear
                // space.
                var material = Own(new Material(dyeMaterial));
                material.SetColor("_Fabric", ColorFor(a.color).linear); material.SetColor("_Hair", ColorFor(a.hairColor).linear);
                material.SetColor("_Accent", Hex(a.outfit == "varsity" ? "#e8e4da" : a.outfit == "voyager" ? "#d8e0e1" : "#243143").linear);
                material.SetFloat("_StyleHair", a.styledHair ? 1 : 0); material.SetFloat("_StyleOutfit", a.styledOutfit ? 1 : 0);
                // The output matches the source size, and its mips are generated by hand after the
                // final blit.
                var dye = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
                dye.name = "Personal salon texture"; dye.useMipMap = true; dye.autoGenerateMips = false;
                dye.filterMode = FilterMode.Trilinear; dye.wrapMode = texture.wrapMode;
                var output = Own(dye);
                // Copied because the closure would otherwise capture the single shared loop
                // variable.
                int sub = part;
                // Draws the mesh with dye pass 0 into a temporary mask, grows it with pass 2, then
                // combines the source texture and mask into output with pass 1.
                // RenderTexture.active is put back afterwards.
                Action bake = () => {
                    // Create does nothing if the texture already exists, but it rebuilds one whose
                    // contents were lost.
                    output.Create();
                    var current = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
                    var prior = RenderTexture.active;
                    var buffer = new UnityEngine.Rendering.CommandBuffer { name = "Avatar style UV mask" };
                    buffer.SetRenderTarget(current);
                    buffer.ClearRenderTarget(false, true, Color.clear);
                    buffer.DrawMesh(mesh, Matrix4x4.identity, material, sub, 0);
                    Graphics.ExecuteCommandBuffer(buffer); buffer.Release();
                    var spare = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
                    // Small UV zones need padding so bilinear sampling cannot make
                    // a jacket seam an arbitrary animation-pose color (a zipper).
                    for (int i = 0; i < 4; ++i) { Graphics.Blit(current, spare, material, 2); (current, spare) = (spare, current); }
                    material.SetTexture("_Mask", current);
                    Graphics.Blit(texture, output, material, 1); output.GenerateMips();
                    RenderTexture.active = prior; RenderTexture.ReleaseTemporary(current); RenderTexture.ReleaseTemporary(spare);
                };
                // The first bake runs now; the closure is kept for OnApplicationPause.
                bake(); rebake.Add(bake);
                // Only a copy of the source material is changed, so other renderers that share the
                // original are not affected.
                var replacement = Own(new Material(source)); replacement.name = source.name + " · personal salon";
                replacement.SetTexture("baseColorTexture", output); materials[part] = replacement;
            }
            // The restore step checks that the renderer still exists, because it runs from
            // OnDestroy.
            skin.sharedMaterials = materials; restore.Add(() => { if (skin) skin.sharedMaterials = originals; });
        }

        /// <summary>
        /// On resume every bake runs again, since GPU render texture contents can be lost while
        /// paused.
        /// </summary>
        void OnApplicationPause(bool paused) { if (!paused) foreach (var bake in rebake) bake(); }

        /// <summary>
        /// Names are tried in the order given and each needs an exact match, so the first name
        /// found wins. Inactive children are not searched.
        /// </summary>
        Transform Bone(params string[] names) { var all = GetComponentsInChildren<Transform>(); foreach (var n in names) { var t = all.FirstOrDefault(t => t.name == n); if (t) return t; } return null; }
        Transform Holder(Transform bone, string name) {
            if (!bone) return null; var holder = Own(new GameObject(name)).transform;
            holder.SetParent(bone, false); // Cancel the bone's inherited scale.
            // For example, a bone with lossy scale 0.01 gets a holder scale of 100, so the
            // accessory offsets act close to world units. The clamp avoids dividing by zero.
            var scale = bone.lossyScale; holder.localScale = new Vector3(1 / Mathf.Max(Mathf.Abs(scale.x), .00001f), 1 / Mathf.Max(Mathf.Abs(scale.y), .00001f), 1 / Mathf.Max(Mathf.Abs(scale.z), .00001f));
            return holder; }
        Material Surface(Color color) { var m = Own(new Material(Shader.Find("Universal Render Pipeline/Lit"))); m.color = color; m.SetFloat("_Smoothness", .28f); return m; }
        void Part(Transform parent, PrimitiveType shape, string name, Vector3 pos, Vector3 scale, Material material, Quaternion? rotation = null) {
            // The primitive is created only to borrow its built-in mesh. The object and its
            // collider are destroyed, and the new part has no collider.
            var source = GameObject.CreatePrimitive(shape); var mesh = source.GetComponent<MeshFilter>().sharedMesh; source.SetActive(false); Destroy(source);
            var part = new GameObject(name); part.transform.SetParent(parent, false); part.transform.localPosition = pos; part.transform.localScale = scale; part.transform.localRotation = rotation ?? Quaternion.identity;
            part.AddComponent<MeshFilter>().sharedMesh = mesh; part.AddComponent<MeshRenderer>().sharedMaterial = material;
        }
        void Accessories(NativeAvatar.Avatar a) {
            // Both materials are made whatever the accessory, and both are tracked in owned.
            var dark = Surface(Hex("#202c3d")); var glow = Surface(ColorFor(a.color));
            if (a.accessory == "headphones") { var h = Holder(Bone(new[] {"Head", "headfront"}), "Personal headphones");
                // A 25-point half circle with radius 0.13, from angle 0 to π and raised 0.025,
                // draws the headband in the holder's local space.
                if (h) { var points = new Vector3[25]; for (int index = 0; index < points.Length; ++index) { float angle = index * Mathf.PI / (points.Length - 1); points[index] = new Vector3(Mathf.Cos(angle) * .13f, Mathf.Sin(angle) * .13f + .025f, 0); }
                    var band = h.gameObject.AddComponent<LineRenderer>(); band.useWorldSpace = false; band.positionCount = points.Length; band.SetPositions(points); band.widthMultiplier = .025f; band.numCapVertices = 4; band.sharedMaterial = dark;
                    foreach (float side in new[] {-.12f, .12f}) Part(h, PrimitiveType.Cylinder, "Ear cup", new Vector3(side, -.01f, 0), new Vector3(.07f, .019f, .07f), glow, Quaternion.Euler(0, 0, 90)); } }
            if (a.accessory == "pack") { var pack = Holder(Bone(new[] {"Spine02", "Spine01"}), "Personal backpack");
                // Negative z puts the pack and its accent behind the spine, and the straps sit in
                // front at positive z.
                if (pack) { Part(pack, PrimitiveType.Capsule, "Backpack", new Vector3(0, .04f, -.16f), new Vector3(.28f, .21f, .154f), dark); Part(pack, PrimitiveType.Cube, "Pack accent", new Vector3(0, .04f, -.245f), new Vector3(.065f, .13f, .022f), glow); foreach (float x in new[] {-.11f, .11f}) Part(pack, PrimitiveType.Cube, "Strap", new Vector3(x, .04f, .07f), new Vector3(.024f, .32f, .028f), glow); } }
            if (a.styledHair && a.hair == "bun") { var bun = Holder(Bone("head_end", "Head"), "Personal hair bun");
                // Finds the highest posed vertex over all skinned meshes, the same way Load finds
                // the lowest. The bun goes 0.008 below that and 0.035 back in world z.
                if (bun) { var buffer = new Mesh(); float top = float.NegativeInfinity; foreach (var skin in GetComponentsInChildren<SkinnedMeshRenderer>()) { skin.BakeMesh(buffer, true); foreach (var v in buffer.vertices) top = Mathf.Max(top, skin.transform.TransformPoint(v).y); }
                    Destroy(buffer); if (!float.IsInfinity(top)) bun.position = new Vector3(bun.position.x, top - .008f, bun.position.z - .035f);
                    Part(bun, PrimitiveType.Sphere, "Bun", Vector3.zero, new Vector3(.065f, .055f, .055f), Surface(ColorFor(a.hairColor))); } }
        }
        /// <summary>
        /// Materials are restored before owned objects are destroyed. Render textures are released
        /// before being destroyed.
        /// </summary>
        void OnDestroy() { foreach (var action in restore) action(); foreach (var obj in owned) { if (obj is RenderTexture texture) texture.Release(); if (obj) Destroy(obj); } }
    }
}
