/*
 * Drives a physics-based bike character with three rigidbodies: a body and two wheels joined by
 * configurable joints. Update reads input, updates the wheel visuals, tyre tracks and audio, and
 * handles resets and the debug replay toggle. FixedUpdate probes the ground under each wheel,
 * applies the driving, slip, jump and tilt forces, and plays back or records one replay frame per
 * step. LateUpdate places the camera. The classes share `State`, `currentReplay` and the ground
 * flags set in FixedUpdate. Respawns are queued in `NextRespawnPos` and applied at the start of
 * the next FixedUpdate. Start must cache the reset pose and wheel offsets before anything
 * respawns.
 */
using System;
using Clay_cs;
using Steamworks;
using Unity.Burst;
using UnityEngine;
using UnityEngine.Rendering;
using Unity.Mathematics;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine.Assertions;
using Unity.Entities;
using UnityEngine.InputSystem;

public class Player : MonoBehaviour
{
    /// <summary>
    /// Set in Start and cleared in OnDestroy. A second Player logs an error in Start but still
    /// replaces the reference.
    /// </summary>
    public static Player instance;
    public Level currentLevel;
    public float CamSpeed = 5f;
    public Vector3 CameraBaseOffset = Vector3.zero;
    /// <summary>
    /// Number of rays WheelRaycast fans around the axle. With 0 the fan is skipped and only the
    /// straight-down fallback ray is cast.
    /// </summary>
    public int WheelRaycastResolution = 16;

    [Header("Camera")]
    public Camera Cam;
    public Transform LookTargetHead;
    public Transform LookTargetBike;

    [Header("Physics")]
    public Rigidbody FrontWheel;
    public Rigidbody BackWheel;
    public Rigidbody Body;
    public ConfigurableJoint FrontJoint;
    public ConfigurableJoint BackJoint;

    public LayerMask GroundLayers;

    [Header("Gameplay")]
    public float AccelerationForce = 1f;
    public float BrakingForce = 3f;
    /// <summary>
    /// The front wheel gets this fraction of acceleration and braking input, and the rear wheel
    /// gets one minus it. For example, 0.3 sends 30% to the front and 70% to the rear.
    /// </summary>
    public float FrontAccelDistribution = 0.3f;
    public float FrontBreakDistribution = 0.3f;
    public float WheelSize = 0.5f;
    public float UprightStrength = 1f;
    public float TurnRate = 0.25f;

    public float SlipDrag = 1f;
    public float RearDragRatio = 1.5f;
    /// <summary>
    /// Evaluated at body speed to give both the front wheel steering angle (UpdateInput) and the
    /// yaw torque (FixedUpdate).
    /// </summary>
    public AnimationCurve SpeedXTurnAngle;
    /// <summary>
    /// Evaluated at each wheel's own speed in HandleWheel to scale the sideways slip it returns.
    /// </summary>
    public AnimationCurve SpeedXSlipDrag;

    public float TiltForwardForce = 70f;
    public float TiltSidewaysForce = 70f;
    public float FlyAlignForce = 300f;
    public AnimationCurve AirTurnCurve;

    public float GroundEffectStrength = 1f;
    public float JumpForce = 500f;
    /// <summary>
    /// IsJumping needs both JumpDuration and JumpCooldown to be unexpired since the last jump
    /// input, so the shorter of the two limits the push.
    /// </summary>
    public float JumpDuration = 0.5f;
    public float JumpCooldown = 1f;
    public AnimationCurve JumpStrengthCurve;
    public float DuckForce = 100f;

    [Header("Input")]
    public InputActionAsset InputSettings;
    public string GameplayActionMapName;
    public string LeaderboardActionMapName;

    /// <summary>
    /// Lock used by ResetRun whenever it is not given a positive custom duration.
    /// </summary>
    public float LockDuration = 0.5f;

    /// <summary>
    /// The reset pose and wheel offsets are cached once in Start from the scene layout.
    /// RespawnPlayer rebuilds the wheel positions from these body-local offsets.
    /// </summary>
    private Vector3 ResetPos = Vector3.zero;
    private Quaternion ResetRot = Quaternion.identity;
    private Vector3 FrontWheelOffsetPos = Vector3.zero;
    private Vector3 RearWheelOffsetPos = Vector3.zero;
    private Quaternion FrontWheelVisInitialRotation = Quaternion.identity;

    public Leaderboard LeaderboardInstance = new();
    public PlayerState State = new();

    [Header("Audio")]
    public float[] Gears;

    public AK.Wwise.RTPC SpeedRTCP;
    public AK.Wwise.RTPC AccelRTCP;
    public AK.Wwise.RTPC BrakingRTCP;
    public AK.Wwise.RTPC SlideRTCP;

    public AK.Wwise.RTPC OnGroundRTCP;
    public AK.Wwise.RTPC RpmRTCP;

    public AK.Wwise.RTPC InsidenessRTCP;
    public AK.Wwise.Event engineStartEvent;

    public AK.Wwise.Event suspensionHitEvent;

    [Header("Tracks")]
    public MeshFilter trackMeshFilterFront;
    public MeshFilter trackMeshFilterBack;
    /// <summary>
    /// One growing point list per wheel, filled by TrackGroundCheck and cleared by ResetRun.
    /// </summary>
    TrackMesh trackMeshFront = new TrackMesh();
    TrackMesh trackMeshBack = new TrackMesh();

    [Header("Animation")]
    public GameObject FrontWheelVisualization;
    public GameObject BackWheelVisualization;

    public Animator CharacterAnimator;
    public Animator CamAnimator;

    public TailAnimator TailAnim;

    public bool IsFrontOnGround => isFrontOnGround;
    public bool IsRearOnGround => isRearOnGround;
    float forwardWheelAngle = 0f;

    /// <summary>
    /// Queued respawn. When it is non-null, the next FixedUpdate teleports to it and sets it back
    /// to null.
    /// </summary>
    PosRot NextRespawnPos;
    /// <summary>
    /// Marks the moment sideways tilt started while airborne, so AirTurnCurve is evaluated on the
    /// time elapsed since then.
    /// </summary>
    bool wasTiltingInAir = false;
    float airTurnStartTime = 0f;
    bool isFrontOnGround = false;
    bool isRearOnGround = false;
    bool isBodyNearGround = false;

    /// <summary>
    /// Midpoint between the bike and head targets. The camera looks at this point in LateUpdate and
    /// RespawnPlayer.
    /// </summary>
    Vector3 LookTargetPosition => Vector3.Lerp(LookTargetBike.position, LookTargetHead.position, 0.5f);

    public bool IsLevelCompleted => currentLevel?.isCompleted ?? false;
    /// <summary>
    /// After completion, automatic replay begins two seconds past `completionTime`. For example, a
    /// level completed at 30 replays from 32 on.
    /// </summary>
    public bool IsInReplayMode => wantDebugReplayMode || (IsLevelCompleted && Time.time > (currentLevel?.completionTime ?? 0) + 2f);
    public bool IsOnGround => isFrontOnGround || isRearOnGround;
    public bool IsMenuOpen => GlobalUI.instance != null && GlobalUI.instance.gameMenuState == GameMenuState.Paused;

