/*
 * Builds a screening room out of cube and quad primitives parented under this object, with shared
 * surface materials and one directional light. Build must be called once before Screen is set; it
 * creates each material through Surface, which records it so OnDestroy can release them all. Box
 * places each part and strips its collider, so the room has no physics. Seats holds four fixed
 * local positions: one on the centre line nearer the screen and three on a row behind it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrito.Universe
{
    // A self-contained 60-seat screening room. It is a visible world, not a video flipbook.
    public sealed class NativeCinemaHall : MonoBehaviour
    {
        public static readonly Vector3[] Seats = new[] {
            new Vector3(0, 4.25f, 14.8f), new Vector3(0, 4.8f, 18), new Vector3(-2.5f, 4.8f, 18), new Vector3(2.5f, 4.8f, 18)};
        public MeshRenderer Screen { get; private set; }
        readonly List<Material> materials = new List<Material>();
        /// <summary>
        /// Clones the PilotSurface resource, so each call gives a new material that the hall owns;
        /// glowing surfaces emit their base colour scaled by 1.7.
        /// </summary>
        Material Surface(string name, Color color, float smooth = 0, float metal = 0, bool glow = false)
        {
            var m = new Material(Resources.Load<Material>("PilotSurface")) { name = name };
            m.SetColor("_BaseColor", color); m.SetFloat("_Smoothness", smooth); m.SetFloat("_Metallic", metal);
            if (glow) { m.EnableKeyword("_EMISSION"); m.SetColor("_EmissionColor", color * 1.7f); }
            materials.Add(m); return m;
        }
        GameObject Box(string name, Vector3 pos, Vector3 size, Material mat)
        {
            // Passing false to SetParent keeps the given values as local ones, so every part is
            // placed relative to the hall.
            var g = GameObject.CreatePrimitive(PrimitiveType.Cube); g.name = name; g.transform.SetParent(transform,false);
            // Removing the collider leaves a purely visual part.
            g.transform.localPosition = pos; g.transform.localScale = size; g.GetComponent<Renderer>().sharedMaterial = mat; Destroy(g.GetComponent<Collider>()); return g;
        }
        public void Build()
        {
            var night = Surface("Midnight carpet", new Color(.045f, .035f, .085f), .05f);
            var velvet = Surface("Plum velvet", new Color(.18f, .055f, .14f), .18f);
            var brass = Surface("Brushed brass", new Color(.54f, .35f, .16f), .65f, .7f);
            var stone = Surface("Graphite", new Color(.035f, .046f, .066f), .5f, .35f);
            var lamp = Surface("Aisle light", new Color(.85f, .52f, .2f), 0, 0, true);
            var cyan = Surface("Orbital light", new Color(.16f, .4f, .58f), 0, 0, true);
            var wood = Surface("Walnut", new Color(.2f, .14f, .11f), .25f);
            wood.mainTexture = Resources.Load<Texture2D>("Textures/wood-color"); wood.mainTextureScale = new Vector2(3, 1);
            Box("Auditorium deck", new Vector3(0,-.22f,10), new Vector3(24,.4f,26), stone);
            Box("Screen wall", new Vector3(0,4.8f,-.35f), new Vector3(15.2f,9.2f,.4f), stone);
            Box("Screen surround", new Vector3(0,4.8f,-.1f), new Vector3(13.15f,7.55f,.12f), brass);
            // The 12.8 by 7.2 quad keeps a 16:9 frame inside the 13.15 by 7.55 brass surround.
            var screen = GameObject.CreatePrimitive(PrimitiveType.Quad); screen.name = "Cinema screen 16 by 9"; screen.transform.SetParent(transform,false);
            // The 180-degree turn points the quad's visible face toward positive z, where the
            // seating stands.
            screen.transform.localPosition = new Vector3(0,4.8f,0); screen.transform.localRotation = Quaternion.Euler(0,180,0);
            screen.transform.localScale = new Vector3(12.8f,7.2f,1); Destroy(screen.GetComponent<Collider>());
            Screen = screen.GetComponent<MeshRenderer>();
            // s takes only -1 and 1, which mirrors each wing, balustrade and fin row across the
            // centre line.
            for (int s=-1;s<=1;s+=2)
            {
                Box("Walnut wing", new Vector3(s*8.3f,4.3f,-.25f), new Vector3(1.1f,8.7f,.45f), wood);
                Box("Screen wing light", new Vector3(s*7.62f,4.3f,0), new Vector3(.035f,8.5f,.08f), lamp);
                Box("Balustrade", new Vector3(s*11,1.05f,10), new Vector3(.15f,2.1f,23), stone);
                Box("Terrace rim", new Vector3(s*11,2.15f,10), new Vector3(.08f,.04f,23), cyan);
                for (int i=0;i<6;i++) Box("Acoustic fin", new Vector3(s*10.5f,3.5f,2+i*3.6f), new Vector3(.2f,7,.25f), wood);
            }
            for (int row=0;row<5;row++)
            {
                // Each row steps 2.6 back and 0.55 up, so row 0 sits at z 5 and height 0.55 and
                // row 4 at z 15.4 and height 2.75.
                float z = 5 + row*2.6f, h = .55f + row*.55f;
                // The tier spans z-0.8 to z+1.8 and its top is at height h, so tiers meet without
                // gaps and seats rest on them.
                Box("Seating tier "+row, new Vector3(0,h/2,z+.5f), new Vector3(21,h,2.6f), night);
                Box("Aisle step light", new Vector3(0,h+.015f,z-.73f), new Vector3(1.5f,.025f,.06f), lamp);
                for (int side=-1;side<=1;side+=2) for (int i=0;i<6;i++)
                {
                    // Seat centres run from 1.45 to 8.55 on each side, which leaves a central
                    // aisle; six seats on two sides across five rows give 60.
                    float x = side*(1.45f+i*1.42f); var p=new Vector3(x,h,z);
                    Box("Seat plinth", p+new Vector3(0,.24f,0), new Vector3(.8f,.48f,.65f), stone);
                    Box("Velvet cushion", p+new Vector3(0,.55f,-.08f), new Vector3(1.02f,.22f,.92f), velvet);
                    var back = Box("Recliner back", p+new Vector3(0,1.13f,.36f), new Vector3(1.04f,1.1f,.23f), velvet); back.transform.localRotation=Quaternion.Euler(-8,0,0);
                    foreach (int a in new[]{-1,1}) Box("Armrest", p+new Vector3(a*.59f,.77f,0), new Vector3(.13f,.16f,1), stone);
                }
            }
            var key = new GameObject("Soft auditorium light").AddComponent<Light>(); key.transform.SetParent(transform,false); key.type=LightType.Directional;
            // The rotation is set in world space, so the light's direction does not follow the
            // hall's own rotation.
            key.transform.rotation=Quaternion.Euler(38,-25,0); key.intensity=1.15f; key.color=new Color(.66f,.74f,1);
        }
        /// <summary>
        /// The check skips materials that were already destroyed.
        /// </summary>
        void OnDestroy() { foreach (var m in materials) if (m) Destroy(m); }
    }
}
