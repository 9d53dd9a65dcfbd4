using UnityEngine;

namespace Garrito.Universe
{
    /// <summary>A resident walking its Body back and forth between A and B; it stands still where A equals B.</summary>
    public sealed class PromenadeResident : MonoBehaviour
    {
        public Transform Body, Viewer;
        public WalkAnimation Walk;
        public Vector3 A, B;
        /// <summary>Position along the route: 0 at A, 1 at B, 2 back at A, and so on.</summary>
        public float Progress;
        /// <summary>Metres per second, as the hall's walkers.</summary>
        const float Speed = .8f;

        void Start()
        {
            if (!Body) return;
            Body.position = Vector3.Lerp(A, B, Mathf.PingPong(Progress, 1));
            if (Walk) Walk.Speed = 0;
        }

        void Update()
        {
            if (!Body || A == B) return;
            float next = Progress + Speed * Time.deltaTime / Vector3.Distance(A, B);
            var ahead = Vector3.Lerp(A, B, Mathf.PingPong(next, 1));
            // Like both city crowds, the resident yields to the visitor: it halts when its next
            // point would be within about 1.14 m of the viewer (1.3 squared) and closer to them
            // than where it stands. Height counts here, so a visitor on another deck is not in
            // the way.
            bool blocked = Viewer && (ahead - Viewer.position).sqrMagnitude < 1.3f &&
                           (ahead - Viewer.position).sqrMagnitude < (Body.position - Viewer.position).sqrMagnitude;
            // 2.8 m/s plays the walk clip at its natural rate, as for the visitor.
            if (Walk) Walk.Speed = blocked ? 0 : Speed / 2.8f;
            if (blocked) return;
            var direction = ahead - Body.position; direction.y = 0;
            Progress = next; Body.position = ahead;
            if (direction.sqrMagnitude > .00001f)
                Body.rotation = Quaternion.Slerp(Body.rotation, Quaternion.LookRotation(direction), Mathf.Min(1, Time.deltaTime * 6));
        }
    }
}