    /// <summary>
    /// Once the level is completed, the lock timer no longer counts, but replay mode and the intro
    /// still lock the player.
    /// </summary>
    public bool IsLocked => (Time.time < State.LockedUntil && !IsLevelCompleted) || IsInReplayMode || inIntro;
    public bool IsRecordingReplay => !IsLocked && !IsLevelCompleted;
    /// <summary>
    /// Also requires the jump input to be held, so releasing it cuts the jump short.
    /// </summary>
    public bool IsJumping => Time.time <= State.LastJumpInput + JumpDuration && Time.time <= State.LastJumpInput + JumpCooldown && StormInput.GetBool(InputName.Jump);
    public bool IsDucking => StormInput.GetBool(InputName.Duck);
    /// <summary>
    /// `up.y` is the cosine of the body's tilt from vertical, so 0.3 means tilted past roughly
    /// 72.5°, and the body must also be near the ground.
    /// </summary>
    public bool IsFallenOver => isBodyNearGround && Body.transform.up.y < 0.3f;
    public int GlobalReplayFrameIdx => currentReplay.CurrentFrameIdx;

    public CompressedReplay currentCompletedReplay;

    /// <summary>
    /// Applies the same value on all three rigidbody game objects, so each emitter receives it.
    /// </summary>
    void SendRTCPToAll(AK.Wwise.RTPC rtcp, float val)
    {
        rtcp.SetValue(Body.gameObject, val);
        rtcp.SetValue(FrontWheel.gameObject, val);
        rtcp.SetValue(BackWheel.gameObject, val);
    }
    void UpdateAudioRaycast()
    {
        // Casts 8 horizontal rays from the main camera at 45° steps, each 20 units long. The share
        // that hit ground becomes a 0–100 value. For example, 3 hits give 37.5.
        int hits = 0;
        int resolution = 8;
        for (int i = 0; i < resolution; i++)
        {
            var dir = Quaternion.AngleAxis(360f / resolution * i, Vector3.up) * -Vector3.right;
            if (Physics.Raycast(Camera.main.transform.position, dir, out var hit, 20f, GroundLayers.value, QueryTriggerInteraction.Ignore))
            {
                hits += 1;
            }
        }
        float inside_percent = (float)hits / resolution * 100f;
        SendRTCPToAll(InsidenessRTCP, inside_percent);
    }

    WheelCollisionResult WheelRaycast(Transform wheelTransform, float wheelSize)
    {
        bool onGround = true;
        var collisionResult = new WheelCollisionResult();

        float raycastsHit = 0;
        for (var i = 0; i < WheelRaycastResolution; i++)
        {
            // Angle step is 360 / resolution. For example, 16 rays gives 22.5° between rays.
            var dir = Quaternion.AngleAxis(360f / WheelRaycastResolution * i, wheelTransform.right) * -wheelTransform.up;
            if (Physics.Raycast(wheelTransform.position, dir, out var hit, wheelSize, GroundLayers.value, QueryTriggerInteraction.Ignore))
            {
                collisionResult.OnGround |= onGround;
                // The cross product of the axle and the ground normal gives the rolling direction
                // along the ground. With the axle along x and the normal along y, it points along
                // z.
                Vector3 forwardDir = Vector3.Cross(wheelTransform.right, hit.normal);
                collisionResult.GroundNormal += hit.normal;
                collisionResult.ForwardDirection += forwardDir;
                raycastsHit += 1;
            }
        }

        // A fallback for when the fan misses. World down can still find ground when the wheel is
        // tilted away from it.
        if (raycastsHit == 0)
        {
            Vector3 dir = Vector3.down;
            if (Physics.Raycast(wheelTransform.position, dir, out var hit, wheelSize, GroundLayers.value, QueryTriggerInteraction.Ignore))
            {
                collisionResult.OnGround |= onGround;
                Vector3 forwardDir = Vector3.Cross(wheelTransform.right, hit.normal);
                collisionResult.GroundNormal += hit.normal;
                collisionResult.ForwardDirection += forwardDir;
                raycastsHit += 1;
            }
        }

        // Turns the sums into averages. With no hits the result keeps its default values and
        // OnGround stays false.
        if (raycastsHit > 0)
        {
            collisionResult.GroundNormal /= raycastsHit;
            collisionResult.ForwardDirection /= raycastsHit;
        }

        return collisionResult;
    }

    WheelUpdateResult HandleWheel(Rigidbody wheel, WheelCollisionResult collision, float wheelAngle, float acceleration, float braking, float tilting)
    {
        var result = new WheelUpdateResult();

        // Rotating about local y by `wheelAngle` steers the direction. The back wheel is always
        // called with 0.
        var forwardDirection = wheel.transform.TransformDirection(Quaternion.Euler(0, wheelAngle, 0) * Vector3.forward);
        var rightDirection = wheel.transform.TransformDirection(Quaternion.Euler(0, wheelAngle, 0) * Vector3.right);

        if (collision.OnGround)
        {
            // On ground, the averaged ground tangent is converted into wheel space, steered, then
            // converted back to world space. This makes the drive direction follow the slope.
            forwardDirection = wheel.transform.TransformDirection(Quaternion.Euler(0, wheelAngle, 0) * wheel.transform.InverseTransformDirection(collision.ForwardDirection));
            rightDirection = wheel.transform.TransformDirection(Quaternion.Euler(0, wheelAngle, 0) * wheel.transform.InverseTransformDirection(Vector3.Cross(collision.GroundNormal, collision.ForwardDirection)));
        }

        // Reading `material` gives this renderer its own material instance, so the flag is set per
        // wheel.
        var randMeshRenderer = wheel.transform.GetChild(0).GetComponent<MeshRenderer>();
        randMeshRenderer.material.SetFloat("_IsOnGround", collision.OnGround ? 1f : 0f);


        // A bike that has fallen over gets no drive or brake force even with its wheels touching
        // ground.
        if (collision.OnGround && !IsFallenOver)
        {
            // VelocityChange scaled by `fixedDeltaTime` acts as a mass-independent acceleration.
            // For example, input 1, force 1 and a step of 0.02 add 0.02 per step.
            var accelerationForce = acceleration * AccelerationForce * Time.fixedDeltaTime * forwardDirection;
            TrackedForce(wheel, accelerationForce, ForceType.Acceleration, ForceMode.VelocityChange);
            // When reversing is allowed, brake input drives backward along the wheel heading at
            // acceleration strength. Otherwise it opposes the current velocity at `BrakingForce`.
            // A zero velocity normalises to zero, so there is no brake push at rest.
            if (State.AllowReverse)
            {
                TrackedForce(wheel, braking * AccelerationForce * Time.fixedDeltaTime * -forwardDirection, ForceType.Braking, ForceMode.VelocityChange);
            }
            else
            {
                float breakStrength = braking * BrakingForce * Time.fixedDeltaTime;
                var brakingForce = breakStrength * -wheel.linearVelocity.normalized;
                TrackedForce(wheel, brakingForce, ForceType.Braking, ForceMode.VelocityChange);
            }

            // `dirV` is the direction of travel and `dirR` the heading, both flattened onto the
            // ground plane.
            var dirV = Vector3.ProjectOnPlane(wheel.linearVelocity.normalized, collision.GroundNormal).normalized;
            var dirR = Vector3.ProjectOnPlane(forwardDirection, collision.GroundNormal).normalized;

            // These two calls only record directions in the replay and apply no force.
            TrackForce(wheel, ForceType.WheelVelocity, dirV);
            TrackForce(wheel, ForceType.Aim, forwardDirection);

            // The sideways part of the difference between heading and travel. It is zero when the
            // wheel rolls exactly where it points.
            var slip = Vector3.Project(dirR - dirV, rightDirection);
            // Negated here, and negated again when FixedUpdate applies `-SlipVelocity * SlipDrag`,
            // so the net force pushes travel toward the heading.
            result.SlipVelocity = -slip * SpeedXSlipDrag.Evaluate(wheel.linearVelocity.magnitude);
        }

        return result;
    }
    public bool inIntro;
    public bool inIntroPause;
    [System.NonSerialized]
    public int attemptCounter = 0;

