/*
 * Adds generated visual effects to a planet object and draws an on-screen touch joystick.
 * NativePlanetEffects reads its public fields once in Start. An emerging planet without an
 * authored model gets a glowing crater material on its first mesh renderer and then bobs every
 * frame, while other planets get child spheres or a portal cylinder depending on PlanetId. Every
 * material it creates goes into one list and is destroyed with the component. NativeTouchStickHud
 * builds two procedural circle textures and, while the motor reports an active move finger, draws
 * a ring, a knob and a sprint hint through IMGUI.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrito.Universe
{
    /// Generated planet effects: a living challenge core, an atmospheric limb,
    /// a stylized portal, and a glowing crater material for emerging planets.
    public sealed class NativePlanetEffects : MonoBehaviour
    {
        public string PlanetId;
        public bool Emerging;
        public bool HasAuthoredModel;
        public float Radius;
        readonly List<Material> materials = new();
        Transform portal;
        Vector3 basePosition;

        public static Material FX(int mode, Color color, float strength = 1)
        {
            // Clones the material loaded from Resources so per-planet property changes leave the
            // asset untouched; the caller owns the copy and must destroy it, as the materials list
            // here does.
            var material = new Material(Resources.Load<Material>("Visuals/UniverseFX"));
            material.SetFloat("_Mode", mode); material.SetColor("_Color", color); material.SetFloat("_Strength", strength);
            return material;
        }

        void Start()
        {
            // For an emerging planet, Update sets the position absolutely from this value, so
            // moving the planet after Start is undone on the next frame.
            basePosition = transform.position;
            if (Emerging)
            {
                if (!HasAuthoredModel)
                {
                    var renderer = GetComponentInChildren<MeshRenderer>();
                    var crater = FX(0, new Color(1, .11f, .055f), 2.3f); materials.Add(crater);
                    if (renderer) renderer.sharedMaterial = crater;
                }
                return;
            }
            // Sphere scales by twice the radius, so 2.657 gives a sphere 5.314 units across; the
            // challenge limb at 2.8 wraps just outside this core.
            if (PlanetId == "challenge") Sphere("Living challenge core", 2.657f, 0, new Color(.08f, .9f, .68f), 2.2f);
            if (PlanetId == "travel" || PlanetId == "challenge") Sphere("Atmospheric limb", PlanetId == "travel" ? 2.59f : 2.8f, 2, new Color(.12f, .6f, .9f), 1.4f);
            if (PlanetId == "portal")
            {
                var slab = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                slab.name = "Live portal"; slab.transform.SetParent(transform, false);
                slab.transform.localPosition = new Vector3(0, 3.15f, -0.44f);
                slab.transform.localRotation = Quaternion.Euler(0, -20, 0);
                slab.transform.localScale = Vector3.one * 3.68f;
                // Removing the collider keeps the effect mesh out of physics.
                Destroy(slab.GetComponent<Collider>());
                var material = FX(1, new Color(.5f, .16f, 1), 2.2f); materials.Add(material);
                slab.GetComponent<Renderer>().sharedMaterial = material; portal = slab.transform;
            }
        }

        void Sphere(string label, float radius, int mode, Color color, float intensity)
        {
            var obj = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            obj.name = label; obj.transform.SetParent(transform, false);
            obj.transform.localScale = Vector3.one * radius * 2; Destroy(obj.GetComponent<Collider>());
            var material = FX(mode, color, intensity); materials.Add(material);
            obj.GetComponent<Renderer>().sharedMaterial = material;
        }

        void Update()
        {
            // Bobs up to 0.12 units over about 25 s (2π / 0.25), with the x position shifting the
            // phase between planets.
            if (Emerging) transform.position = basePosition + Vector3.up * (Mathf.Sin(Time.time * .25f + basePosition.x) * .12f);
        }

        void OnDestroy() { foreach (var material in materials) if (material) Destroy(material); }
    }

    public sealed class NativeTouchStickHud : MonoBehaviour
    {
        public VisitorMotor Motor;
        Texture2D ring, disk;
        GUIStyle label;

        void Awake() { ring = Circle(true); disk = Circle(false); }

        static Texture2D Circle(bool outline)
        {
            var texture = new Texture2D(128, 128, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
            for (int y = 0; y < 128; y++)
                for (int x = 0; x < 128; x++)
                {
                    // d is the normalised distance from the centre, where 1 is the edge. The fill
                    // fades over the last 1/32 of the radius, and the outline keeps only a thin
                    // band from d ≈ 0.955; at d = 0.97, alpha is 0.96 × 0.48 ≈ 0.46.
                    float d = Vector2.Distance(new Vector2(x, y), new Vector2(63.5f, 63.5f)) / 63f;
                    float alpha = Mathf.Clamp01((1 - d) * 32f);
                    if (outline) alpha *= Mathf.Clamp01((d - .955f) * 32f);
                    texture.SetPixel(x, y, new Color(1, 1, 1, alpha));
                }
            texture.Apply(); return texture;
        }

        void OnGUI()
        {
            if (!Motor || Motor.MoveFinger < 0 || Motor.InputBlocked) return;
            var previous = GUI.matrix; var color = GUI.color; var depth = GUI.depth;
            // The identity matrix draws in raw screen pixels; the saved matrix, colour and depth
            // are restored at the end so other GUI code is unaffected.
            GUI.matrix = Matrix4x4.identity; GUI.depth = -20;
            float radius = Screen.height * .13f, thumb = Screen.height * .035f;
            // The motor's stick origin is retained in raw touch coordinates:
            // its Y axis is bottom-origin, while IMGUI below is top-origin.
            var center = new Vector2(Motor.StickOrigin.x, Screen.height - Motor.StickOrigin.y);
            var knob = center + new Vector2(Motor.Stick.x, -Motor.Stick.y) * radius;
            // A real continuous sprint is a separate, steadier signal than a
            // walking drag: tint the unmistakable joystick while it is active.
            var active = Motor.TouchSprinting ? new Color(.65f, 1, .76f) : Color.white;
            GUI.color = new Color(.02f, .07f, .1f, .20f);
            GUI.DrawTexture(new Rect(center.x - radius, center.y - radius, radius * 2, radius * 2), disk);
            GUI.color = new Color(active.r, active.g, active.b, .70f);
            GUI.DrawTexture(new Rect(center.x - radius, center.y - radius, radius * 2, radius * 2), ring);
            GUI.color = new Color(active.r, active.g, active.b, .65f);
            GUI.DrawTexture(new Rect(knob.x - thumb, knob.y - thumb, thumb * 2, thumb * 2), disk);
            // The style is built lazily inside OnGUI because GUI.skin is meant to be read there.
            if (label == null) label = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontStyle = FontStyle.Bold };
            label.fontSize = Mathf.Max(14, Mathf.RoundToInt(Screen.height * .027f));
            GUI.color = active;
            float w = Mathf.Max(radius * 2, label.fontSize * 12), h = label.fontSize * 1.5f;
            // The label is at least as wide as the stick, is kept within the screen horizontally,
            // and sits above the ring without going past the top edge.
            GUI.Label(new Rect(Mathf.Clamp(center.x - w / 2f, 0, Mathf.Max(0, Screen.width - w)), Mathf.Max(0, center.y - radius - h), w, h), Motor.TouchSprinting ? "БЕГ" : "Тяни дальше — бег", label);
            GUI.matrix = previous; GUI.color = color; GUI.depth = depth;
        }

        void OnDestroy() { if (ring) Destroy(ring); if (disk) Destroy(disk); }
    }
}
