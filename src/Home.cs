/*
 * Streams world content in and out by the visitor's z position, plays a walk clip by hand at a
 * rate set from movement speed, and moves the visitor with keyboard, mouse and touch input.
 * VisitorMotor reads input each frame and turns it into a world direction using its yaw. It moves
 * the CharacterController in small ground-checked steps and passes the resulting speed to
 * WalkAnimation.Speed. WorldZone only reads the Visitor transform it is given. It loads its prefab
 * asynchronously from Resources, and a busy flag keeps a load and an unload from running at the
 * same time.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.Animations;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace Garrito.Universe {
public sealed class WorldZone : MonoBehaviour {
    public string Resource;
    /// <summary>
    /// The text moves between waiting, loading, in memory, unloading and load error as the
    /// coroutines below run.
    /// </summary>
    public string State { get; private set; } = "Ожидание";
    public Transform Visitor;
    public float EnterZ, LeaveZ;

    GameObject instance;
    /// <summary>
    /// busy holds off Update while a coroutine is running; failed stops repeated load attempts
    /// until Retry clears it.
    /// </summary>
    bool busy, failed;

    public bool IsLoaded => instance != null;

    void Update() {
        if (!Visitor || busy || failed) {
            return;
        }

        // Loading starts when z drops below EnterZ and unloading when z rises above LeaveZ, so a
        // LeaveZ greater than EnterZ leaves a band where neither happens.
        if (!instance && Visitor.position.z < EnterZ) {
            StartCoroutine(Load());
        } else if (instance && Visitor.position.z > LeaveZ) {
            StartCoroutine(Unload());
        }
    }

    IEnumerator Load() {
        busy = true;
        State = "Загрузка";
        var request = Resources.LoadAsync<GameObject>(Resource);
        yield return request;
        var prefab = request.asset as GameObject;
        if (!prefab) {
            failed = true;
            State = "Ошибка загрузки";
            Debug.LogError("Missing world resource: " + Resource);
        } else if (Visitor && Visitor.position.z <= LeaveZ) {
            // Passing false keeps the prefab's local pose, placing it relative to this zone.
            instance = Instantiate(prefab, transform, false);
            State = "В памяти";
        } else {
            State = "Ожидание";
        }
        busy = false;
    }

    IEnumerator Unload() {
        busy = true;
        Destroy(instance);
        instance = null;
        State = "Выгрузка";
        // Destroy takes effect at the end of the frame, so waiting one frame lets the instance's
        // assets count as unused before the unload runs.
        yield return null;
        yield return Resources.UnloadUnusedAssets();
        State = "Ожидание";
        busy = false;
    }

    public void Retry() {
        failed = false;
    }
}

/// <summary>
/// Drives a single clip through a manually updated PlayableGraph, so Speed alone decides how fast
/// the walk cycle advances.
/// </summary>
public sealed class WalkAnimation : MonoBehaviour {
    PlayableGraph graph;
    AnimationClipPlayable playable;
    float duration, clock;
    public float Speed;

    public void Setup(AnimationClip clip) {
        if (!clip) {
            return;
        }

        // Calling Setup again replaces the old graph instead of leaking it.
        if (graph.IsValid()) {
            graph.Destroy();
        }

        var animator = GetComponentInChildren<Animator>();
        if (!animator) {
            animator = gameObject.AddComponent<Animator>();
        }
        animator.applyRootMotion = false;
        animator.cullingMode = AnimatorCullingMode.CullUpdateTransforms;

        graph = PlayableGraph.Create("Resident walk");
        // In Manual mode the graph advances only when LateUpdate calls Evaluate.
        graph.SetTimeUpdateMode(DirectorUpdateMode.Manual);
        playable = AnimationClipPlayable.Create(graph, clip);
        playable.SetApplyFootIK(false);
        AnimationPlayableOutput.Create(graph, "Body", animator).SetSourcePlayable(playable);
        // The 0.1 s floor keeps the modulo in LateUpdate from dividing by zero on an empty clip.
        duration = Mathf.Max(0.1f, clip.length);
        graph.Play();
    }

    void LateUpdate() {
        if (!graph.IsValid()) {
            return;
        }

        // Below 0.05 the clock stops, freezing the current pose instead of snapping back. With a
        // 1.2 s clip, Speed 1.32 and a 0.02 s frame, the clock moves 0.0264 s and wraps past 1.2.
        if (Speed > 0.05f) {
            clock = (clock + Time.deltaTime * Speed) % duration;
        }
        playable.SetTime(clock);
        graph.Evaluate(0f);
    }

    void OnDestroy() {
        if (graph.IsValid()) {
            graph.Destroy();
        }
    }
}

[RequireComponent(typeof(CharacterController))]
public sealed class VisitorMotor : MonoBehaviour {
    public Camera View;
    public Transform Body;
    public WalkAnimation Walk;
    public bool FirstPerson, LeftMouseLook, InputBlocked;
    public Vector3 SpawnPoint = new Vector3(0f, 0.15f, 124f);
    public float SpawnYaw = 180f, SpawnPitch = 12f;
    public bool AllowGuidedWalk = true;
    public Vector2 Stick { get; private set; }
    public Vector2 StickOrigin { get; private set; }
    public int MoveFinger { get; private set; } = -1;
    int lookFinger = -1;
    /// <summary>
    /// yaw and pitch are degrees, and velocityY is metres per second. cameraDistance starts at 4.7
    /// and is clamped to the range 2 to 14.
    /// </summary>
    float yaw = 180f, pitch = 12f, velocityY, cameraDistance = 4.7f;
    bool aligned;
    readonly TouchLocomotion touchMovement = new TouchLocomotion();
    public bool TouchSprinting => touchMovement.Sprinting;
    public float CurrentSpeed { get; private set; }
    public bool GuidedWalk { get; private set; }
    public int UnsupportedMoves { get; private set; }
    public bool HasGroundSupport { get; private set; }
    CharacterController controller;
    /// <summary>
    /// The last position found standing on a floor; MoveOnGround teleports back here when a step
    /// loses support.
    /// </summary>
    Vector3 safePosition;
    bool hasSafePosition;
    readonly RaycastHit[] supportHits = new RaycastHit[16];

    void Awake() {
        controller = GetComponent<CharacterController>();
        if (NativeDevice.Mobile) {
            gameObject.AddComponent<NativeTouchStickHud>().Motor = this;
        }
    }

    public void ResetVisitor() {
        // The controller is disabled around the teleport so that it accepts the new position.
        // SyncTransforms lets the support raycast see the visitor at the spawn point.
        controller.enabled = false;
        transform.position = SpawnPoint;
        controller.enabled = true;
        Physics.SyncTransforms();
        hasSafePosition = Supported(transform.position, out _);
        HasGroundSupport = hasSafePosition;
        safePosition = transform.position;
        yaw = SpawnYaw; pitch = SpawnPitch; velocityY = 0f; GuidedWalk = false;
        ResetTouchInput();
    }

    public void WalkToLobby() {
        // Each call toggles the walk on or off. Clearing aligned restarts it from the sideways
        // phase.
        GuidedWalk = !GuidedWalk; aligned = false; yaw = 180f;
    }

    void Update() {
        if (AllowGuidedWalk && !InputBlocked && Input.GetKeyDown(KeyCode.Return)) {
            WalkToLobby();
        }

        var input = Vector2.zero; var look = Vector2.zero;
        if (!InputBlocked) {

        float x = (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow) ? 1 : 0) - (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow) ? 1 : 0);
        float y = (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow) ? 1 : 0) - (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow) ? 1 : 0);
        input = new Vector2(x, y);

        foreach (var touch in Input.touches) {
            // The action area is the bottom 13% of the screen, within 30% of the screen height
            // from the right edge. Touches there never take the stick or the look.
            bool action = touch.position.y < Screen.height * 0.13f && touch.position.x > Screen.width - Screen.height * 0.30f;
            if (touch.phase == TouchPhase.Began && (!EventSystem.current || !EventSystem.current.IsPointerOverGameObject(touch.fingerId))) {
                // New touches count only below 79% of the screen height. Touches in the left 44%
                // take the stick if it is free; other touches take the look.
                if (touch.position.y < Screen.height * 0.79f && !action) {
                    if (touch.position.x < Screen.width * 0.44f && MoveFinger < 0) {
                        MoveFinger = touch.fingerId; StickOrigin = touch.position;
                    } else if (lookFinger < 0) {
                        lookFinger = touch.fingerId;
                    }
                }
            }
            bool released = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
            if (touch.fingerId == MoveFinger) {
                // The offset is scaled so that a drag of 13% of the screen height gives full tilt.
                // On a 1000 px screen, a 65 px drag gives a magnitude of 0.5.
                Stick = Vector2.ClampMagnitude((touch.position - StickOrigin) / (Screen.height * 0.13f), 1f);
                if (released) { MoveFinger = -1; Stick = Vector2.zero; }
            }
            if (touch.fingerId == lookFinger) {

            // Look is scaled by screen height. On a 1000 px screen, a 100 px drag turns the view
            // by 11 degrees.
            if (!released) look += touch.deltaPosition * (110f / Screen.height);
            else lookFinger = -1;

            }
        }
        touchMovement.Sample(Stick, MoveFinger >= 0);
        input += touchMovement.Movement;

        if (!Application.isMobilePlatform) {
            if (Input.GetKeyDown(KeyCode.C)) {
                FirstPerson = !FirstPerson;
            }
            // One scroll notch moves the camera 0.6 units, for example from 4.7 to 4.1.
            cameraDistance = Mathf.Clamp(cameraDistance - Input.mouseScrollDelta.y * 0.6f, 2f, 14f);
        }
        if (!Application.isMobilePlatform &&
            (Input.GetMouseButton(1) || (LeftMouseLook && Input.GetMouseButton(0) &&
                                         (!EventSystem.current || !EventSystem.current.IsPointerOverGameObject())))) {
            look += new Vector2(Input.GetAxisRaw("Mouse X") * 2f, Input.GetAxisRaw("Mouse Y") * 2f);
        }
        } else {
            ResetTouchInput();
        }

        // Subtracting look.y makes an upward drag lower the pitch. Pitch stays between -20 and 58
        // degrees.
        yaw += look.x; pitch = Mathf.Clamp(pitch - look.y, -20f, 58f);
        var world = Quaternion.Euler(0, yaw, 0) * Vector3.ClampMagnitude(new Vector3(input.x, 0, input.y), 1f);

        // Any real player input, above a magnitude of 0.1, cancels the guided walk.
        if (input.sqrMagnitude > 0.01f) {
            GuidedWalk = false;
        }
        if (GuidedWalk && !InputBlocked) {
            var location = transform.position;
            if (Mathf.Abs(location.x) < 0.2f) {
                aligned = true;
            }
            // The walk first heads to x = 0 while pushing z up to at least 116. Once |x| is below
            // 0.2, it heads for z = 43 and stops within about 0.45 units of it.
            var goal = aligned
                ? new Vector3(0, location.y, 43)
                : new Vector3(0, location.y, Mathf.Max(location.z, 116));
            var toGoal = goal - location;
            if (aligned && toGoal.sqrMagnitude < 0.2f) {
                GuidedWalk = false;
                world = Vector3.zero;
            } else {
                world = toGoal.normalized;
            }
        }

        // Shift sprints even during a guided walk, but touch sprint does not. Speeds are 6 when
        // sprinting and 3.7 otherwise.
        float speed = !InputBlocked && ((touchMovement.Sprinting && !GuidedWalk) || Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) ? 6.0f : 3.7f;
        CurrentSpeed = world.magnitude * speed;
        MoveOnGround(world * speed, Time.deltaTime);

        if (Body && world.sqrMagnitude > 0.001f) {
            Body.rotation = Quaternion.Slerp(Body.rotation, Quaternion.LookRotation(world), 12f * Time.deltaTime);
        }
        if (Walk) {
            // At 3.7 the clip plays at 1.32 times its normal rate; at 6 it plays at about 2.14
            // times.
            Walk.Speed = world.magnitude * speed / 2.8f;
        }
        // Falling below y = -5 sends the visitor back to the spawn point.
        if (transform.position.y < -5f) {
            ResetVisitor();
        }
    }

    public void MoveOnGround(Vector3 horizontalVelocity, float elapsed) {
        // Simulate in steps of at most 1/60 s and clamp long pauses.
        float remaining = Mathf.Clamp(elapsed, 0f, 0.15f);
        // An elapsed time of 0.05 s runs as three 1/60 s steps. Anything above 0.15 s is cut to
        // 0.15 s, which is nine steps.
        while (remaining > 0.00001f) {
            float step = Mathf.Min(remaining, 1f / 60f);
            remaining -= step;

            bool wasGrounded = controller.isGrounded;
            var before = transform.position;
            // A step that starts with no floor below freezes movement for the rest of the frame
            // and counts as an unsupported move.
            if (!Supported(before, out float floorBefore)) {
                HasGroundSupport = false;
                velocityY = 0f;
                UnsupportedMoves++;
                GuidedWalk = false;
                break;
            }
            // A position is saved as safe only when it is no more than 0.03 below the floor hit.
            if (before.y >= floorBefore - 0.03f) {
                safePosition = before;
                hasSafePosition = true;
            }

            // While grounded, a steady -2 keeps the controller pressed down. Otherwise gravity of
            // 20 per second squared builds speed, capped at a fall of 12.
            velocityY = wasGrounded
                ? -2f
                : Mathf.Max(-12f, velocityY - 20f * step);
            var delta = (horizontalVelocity + Vector3.up * velocityY) * step;
            controller.Move(delta);
            HasGroundSupport = Supported(transform.position, out float floorAfter);
            if (hasSafePosition && (!HasGroundSupport || transform.position.y < floorAfter - 0.03f)) {
                // Lost or sank below the floor: return to the last safe position.
                controller.enabled = false;
                transform.position = safePosition;
                controller.enabled = true;
                Physics.SyncTransforms();
                velocityY = 0f;
                UnsupportedMoves++;
                GuidedWalk = false;
                HasGroundSupport = Supported(transform.position, out _);
                break;
            }
        }
    }

    bool Supported(Vector3 position, out float floor) {
        floor = float.NegativeInfinity;
        // The ray starts 0.45 above the position and reaches 0.45 below it, so floors more than
        // 0.45 down are not counted as support.
        int count = Physics.RaycastNonAlloc(position + Vector3.up * 0.45f, Vector3.down, supportHits, 0.9f, ~0, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < count; i++) {
            var found = supportHits[i];
            // Hits on the visitor's own colliders are skipped. A normal.y of at least 0.55 accepts
            // slopes up to about 57 degrees, and the highest such hit becomes the floor.
            if (found.collider && !found.collider.transform.IsChildOf(transform) && found.normal.y >= 0.55f) {
                floor = Mathf.Max(floor, found.point.y);
            }
        }
        return !float.IsNegativeInfinity(floor);
    }

    void LateUpdate() {
        if (!View) {
            return;
        }

        if (Body) {
            Body.gameObject.SetActive(!FirstPerson);
        }

        // Orbit rig: the pivot follows the body's position, not its animated mesh.
        var eye = transform.position + Vector3.up * 1.65f;
        var rotation = Quaternion.Euler(pitch, yaw, 0f);
        float distance = FirstPerson ? 0f : cameraDistance;
        var back = rotation * Vector3.back;
        // Layer mask 256 tests only layer 8. The camera is pulled in front of any hit, but no
        // closer than 0.3.
        if (!FirstPerson && Physics.SphereCast(eye, 0.18f, back, out var hit, distance, 256)) {
            distance = Mathf.Max(0.3f, hit.distance - 0.1f);
        }

        View.transform.SetPositionAndRotation(eye + back * distance, rotation);
    }

    /// <summary>
    /// Clearing touch state keeps a stick from staying held after focus loss, pausing or blocked
    /// input.
    /// </summary>
    void ResetTouchInput() {
        MoveFinger = lookFinger = -1;
        Stick = Vector2.zero;
        touchMovement.Reset();
        CurrentSpeed = 0f;
    }

    void OnDisable() { ResetTouchInput(); }
    void OnApplicationPause(bool paused) { if (paused) ResetTouchInput(); }
    void OnApplicationFocus(bool focus) { if (!focus) ResetTouchInput(); }
}
}