    public void SaveCurrentCompletedReplay()
    {
        // Writes the completed replay as JSON under `replays/`, named with its frame count and a
        // local timestamp.
        if (currentCompletedReplay == null)
        {
            Debug.LogWarning("No replay to save!");
            return;
        }
        var jsonStr = FileManagement.GetJsonBytes(currentCompletedReplay);
        var tString = System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
        FileManagement.WriteUserFile($"replays/replay-level4-{currentCompletedReplay.FrameCount}-{tString}.json", jsonStr);
    }

    void PrintForcesUI(RigidbodyReplayFrame frame, string title)
    {
        var fontSettingsSmall = TextSettings.DefaultSmall();
        ClayUI.Text(title, fontSettingsSmall);
        for (int i = 0; i < frame.ForceCount; ++i)
        {
            var forceType = (ForceType)i;
            var forceName = System.Enum.GetName(typeof(ForceType), forceType);
            var forceValue = frame.GetForce(forceType, ref currentReplay.Memory);
            if (forceValue.sqrMagnitude < 0.01f) continue; // skip zero / small forces.
            fontSettingsSmall.color = Replay.ForceColors[i % Replay.ForceColors.Length];
            ClayUI.Text($"{forceName}: {forceValue} ({forceValue.magnitude:F3})", fontSettingsSmall);
        }
    }

    int replayPlaybackIndex = 0;
    public bool wantDebugReplayMode;
    /// <summary>
    /// Frames advanced per FixedUpdate during playback. The buttons set -2, 0, 1 or 2.
    /// </summary>
    int replayPlaybackSpeed;

    public void ReplayUI()
    {
        var fontSettingsSmall = TextSettings.DefaultSmall();
        if (IsInReplayMode && wantDebugReplayMode)
        {
            // sketchy global replay UI
            using (new Box("Replay").Sizing(Clay_SizingAxis.Fixed(20 * 19), Clay_SizingAxis.Fit(10, float.MaxValue)).DirectionVertical().BackgroundColor(Color.gray).Padding(10))
            {
                using (new Box("Header"))
                {
                    ClayUI.Text($"Replay ({currentReplay.CurrentFrameIdx} frames)", fontSettingsSmall);
                    ClayUI.Spacer();
                    if (ClayUI.ButtonSmall("x").wasClicked)
                    {
                        wantDebugReplayMode = false;
                        // Closing writes the viewed frame back into the rigidbodies, so physics
                        // resumes from it.
                        ApplyCurrentReplayFrame();
                    }
                }
                using (new Box("ReplayControls").ChildAlign(Clay_LayoutAlignmentX.Left, Clay_LayoutAlignmentY.CenterY).Gap(5))
                {
                    if (ClayUI.ButtonSmall("<<").wasClicked)
                    {
                        // Pressing a fast button again toggles back to paused.
                        replayPlaybackSpeed = replayPlaybackSpeed == -2 ? 0 : -2;
                    }
                    if (ClayUI.ButtonSmall(replayPlaybackSpeed == 0 ? "Play" : "Pause").wasClicked)
                    {
                        replayPlaybackSpeed = replayPlaybackSpeed == 0 ? 1 : 0;
                    }
                    if (ClayUI.ButtonSmall(">>").wasClicked)
                    {
                        replayPlaybackSpeed = replayPlaybackSpeed == 2 ? 0 : 2;
                    }
                    ClayUI.Text($"Frame {replayPlaybackIndex}", fontSettingsSmall);
                }
                using (new Box("ReplayControls2").ChildAlign(Clay_LayoutAlignmentX.Left, Clay_LayoutAlignmentY.CenterY).Gap(5))
                {
                    if (ClayUI.ButtonSmall("|<").wasClicked)
                    {
                        replayPlaybackSpeed = 0;
                        replayPlaybackIndex = 0;
                    }

                    if (ClayUI.ButtonSmall("<").wasClicked)
                    {
                        replayPlaybackIndex = Mathf.Max(0, replayPlaybackIndex - 1);
                    }
                    if (ClayUI.ButtonSmall(">").wasClicked)
                    {
                        // Clamped to the last recorded frame, which is `CurrentFrameIdx - 1`.
                        replayPlaybackIndex = Mathf.Min(replayPlaybackIndex + 1, currentReplay.CurrentFrameIdx - 1);
                    }
                    if (ClayUI.ButtonSmall(">|").wasClicked)
                    {
                        replayPlaybackIndex = Mathf.Max(0, currentReplay.CurrentFrameIdx - 1);
                    }
                }
                // `Max(0, …)` keeps the slider range valid when nothing has been recorded yet.
                ClayUI.SliderInt(new Box("ReplayProgressSlider").Sizing(Clay_SizingAxis.Grow(), Clay_SizingAxis.Fixed(30)), ref replayPlaybackIndex, 0, Mathf.Max(0, currentReplay.CurrentFrameIdx - 1));

                var frame = currentReplay.GetFrameAt(replayPlaybackIndex);
                PrintForcesUI(frame.BackWheel, "Back Wheel:");
                PrintForcesUI(frame.FrontWheel, "Front Wheel:");
                PrintForcesUI(frame.Body, "Body:");
            }
        }
    }

    void UpdateActionMaps()
    {
        // Runs every Update. Completion swaps gameplay controls for leaderboard controls, and any
        // other state swaps them back.
        if (IsLevelCompleted)
        {
            InputSettings.FindActionMap(GameplayActionMapName).Disable();
            InputSettings.FindActionMap(LeaderboardActionMapName).Enable();
        }
        else
        {
            InputSettings.FindActionMap(GameplayActionMapName).Enable();
            InputSettings.FindActionMap(LeaderboardActionMapName).Disable();
        }
    }

    void UpdateAnimation(float speed)
    {
        // The steering angle is set absolutely from the initial rotation each frame, then both
        // wheels spin about local forward by speed × dt × 100 degrees. For example, speed 10 at dt
        // 0.016 gives 16°.
        FrontWheelVisualization.transform.localRotation = FrontWheelVisInitialRotation * Quaternion.Euler(0f, forwardWheelAngle, 0f);
        TrackedEulerRotate(FrontWheelVisualization.transform, Vector3.forward * speed * Time.deltaTime * 100f, Space.Self);
        TrackedEulerRotate(BackWheelVisualization.transform, Vector3.forward * speed * Time.deltaTime * 100f, Space.Self);
    }

