/*
 * Serializable data for one music zone: sound sources, radius, level and tracks.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
namespace Garrito.Universe{
[Serializable]public sealed class NativeMusicZone{public string id,name,title;public Vector3[]sources;public float radius,level;public string[]tracks;}
}
