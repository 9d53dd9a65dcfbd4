/*
 * Serializable crowd graph whose nodes hold coordinates, a zone tag and integer edge lists.
 */
using System;
using UnityEngine;

namespace Garrito.Universe
{
    [Serializable] public class CrowdNode { public float x,y,z; public string zone; public int[] edges; public Vector3 Position => new Vector3(x,y,z); }
    [Serializable] public class CrowdMap { public CrowdNode[] nodes; }
}