    void FixedUpdateAnimation(float speed, WheelUpdateResult frontUpdate, WheelUpdateResult backUpdate, float accelInput)
    {
        if (!CharacterAnimator)
        {
            return;
        }
        // Both slips are expressed in the front wheel's frame and their local x parts summed.
        Vector3 leftVelocity = FrontWheel.transform.InverseTransformDirection(frontUpdate.SlipVelocity);
        Vector3 rightVelocity = FrontWheel.transform.InverseTransformDirection(backUpdate.SlipVelocity);

        // Divided by 45, then split into two clamped channels. For example, a sum of 22.5 gives
        // LeanL 0.5 and LeanR 0, and a sum of -90 gives LeanR 1.
        float drift = (leftVelocity.x + rightVelocity.x) / 45f;
        CharacterAnimator.SetFloat("LeanL", Mathf.Clamp01(drift));
        CharacterAnimator.SetFloat("LeanR", Mathf.Clamp01(-drift));
    }

    void UpdateInput()
    {
        var velocity = Body.linearVelocity;
        float speed = velocity.magnitude;

        if (StormInput.GetButtonWasPressed(InputName.PrevCheckpoint))
        {
            // Queues a respawn at the start pose. FixedUpdate applies it.
            NextRespawnPos = new PosRot(ResetPos, ResetRot);
        }

        // Starts a jump only on ground, after the cooldown, and when no jump is running. Holding
        // the button past the cooldown can start another.
        if (StormInput.GetBool(InputName.Jump) && !IsJumping && IsOnGround && Time.time > State.LastJumpInput + JumpCooldown)
        {
            State.LastJumpInput = Time.time;
        }

        // Front wheel steering angle, in degrees, read by HandleWheel and UpdateAnimation.
        forwardWheelAngle = StormInput.GetFloat(InputName.Turn) * SpeedXTurnAngle.Evaluate(speed);

    }

    // New player state all around
    public void ResetRun(float customLockDuration = 0f)
    {
        // Any value of 0 or less falls back to `LockDuration`. Start passes 10000 to hold the
        // player during the intro.
        float lockDuration = customLockDuration > 0f ? customLockDuration : LockDuration;
        NextRespawnPos = new PosRot(ResetPos, ResetRot);
        if (currentLevel)
        {
            currentLevel.ResetLevel();
        }
        State = new PlayerState();
        State.LockedUntil = Time.time + lockDuration;
        // The run timer starts when the lock ends, so time spent locked is not counted.
        State.RunStartTime = State.LockedUntil;
        State.LastRunTime = 0f;
        State.SubmittedScore = false;
        // `float.MaxValue` means no ping is active. AddPingDevice sets an expiry and Update clears
        // it once that time passes.
        State.PingTimer = float.MaxValue;

        ReplaySystem.Instance.StopAllReplays();
        attemptCounter++;
        currentCompletedReplay = null;
        // Recording restarts with the new run, and the previous completed replay is dropped.
        currentReplay.Start();

        trackMeshFront.Clear();
        trackMeshBack.Clear();

        if (GlobalUI.instance)
        {
            GlobalUI.instance.gameMenuState = GameMenuState.Playing;
        }
    }

    void RespawnPlayer(Vector3 pos, Quaternion rot)
    {
        // Respawn position/rotation
        Body.transform.position = pos;
        Body.transform.rotation = rot;

        if (!Body.isKinematic)
        {
            Body.angularVelocity = Vector3.zero;
            Body.linearVelocity = Vector3.zero;
        }

        FrontWheel.transform.position = Body.transform.TransformPoint(FrontWheelOffsetPos);
        BackWheel.transform.position = Body.transform.TransformPoint(RearWheelOffsetPos);
        FrontWheel.transform.rotation = rot;
        BackWheel.transform.rotation = rot;

        if (!FrontWheel.isKinematic)
        {
            FrontWheel.angularVelocity = Vector3.zero;
            FrontWheel.linearVelocity = Vector3.zero;
        }

        if (!BackWheel.isKinematic)
        {
            BackWheel.angularVelocity = Vector3.zero;
            BackWheel.linearVelocity = Vector3.zero;
        }

        // Same placement formula LateUpdate uses at low speed, so the first camera frame after a
        // respawn does not jump.
        Cam.transform.position = Body.transform.position + Quaternion.LookRotation(Body.transform.forward, Vector3.up) * CameraBaseOffset;
        Cam.transform.LookAt(LookTargetPosition, Vector3.up);

        TailAnim.Reset();
    }

    // Level-related player state
    void UpdateLevel(Level level)
    {
        // The `LastRunTime == 0` guard handles completion once per run. `lastRun > 0` skips
        // completion reported before the lock ended, since RunStartTime equals LockedUntil.
        if (level.isCompleted && State.LastRunTime == 0f)
        {
            var lastRun = Time.time - State.RunStartTime;
            if (lastRun > 0f)
            {
                Debug.Log("player finished!");
                State.LastRunTime = lastRun;
                SaveGameSystem.Instance.UpdateGoalFound(level.lastGoal.id.ToGuid());

                currentCompletedReplay = new();
                // A null `lastGoal` is tolerated for the name here, but the line above already
                // reads `lastGoal.id`.
                currentCompletedReplay.FillReplay(currentReplay, UserManagement.GetUserDisplayName(), level.lastGoal?.name ?? "unknown goal", UserManagement.GetSteamID());
                SaveCurrentCompletedReplay();
            }
        }
    }

    public float trackUpdateRate = 0.05f;
    /// <summary>
    /// Minimum spacing between committed track points. Below it, the last point slides along with
    /// the wheel instead of a new one being added.
    /// </summary>
    public float trackVertexDistance = 0.1f;

    void TrackGroundCheck(Rigidbody wheel, TrackMesh trackMesh, float smallOffset)
    {
        Vector3 wheelPos = wheel.position + -wheel.transform.up * WheelSize;
        Vector3 wheelNormal = wheel.transform.up;
        int wheelFlags = 0;
        if (Physics.Raycast(wheel.position, -wheel.transform.up, out var hit, WheelSize, GroundLayers.value, QueryTriggerInteraction.Ignore))
        {
            wheelPos = hit.point + hit.normal * smallOffset;
            wheelNormal = hit.normal;
            wheelFlags = 1;
        }

        float dist = 0;
        if (trackMesh.worldPositions.Length >= 2)
        {
            dist = Vector3.Distance(trackMesh.worldPositions[^1], trackMesh.worldPositions[^2]);
        }
        if (trackMesh.worldPositions.Length >= 2 && dist < trackVertexDistance)
        {
            trackMesh.worldPositions[^1] = wheelPos;
            trackMesh.worldNormals[^1] = wheelNormal;
            trackMesh.flags[^1] = wheelFlags;

            float dist2 = 0;
            if (trackMesh.worldPositions.Length >= 2)
            {
                dist2 = Vector3.Distance(trackMesh.worldPositions[^1], trackMesh.worldPositions[^2]);
            }
            // Each point stores the cumulative distance up to it. With fewer than two points the
            // first entry is the running total plus 0.
            trackMesh.distances[^1] = trackMesh.totalDistanceTraveled + dist2;
        }
        else
        {
            // Adds the now-finished last segment to the total before the new point is appended.
            trackMesh.totalDistanceTraveled += dist;

            trackMesh.worldPositions.Add(wheelPos);
            trackMesh.worldNormals.Add(wheelNormal);
            trackMesh.flags.Add(wheelFlags);

            float dist2 = 0;
            if (trackMesh.worldPositions.Length >= 2)
            {
                dist2 = Vector3.Distance(trackMesh.worldPositions[^1], trackMesh.worldPositions[^2]);
            }
            trackMesh.distances.Add(trackMesh.totalDistanceTraveled + dist2);
        }
    }

