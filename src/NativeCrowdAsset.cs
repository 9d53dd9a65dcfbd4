/*
 * Crowd data asset: LOD meshes, one material, position and normal textures, frame, row and
 * duration values.
 */
using UnityEngine;

namespace Garrito.Universe
{
    public sealed class NativeCrowdAsset : ScriptableObject
    {
        public Mesh[] lods;
        public Material material;
        public Texture2D positions, normals;
        public float duration;
        public int frames, rows;
    }
}
