/*
 * Stages a three-person interview on the studio set. Start loads a microphone prop and three human
 * prefabs one at a time, parents each human under a named holder placed and turned around a shared
 * origin, freezes its walk animation, and records its head and arm bones in index-aligned lists.
 * Ready turns true only once the microphone and all three actors exist, and LateUpdate does
 * nothing before then. After that, each late update bends the arms toward sine-driven targets with
 * the nested two-bone solver, pins the microphone to the journalist's right hand, and adds a small
 * head sway.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Garrito.Universe
{
    /// A real in-engine interview on the studio set: journalist, guest, and a
    /// handheld camera operator. Mouths stay closed because no speech has been
    /// proven in this artistic project; microphones, hands and camera remain.
    [DefaultExecutionOrder(400)]
    public sealed class NativeInterview : MonoBehaviour
    {
        /// <summary>
        /// The four lists stay index-aligned per actor: index 0 journalist, 1 guest, 2 camera
        /// operator.
        /// </summary>
        private readonly List<Transform> actors = new();
        private readonly List<Transform> heads = new();
        private readonly List<Arm> right = new();
        private readonly List<Arm> left = new();
        private Transform mic;
        private float time;
        public int ActorCount => actors.Count;
        public bool Ready { get; private set; }

        /// <summary>
        /// The same offset places the holders locally and anchors the world-space reach targets, so
        /// the hands land where intended only while this object sits at the world origin with no
        /// rotation or scale.
        /// </summary>
        readonly Vector3 origin = new Vector3(-8f, 0.215f, 7f);

        /// <summary>
        /// Returns the first transform whose name is exactly the given one or ends with a colon
        /// plus it, so a prefixed name like Rig:Head also matches. The search runs in
        /// GetComponentsInChildren order and includes the root. Returns null when nothing matches.
        /// </summary>
        static Transform Bone(Transform root, string name)
        {
            foreach (Transform candidate in root.GetComponentsInChildren<Transform>())
                if (candidate.name == name || candidate.name.EndsWith(":" + name))
                    return candidate;
            return null;
        }

        static Arm MakeArm(Transform root, string side)
            => new Arm { upper = Bone(root, side + "Arm"), lower = Bone(root, side + "ForeArm"), hand = Bone(root, side + "Hand") };

        IEnumerator Start()
        {
            var microphone = Resources.LoadAsync<GameObject>("Native/prop-tv-microphone");
            yield return microphone;
            if (microphone.asset) mic = Instantiate((GameObject)microphone.asset, transform, false).transform;

            Vector3[] positions = { new Vector3(.8f, 0, 0), new Vector3(-.9f, 0, 0), new Vector3(0, 0, 3.8f) };
            string[] resources = { "mark", "sonya", "viktor" };
            for (int i = 0; i < 3; i++)
            {
                var request = Resources.LoadAsync<GameObject>("World/" + resources[i]);
                yield return request;
                if (!request.asset) { Debug.LogError("GARRITO_TV_ACTOR_MISSING " + resources[i]); yield break; }
                var holder = new GameObject(new[] { "Journalist", "Guest", "Camera operator" }[i]).transform;
                holder.SetParent(transform, false);
                var human = PilotWorld.CreateHuman((GameObject)request.asset, holder, resources[i], resources[i]);
                human.GetComponent<WalkAnimation>().Speed = 0;
                holder.localPosition = origin + positions[i];
                // Yaw -90 turns the journalist at +0.8 toward negative x, and yaw 90 turns the
                // guest at -0.9 toward positive x, so the two face each other; yaw 180 turns the
                // operator back toward them.
                holder.localRotation = Quaternion.Euler(0, new[] { -90, 90, 180 }[i], 0);
                actors.Add(holder);
                heads.Add(Bone(human.transform, "Head")); right.Add(MakeArm(human.transform, "Right")); left.Add(MakeArm(human.transform, "Left"));
                // LateUpdate reads the journalist's right hand to place the microphone. A failure
                // here ends the coroutine and leaves Ready false.
                if (!right[i].hand) { Debug.LogError("GARRITO_TV_RIG_MISSING " + resources[i]); yield break; }
                var body = holder.gameObject.AddComponent<CapsuleCollider>();
                body.radius = .24f; body.height = 1.7f; body.center = Vector3.up * .85f;
                yield return null;
            }
            Ready = mic && actors.Count == 3;
        }

        void LateUpdate()
        {
            if (!Ready) return;
            time += Mathf.Min(Time.deltaTime, .1f);
            // answer swings between 0 and 1 with a period of about 19.6 s (2π / 0.32) and paces
            // the microphone and the guest's gesture together.
            float answer = (Mathf.Sin(time * .32f) + 1f) / 2f;

            // The journalist's interview microphone and relaxed free hand.
            right[0].Reach(origin + new Vector3(.40f - answer * .38f, 1.28f, .13f), origin + new Vector3(.65f, .92f, .50f));
            left[0].Reach(origin + new Vector3(.77f, 1.02f + Mathf.Sin(time * 1.8f) * .04f, -.18f), origin + new Vector3(.95f, .87f, -.30f));
            // The guest gestures while answering; the camera operator gets a real handheld grip.
            right[1].Reach(origin + new Vector3(-.76f, 1.04f + answer * .18f, .18f), origin + new Vector3(-.97f, .85f, .38f));
            right[2].Reach(origin + new Vector3(.23f, 1.47f, 3.43f), origin + new Vector3(.44f, 1.05f, 3.75f));
            left[2].Reach(origin + new Vector3(-.26f, 1.44f, 3.45f), origin + new Vector3(-.46f, 1.03f, 3.78f));
            // Runs after Reach has posed the arm. As answer goes from 0 to 1, the tilt runs from
            // 0.25 to 0.65 radians (about 14° to 37°), while the mic target slides from x +0.40 to
            // +0.02 toward the guest.
            mic.SetPositionAndRotation(right[0].hand.position, Quaternion.Euler(0, 0, (.25f + answer * .4f) * Mathf.Rad2Deg));

            for (int i = 0; i < heads.Count; i++)
            {
                if (!heads[i]) continue;
                heads[i].localRotation *= Quaternion.Euler(Mathf.Sin(time * 1.2f + i) * 2f, Mathf.Sin(time * .7f + i) * 3f, 0);
            }
        }

        sealed class Arm
        {
            public Transform upper, lower, hand;
            public void Reach(Vector3 target, Vector3 pole)
            {
                if (!upper || !lower || !hand) return;
                Vector3 shoulder = upper.position;
                float upperLength = Vector3.Distance(shoulder, lower.position), lowerLength = Vector3.Distance(lower.position, hand.position);
                Vector3 delta = target - shoulder;
                // The reach stays strictly between |upper - lower| and upper + lower, so a
                // triangle always exists; with lengths 0.3 and 0.25 it stays within 0.051 to
                // 0.549.
                float reach = Mathf.Clamp(delta.magnitude, Mathf.Abs(upperLength - lowerLength) + .001f, upperLength + lowerLength - .001f);
                Vector3 direction = delta.normalized;
                Vector3 bend = Vector3.ProjectOnPlane(pole - shoulder, direction).normalized;
                // Distance from the shoulder along the reach line to the foot of the elbow, (a² -
                // b² + c²) / 2c. For a = 0.3, b = 0.25 and c = 0.4 this gives 0.234, and the elbow
                // sits sqrt(0.09 - 0.055) ≈ 0.187 off the line toward the pole.
                float projection = (upperLength * upperLength - lowerLength * lowerLength + reach * reach) / (2 * reach);
                Vector3 elbow = shoulder + direction * projection + bend * Mathf.Sqrt(Mathf.Max(0, upperLength * upperLength - projection * projection));
                // Keep the imported mesh's own bind orientation instead of
                // assuming a particular bone-right axis or downward LookRotation.
                upper.rotation = Quaternion.FromToRotation(lower.position - shoulder, elbow - shoulder) * upper.rotation;
                // Runs after the upper bone turns, because that turn moves the forearm and hand
                // and this line reads their new positions; a clamped reach leaves the hand short
                // of the target.
                lower.rotation = Quaternion.FromToRotation(hand.position - lower.position, target - lower.position) * lower.rotation;
            }
        }
    }
}