    void UpdateTracks()
    {
        // The track vertices are built in world coordinates, so both mesh objects are kept at the
        // origin with no rotation.
        trackMeshFilterFront.transform.position = Vector3.zero;
        trackMeshFilterFront.transform.rotation = Quaternion.identity;
        trackMeshFilterBack.transform.position = Vector3.zero;
        trackMeshFilterBack.transform.rotation = Quaternion.identity;
        if (IsLocked)
        {
            return;
        }

        // Different lifts keep the front and back strips at slightly different heights where they
        // overlap.
        TrackGroundCheck(FrontWheel, trackMeshFront, 0.001f);
        TrackGroundCheck(BackWheel, trackMeshBack, 0.002f);

        UpdateTrackMesh(trackMeshFilterFront, trackMeshFront, 0.05f);
        UpdateTrackMesh(trackMeshFilterBack, trackMeshBack, 0.1f);
    }

    void UpdateTrackMesh(MeshFilter trackMeshFilter, TrackMesh trackMesh, float trackWidth)
    {
        if (trackMeshFilter == null)
        {
            return;
        }

        // The positions and normals lists must have equal lengths. A mismatch is logged and no
        // mesh is built.
        if (trackMesh.worldNormals.Length != trackMesh.worldPositions.Length)
        {
            Debug.LogError($"track mesh on obj {trackMeshFilter.gameObject} has {trackMesh.worldPositions.Length} positions but {trackMesh.worldNormals.Length} normals!");
            return;
        }

        // At least two points are needed to make a segment.
        if (trackMesh.worldPositions.Length <= 1)
        {
            return;
        }

        if (trackMeshFilter.mesh == null)
        {
            trackMeshFilter.mesh = new Mesh();
            trackMeshFilter.mesh.name = "track mesh";
        }

        // The job runs synchronously on the main thread via `Run`, writing straight into the
        // mesh's vertex streams 0–2.
        var meshDataArray = Mesh.AllocateWritableMeshData(1);
        var meshData = meshDataArray[0];
        {
            meshData.SetVertexBufferParams(trackMesh.worldPositions.Length * 2,
                new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float32, 3, 0),
                new VertexAttributeDescriptor(VertexAttribute.Normal, VertexAttributeFormat.Float32, 3, 1),
                new VertexAttributeDescriptor(VertexAttribute.TexCoord0, VertexAttributeFormat.Float32, 2, 2));

            var vertexBuffer = meshData.GetVertexData<float3>(0);
            var normalBuffer = meshData.GetVertexData<float3>(1);
            var uvBuffer = meshData.GetVertexData<float2>(2);

            var positionJob = new CalcTrackPositionsJob()
            {
                inPositionsWorld = trackMesh.worldPositions.AsArray(),
                inNormalsWorld = trackMesh.worldNormals.AsArray(),
                inDistances = trackMesh.distances.AsArray(),
                inFlags = trackMesh.flags.AsArray(),
                trackWidth = trackWidth,
                outVertexBuffer = vertexBuffer,
                outNormalBuffer = normalBuffer,
                outUvBuffer = uvBuffer,
            };
            positionJob.Run();

            // `Max` guards the zero-segment case, although the early return above already requires
            // two points.
            meshData.SetIndexBufferParams(Mathf.Max((trackMesh.worldPositions.Length - 1) * 6, 0), IndexFormat.UInt16);
            var indexBuffer = meshData.GetIndexData<ushort>();

            var indicesJob = new CalcTrackIndicesJob()
            {
                inPositionsWorld = trackMesh.worldPositions.AsArray(),
                outIndexBuffer = indexBuffer
            };
            indicesJob.Run();

            meshData.subMeshCount = 1;
            meshData.SetSubMesh(0, new SubMeshDescriptor(0, indexBuffer.Length, MeshTopology.Triangles));

            // Applying the data also disposes it. Bounds are then recomputed because the streams
            // were written directly.
            Mesh.ApplyAndDisposeWritableMeshData(meshDataArray, trackMeshFilter.mesh);
            trackMeshFilter.mesh.RecalculateBounds();
        }
    }

    void FixedUpdateAudio(float speed, float frontSlip, float backSlip, float accelInput)
    {
        // New Audio stuff
        SendRTCPToAll(SpeedRTCP, Mathf.Min(100, speed));
        SlideRTCP.SetValue(FrontWheel.gameObject, Mathf.Min(100, frontSlip * 10));
        SlideRTCP.SetValue(BackWheel.gameObject, Mathf.Min(100, backSlip * 10));

        OnGroundRTCP.SetValue(Body.gameObject, IsOnGround ? 100 : 0);
        OnGroundRTCP.SetValue(FrontWheel.gameObject, IsFrontOnGround ? 100 : 0);
        OnGroundRTCP.SetValue(BackWheel.gameObject, IsRearOnGround ? 100 : 0);
        OnGroundRTCP.SetGlobalValue(IsOnGround ? 100 : 0);

        bool isAccelerating = accelInput >= 0.1f;

        // `gear` counts the thresholds already passed. `gearProgression` is speed divided by the
        // first threshold not yet reached. With Gears [10, 20, 30] and speed 15: gear 1,
        // progression 0.75, ×0.8 = 0.6, plus 0.2 when accelerating gives 80. Gears must have at
        // least one entry because `Gears[0]` is read first.
        int gear = 0;
        float rawTargetGear = speed;
        float gearProgression = speed / Gears[0];
        for (int i = 0; i < Gears.Length; i++)
        {
            if (rawTargetGear < Gears[i])
            {
                gearProgression = speed / Gears[i];
                break;
            }
            gear++;
        }

        // Above every threshold, progression stays at speed / `Gears[0]`. For example, speed 40
        // gives 3.2, which is clamped to 100 below.
        gearProgression *= 0.8f;

        float targetGear = isAccelerating ? gearProgression + 0.2f : gearProgression;

        float targetValue;
        // RPM is 0 while locked, follows the gear ratio on ground, and in the air is full or zero
        // depending only on throttle.
        if (IsLocked)
        {
            targetValue = 0;
        }
        else if (IsOnGround)
        {
            targetValue = targetGear * 100;
        }
        else
        {
            targetValue = isAccelerating ? 100 : 0;
        }
        targetValue = Mathf.Clamp(targetValue, 0, 100);

        RpmRTCP.SetValue(Body.gameObject, targetValue);
    }

    // Util functions

    void TrackForce(Rigidbody rb, ForceType fType, Vector3 force)
    {
        // Stores the vector in the current replay frame's slot for the matching rigidbody, chosen
        // by reference. Any other body only logs a warning.
        if( rb == Body )
        {
            currentReplay.GetCurrentFrame().Body.SetForce(fType, ref currentReplay.Memory, force);
        }
        else if( rb == FrontWheel )
        {
            currentReplay.GetCurrentFrame().FrontWheel.SetForce(fType, ref currentReplay.Memory, force);
        }
        else if( rb == BackWheel )
        {
            currentReplay.GetCurrentFrame().BackWheel.SetForce(fType, ref currentReplay.Memory, force);
        }
        else
        {
            Debug.LogWarning("Unknown rigidbody " + rb.name + "!");
        }
    }

    void TrackedForce(Rigidbody rb, Vector3 force, ForceType fType, ForceMode mode = ForceMode.Acceleration)
    {
        // Records the vector as passed, before the force mode changes how it acts.
        rb.AddForce(force, mode);
        TrackForce(rb, fType, force);
    }

    void TrackedTorque(Rigidbody rb, Vector3 torque, ForceType fType, ForceMode mode = ForceMode.Acceleration)
    {
        // Torques are recorded in the same per-body force table as forces.
        rb.AddTorque(torque, mode);
        TrackForce(rb, fType, torque);
    }

    void TrackedEulerRotate(Transform tf, Vector3 rotation, Space space = Space.Self)
    {
        // Rotates in degrees. Unlike TrackedForce, nothing is written to the replay.
        tf.Rotate(rotation, space);
    }

    [Header("Debug")]
    public string DebugText = "";
    public bool debugFront = true;
    public bool debugBody = true;
    public bool debugBack = true;

    // Replay stuff
    private Replay currentReplay = new Replay(360000);

    void DrawTrackedForces(RigidbodyReplayFrame frame)
    {
        for (int i = 0; i < frame.ForceCount; ++i)
        {
            var forceType = (ForceType)i;
            Vector3 Force = frame.GetForce(forceType, ref currentReplay.Memory);
            var replayColor = Replay.ForceColors[i % Replay.ForceColors.Length];
            var typeName = System.Enum.GetName(typeof(ForceType), forceType);

            Debug.DrawRay(frame.Position, Force, replayColor);
        }
    }
    void ApplyCurrentReplayFrame()
    {
        // Makes the bodies non-kinematic so the frame's state can be written into them.
        var frame = currentReplay.GetFrameAt(replayPlaybackIndex);

        Body.isKinematic = false;
        BackWheel.isKinematic = false;
        FrontWheel.isKinematic = false;

        frame.Body.WriteToRigidbody(Body);
        frame.BackWheel.WriteToRigidbody(BackWheel);
        frame.FrontWheel.WriteToRigidbody(FrontWheel);

        // Moves the recording cursor to just after the viewed frame, so recording continues from
        // there.
        currentReplay.CurrentFrameIdx = replayPlaybackIndex + 1;
    }

    public void SetDebugReplayMode(bool state)
    {
        // Entering the mode starts on the newest recorded frame. Leaving it restores that viewed
        // frame into physics.
        wantDebugReplayMode = state;
        if (wantDebugReplayMode)
        {
            replayPlaybackIndex = Mathf.Max(currentReplay.CurrentFrameIdx - 1, 0);
        }
        if (!wantDebugReplayMode)
        {
            ApplyCurrentReplayFrame();
        }
    }

    ////  Global-ish functions ////
    void Start()
    {
        // A duplicate Player only logs this error, then takes over `instance`.
        if (instance != null)
        {
            Debug.LogError("Multiple players!");
        }
        instance = this;

        LeaderboardInstance.Load();

        // Cache respawn position/rotation
        ResetPos = Body.transform.position;
        ResetRot = Body.transform.rotation;

        // Relative wheel offset position
        FrontWheelOffsetPos = Body.transform.InverseTransformPoint(FrontWheel.transform.position);
        RearWheelOffsetPos = Body.transform.InverseTransformPoint(BackWheel.transform.position);

        // Get default front wheel rotation
        FrontWheelVisInitialRotation = FrontWheelVisualization.transform.localRotation;

        attemptCounter = 0;
        // ResetRun also queues a respawn, but RespawnPlayer is called right away so the camera and
        // wheels are placed before the first frame.
        ResetRun(10000f);
        RespawnPlayer(ResetPos, ResetRot);

        inIntro = true;

        CharacterAnimator.SetTrigger("Intro");

        if (engineStartEvent != null)
        {
            engineStartEvent.Post(Body.gameObject);
        }
    }

    /// <summary>
    /// Posts the suspension sound when the collision's relative velocity, in body space, exceeds 10
    /// upward.
    /// </summary>
    public void CollisionDetected(Collision collision, GameObject source)
    {
        var localCollisionForce = Body.transform.InverseTransformDirection(collision.relativeVelocity);
        if (localCollisionForce.y > 10f)
        {
            suspensionHitEvent.Post(source);
        }
    }

    public void AddPingDevice(float duration)
    {
        State.PingTimer = Time.time + duration;
    }

    void Update()
    {
        if (StormInput.GetButtonWasPressed(InputName.Reset))
        {
            // Resetting from the intro pause also ends the pause and uses a short 1 s lock.
            if (inIntroPause)
            {
                inIntroPause = false;
                ResetRun(1f);
            }
            else
            {
                ResetRun();
            }
        }

        if (Keyboard.current.f3Key.wasPressedThisFrame)
        {
            SetDebugReplayMode(!wantDebugReplayMode);
        }

        if (IsInReplayMode)
        {
            var replay = currentReplay.GetFrameAt(replayPlaybackIndex);
            if (debugBack) DrawTrackedForces(replay.BackWheel);
            if (debugFront) DrawTrackedForces(replay.FrontWheel);
            if (debugBody) DrawTrackedForces(replay.Body);

            // After completion, playback always runs at normal speed.
            if (IsLevelCompleted)
            {
                replayPlaybackSpeed = 1;
            }
        }
        else
        {
            // Outside replay mode the index is held at 0, so automatic playback after completion
            // starts from the first frame.
            replayPlaybackIndex = 0;
        }

        if (Time.time >= State.PingTimer)
        {
            State.PingTimer = float.MaxValue;
        }

        if (currentLevel)
        {
            UpdateLevel(currentLevel);
        }

        UpdateActionMaps();

        // Don't respond to input when
        if (IsLocked || IsMenuOpen)
        {
            return;
        }

        UpdateInput();
        UpdateAnimation(Body.linearVelocity.magnitude);
        UpdateTracks();

        UpdateAudioRaycast();

        // The signed accel axis is split into two 0–100 channels. For example, -0.5 gives accel 0
        // and braking 50.
        SendRTCPToAll(AccelRTCP, Mathf.Clamp01(StormInput.GetFloat(InputName.Accel)) * 100);
        SendRTCPToAll(BrakingRTCP, Mathf.Clamp01(-StormInput.GetFloat(InputName.Accel)) * 100);
    }

    void LateUpdate()
    {
        if (!Cam)
        {
            return;
        }

        var velocity = Body.linearVelocity;
        float speed = velocity.magnitude;

        // True on the frame the intro ends. The position is saved and restored so disabling the
        // animator does not move the camera.
        bool cameraWillWarp = CamAnimator.enabled && !inIntro;
        var prevPos = Cam.transform.position;
        CamAnimator.enabled = inIntro;
        CamAnimator.speed = inIntroPause ? 0f : 1f;
        CharacterAnimator.speed = inIntroPause ? 0f : 1f;

        if (cameraWillWarp)
        {
            Cam.transform.position = prevPos;
        }

        if (!inIntro)
        {
            // Below speed 10 the camera follows the body's heading instead of its velocity
            // direction.
            Vector3 dir = speed >= 10f ? velocity.normalized : Body.transform.forward;
            Vector3 desiredCamPos = Body.transform.position + Quaternion.LookRotation(dir, Vector3.up) * CameraBaseOffset;
            Cam.transform.position = Util.ExpDecay(Cam.transform.position, desiredCamPos, CamSpeed, Time.deltaTime);
            Quaternion lookAt = Quaternion.LookRotation(LookTargetPosition - Cam.transform.position, Vector3.up);
            // A slow turn (rate 1) while locked outside replay, otherwise rate 30. For example, 30
            // × 0.016 gives a 0.48 lerp factor per frame.
            float camLerpSpeed = IsLocked && !IsInReplayMode ? 1f : 30f;
            Cam.transform.rotation = Quaternion.Lerp(Cam.transform.rotation, lookAt, Time.deltaTime * camLerpSpeed);
        }
    }

    void FixedUpdate()
    {
        if (IsRecordingReplay)
        {
            currentReplay.StartFrame();
        }

        if (NextRespawnPos != null)
        {
            RespawnPlayer(NextRespawnPos.Position, NextRespawnPos.Rotation);
            NextRespawnPos = null;
        }

        // run the replay system
        ReplaySystem.Instance.UpdateReplays(currentReplay.CurrentFrameIdx);

        // While locked, all three bodies are frozen and the joints detached, so queued respawns
        // and replay writes are not fought by physics.
        Body.isKinematic = IsLocked;
        FrontWheel.isKinematic = IsLocked;
        BackWheel.isKinematic = IsLocked;
        FrontJoint.connectedBody = IsLocked ? null : Body;
        BackJoint.connectedBody = IsLocked ? null : Body;

        var frontHit = WheelRaycast(FrontWheel.transform, WheelSize);
        var backHit = WheelRaycast(BackWheel.transform, WheelSize);
        // These flags are refreshed only here and are read by Update, audio, input and the
        // properties above.
        isFrontOnGround = frontHit.OnGround;
        isRearOnGround = backHit.OnGround;

        // raycast to check whether the body is near the ground
        {
            // Casts 5 rays (i from 0 to 4), each 1 unit down, spread from 1 unit behind to 1 unit
            // ahead of the body's centre. For example, i = 1 gives an offset of -0.5.
            int bodyRaycasts = 4;
            isBodyNearGround = false;
            for (int i = 0; i <= bodyRaycasts; ++i)
            {
                float raycastLength = 2f;
                float frac = (float)i / bodyRaycasts;
                if (Physics.Raycast(Body.transform.position + Body.transform.forward * (-0.5f * raycastLength + (frac * raycastLength)), Vector3.down, 1f, (int)GroundLayers))
                {
                    isBodyNearGround = true;
                    break;
                }
            }
        }

        // Debug tint: white when grounded or upright, red otherwise.
        if (frontWheelRenderer)
        {
            frontWheelRenderer.material.SetColor("_Tint", IsFrontOnGround ? Color.white : Color.red);
        }
        if (backWheelRenderer)
        {
            backWheelRenderer.material.SetColor("_Tint", IsRearOnGround ? Color.white : Color.red);
        }
        if (bodyRenderer)
        {
            bodyRenderer.material.SetColor("_Tint", !IsFallenOver ? Color.white : Color.red);
        }

        float accelInput = StormInput.GetFloat(InputName.Accel);

        // Completion forces full braking. Otherwise only the negative part of the accel axis
        // brakes.
        float breakInput = IsLevelCompleted ? 1f : -Mathf.Min(accelInput, 0f);
        float accel = Mathf.Max(0, accelInput);
        float tiltForwardInput = StormInput.GetFloat(InputName.TiltForward);
        float tiltSidewaysInput = StormInput.GetFloat(InputName.TiltSideways);

        float speed = Body.linearVelocity.magnitude;
        bool isTiltingInAir = Mathf.Abs(tiltSidewaysInput) > 0.1f;

        WheelUpdateResult frontUpdate = new();
        WheelUpdateResult backUpdate = new();
        {
            if (!IsLocked)
            {
                frontUpdate = HandleWheel(FrontWheel, frontHit, forwardWheelAngle, accel * FrontAccelDistribution, breakInput * FrontBreakDistribution, tiltForwardInput);
                backUpdate = HandleWheel(BackWheel, backHit, 0f, accel * (1f - FrontAccelDistribution), breakInput * (1f - FrontBreakDistribution), tiltForwardInput);

                // Applies the sideways drag returned by HandleWheel. The rear wheel's drag is
                // multiplied by `RearDragRatio`.
                TrackedForce(FrontWheel, -frontUpdate.SlipVelocity * SlipDrag, ForceType.Slip);
                TrackedForce(BackWheel, -backUpdate.SlipVelocity * RearDragRatio * SlipDrag, ForceType.Slip);

                // Compute and apply turn torque
                if (IsOnGround)
                {
                    float targetTurn = StormInput.GetFloat(InputName.Turn) * SpeedXTurnAngle.Evaluate(speed);
                    // Yaw torque uses the same curve as the steering angle. It is applied directly
                    // and is not recorded in the replay.
                    Body.AddRelativeTorque(new Vector3(0, targetTurn, 0), ForceMode.Acceleration);
                }

                // Apply ground downforce
                if (IsOnGround && !IsFallenOver && !IsJumping)
                {
                    // The front wheel gets three times the rear's downforce, pressed along each
                    // wheel's own down.
                    TrackedForce(FrontWheel, GroundEffectStrength * 3f * -FrontWheel.transform.up, ForceType.Downforce, ForceMode.Acceleration);
                    TrackedForce(BackWheel, GroundEffectStrength * -BackWheel.transform.up, ForceType.Downforce, ForceMode.Acceleration);
                }

                // Apply jumping force on body
                if (IsJumping)
                {
                    Vector3 dir = Body.transform.up;
                    // `Dot(up, down)` is `-up.y`, so unless the body is mostly upside down the
                    // push is blended halfway toward world up. For example, a body tilted 90°
                    // jumps at 45°.
                    if (Vector3.Dot(Body.transform.up, Vector3.down) < 0.5f)
                    {
                        dir = Vector3.Lerp(Body.transform.up, Vector3.up, 0.5f).normalized;
                    }
                    // The strength curve is evaluated at the time elapsed since the jump input.
                    TrackedForce(Body, JumpForce * JumpStrengthCurve.Evaluate(Time.time - State.LastJumpInput) * dir, ForceType.Jump, ForceMode.Acceleration);
                }

                if (IsDucking)
                {
                    TrackedForce(Body, DuckForce * Vector3.down, ForceType.Crouch, ForceMode.Acceleration);
                }

                // Upright the body by using the ground normal
                var leftVelocity = FrontWheel.transform.InverseTransformDirection(frontUpdate.SlipVelocity);
                var rightVelocity = FrontWheel.transform.InverseTransformDirection(backUpdate.SlipVelocity);
                // On ground only roll is frozen. In the air all rotation is frozen, and the body
                // is turned directly through its transform below.
                Body.constraints = IsOnGround ? RigidbodyConstraints.FreezeRotationZ : RigidbodyConstraints.FreezeRotation;


                if (IsOnGround)
                {
                    // The averaged ground normal is rolled by three times the summed sideways
                    // slip, in degrees, and the body is eased toward it by `fixedDeltaTime ×
                    // UprightStrength`. For example, 0.02 × 1 gives 2% per step. Normals more than
                    // 80° from vertical are ignored.
                    if (speed < 10f || !IsFallenOver)
                    {
                        var normal = Vector3.Lerp(frontHit.GroundNormal, backHit.GroundNormal, 0.5f).normalized;
                        normal = Quaternion.AngleAxis((leftVelocity.x + rightVelocity.x) * 3, Body.transform.forward) * normal;
                        if (Vector3.Angle(normal, Vector3.up) < 80f)
                        {
                            Body.transform.rotation = Quaternion.Lerp(Body.transform.rotation, Quaternion.LookRotation(Body.transform.forward, normal), Mathf.Clamp01(Time.fixedDeltaTime * UprightStrength));
                        }
                    }
                }

                // Recovery for a body lying nearly flat on its side (`up.y < 0.05`). It runs even
                // when no wheel is grounded.
                if (IsFallenOver && Body.transform.up.y < 0.05f)
                {
                    var normal = Vector3.Lerp(frontHit.GroundNormal, backHit.GroundNormal, 0.5f).normalized;
                    normal = Quaternion.AngleAxis((leftVelocity.x + rightVelocity.x) * 3, Body.transform.forward) * normal;
                    if (Vector3.Angle(normal, Vector3.up) < 80f)
                    {
                        Body.transform.rotation = Quaternion.Lerp(Body.transform.rotation, Quaternion.LookRotation(Body.transform.forward, normal), Mathf.Clamp01(Time.fixedDeltaTime * UprightStrength));
                    }
                }

                // A grounded wheel gets limited travel along the joint's x axis. An airborne wheel
                // is locked.
                FrontJoint.xMotion = IsFrontOnGround ? ConfigurableJointMotion.Limited : ConfigurableJointMotion.Locked;
                BackJoint.xMotion = IsRearOnGround ? ConfigurableJointMotion.Limited : ConfigurableJointMotion.Locked;

                // Damping is low on ground and higher in the air.
                Body.angularDamping = FrontWheel.angularDamping = BackWheel.angularDamping = IsOnGround ? 0.05f : 1f;
                Body.linearDamping = FrontWheel.linearDamping = BackWheel.linearDamping = IsOnGround ? 0.0f: 0.3f;

                if (IsOnGround)
                {
                    wasTiltingInAir = false;
                }
                else if (isTiltingInAir && !wasTiltingInAir)
                {
                    airTurnStartTime = Time.time;
                    wasTiltingInAir = true;
                }

                if (!IsOnGround)
                {
                    // In the air, tilt inputs pitch and roll the body in degrees per step. Yaw
                    // turns it toward the sideways part of its velocity, with the sign flipped
                    // when moving backward. Sideways roll is scaled by AirTurnCurve over the time
                    // since the tilt began.
                    var localVelocityDir = Body.transform.InverseTransformDirection(Body.linearVelocity.normalized);
                    float alignDir = localVelocityDir.z < 0f ? -localVelocityDir.x : localVelocityDir.x;
                    TrackedEulerRotate(Body.transform, new Vector3(tiltForwardInput * TiltForwardForce, alignDir * FlyAlignForce, tiltSidewaysInput * TiltSidewaysForce * AirTurnCurve.Evaluate(Time.time - airTurnStartTime)) * Time.fixedDeltaTime);
                }
                else if (!isFrontOnGround && isRearOnGround)
                {
                    // With only the rear wheel grounded, only forward tilt input applies torque.
                    // With only the front grounded, only backward tilt does.
                    TrackedTorque(Body, Mathf.Max(0f, tiltForwardInput) * TiltForwardForce * Body.transform.right, ForceType.TiltForward);
                }
                else if (isFrontOnGround && !isRearOnGround)
                {
                    TrackedTorque(Body, Mathf.Min(0f, tiltForwardInput) * TiltForwardForce * Body.transform.right, ForceType.TiltForward);
                }

                // Reverse is allowed near standstill and disallowed once forward speed passes 0.5.
                // Between the two, the previous value is kept.
                if (Body.linearVelocity.magnitude < 0.1f)
                {
                    State.AllowReverse = true;

                }
                else if (Vector3.Dot(Body.linearVelocity, Body.transform.forward) > 0.5f)
                {
                    State.AllowReverse = false;
                }
            }
        }

        // Handle audio based on update results
        FixedUpdateAudio(speed, frontUpdate.SlipVelocity.magnitude, backUpdate.SlipVelocity.magnitude, accelInput);

        // Animation updates, based on body movement/input
        FixedUpdateAnimation(speed, frontUpdate, backUpdate, accelInput);

        if (IsInReplayMode)
        {
            var replay = currentReplay.GetFrameAt(replayPlaybackIndex);
            replay.Body.WriteToRigidbody(Body);
            replay.FrontWheel.WriteToRigidbody(FrontWheel);
            replay.BackWheel.WriteToRigidbody(BackWheel);
            replayPlaybackIndex = replayPlaybackIndex + replayPlaybackSpeed;
            if (replayPlaybackIndex >= currentReplay.CurrentFrameIdx)
            {
                replayPlaybackIndex = 0;
            }
            if (replayPlaybackIndex < 0)
            {
                replayPlaybackIndex = Mathf.Max(0, currentReplay.CurrentFrameIdx - 1);
            }
        }

        if (IsRecordingReplay)
        {
            currentReplay.GetCurrentFrame().Body.LoadFromRigidbody(Body);
            currentReplay.GetCurrentFrame().FrontWheel.LoadFromRigidbody(FrontWheel);
            currentReplay.GetCurrentFrame().BackWheel.LoadFromRigidbody(BackWheel);
            currentReplay.NextFrame();
        }
    }

    void OnDestroy()
    {
        // Releases the replay's memory and clears the static reference.
        currentReplay.Dispose();
        instance = null;
    }

    /// <summary>
    /// Optional debug renderers tinted in FixedUpdate. Null entries are skipped.
    /// </summary>
    public MeshRenderer frontWheelRenderer;
    public MeshRenderer backWheelRenderer;
    public MeshRenderer bodyRenderer;
}
