/*
 * Builds the contents of scenes by hand. Register hooks SceneManager.sceneLoaded, and the handler
 * builds either the bootstrap scene's input and global UI object or the level's ground, goals,
 * marker, ping pickup, ghosts, player and effects; any other scene gets nothing. Each builder
 * creates objects through Make, adds and fills components, then activates the top object so that
 * component Awake runs with its fields already set. The bootstrap must be built before the level,
 * because the player reads its input asset from GlobalUI.instance. The action map names are shared
 * with Host, which drives the same actions by name.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.VFX;

/// <summary>
/// Stands in for Unity loading the game's scenes, which are not part of the scripts: when a scene
/// loads, this builds the objects it would hold. Each object is made inactive, filled, then
/// activated, so its Awake sees its fields set.
/// </summary>
public static class SceneBuilder
{
    public const string Bootstrap = "Bootstrap";
    public const string MainMenu = "MainMenu";
    public const string Level = "Level";
    const string GameplayMap = "Gameplay";
    const string LeaderboardMap = "Leaderboard";
    /// <summary>
    /// This is the ground's layer; BuildPlayer's mask 1 &lt;&lt; 6 = 64 selects this layer alone.
    /// </summary>
    const int GroundLayer = 6;

    /// <summary>
    /// The order matters to Host.Set and to the bindings: each input name lists its actions in this
    /// order of maps.
    /// </summary>
    public static readonly string[] ActionMaps = { "UI", GameplayMap, LeaderboardMap };
    /// <summary>
    /// The id is a constant, so the level gets the same id on every load.
    /// </summary>
    static readonly Guid LevelId = new Guid("6f1c2a8e-3b7d-4c55-9e0a-1d2f3a4b5c6d");

    public static void Register()
    {
        // Each call adds another handler, so Register must run once or every scene would be built
        // twice.
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (scene.name == Bootstrap) BuildBootstrap();
            if (scene.name == Level) BuildLevel();
        };
    }

    /// <summary>
    /// An object under an inactive parent stays active itself and wakes with its parent; any other
    /// is made inactive until the builder activates it.
    /// </summary>
    static GameObject Make(string name, Vector3 position, Transform parent = null)
    {
        var go = new GameObject(name);
        // With worldPositionStays false, position is taken as local to the parent; a null parent
        // leaves the object at the root.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        // For example, Dust under the already active back wheel is switched off here, and
        // BuildLevel activates it once its particle system and trail are added.
        if (go.activeInHierarchy) go.SetActive(false);
        return go;
    }

    static void Box(GameObject go, Vector3 size, bool isTrigger)
    {
        var box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = isTrigger;
    }

    /// <summary>
    /// A trigger box across the track, z metres ahead of the start.
    /// </summary>
    static GameObject Trigger(string name, float z)
    {
        // The 20 by 3 by 1 box centred 1.5 up spans y 0 to 3, from the ground's top surface
        // upward, and x -10 to 10, half of the ground's 40-metre width.
        var go = Make(name, new Vector3(0f, 1.5f, z));
        Box(go, new Vector3(20f, 3f, 1f), true);
        return go;
    }

    static Material NewMaterial(string shader) => new Material(Shader.Find(shader));
    /// <summary>
    /// The curve has keys at times 0 and 1 with the same value, and Unity's default clamped
    /// wrapping reads that value at any other time too.
    /// </summary>
    static AnimationCurve Flat(float value) => AnimationCurve.Constant(0f, 1f, value);
    static AK.Wwise.Event Sound(string name) => new AK.Wwise.Event { Name = name };
    static AK.Wwise.RTPC Parameter(string name) => new AK.Wwise.RTPC { Name = name };

    /// <summary>
    /// The bootstrap scene: GlobalUI and StormInput on one object, with the input asset.
    /// </summary>
    static void BuildBootstrap()
    {
        var go = Make("GlobalUI", Vector3.zero);
        // Gameplay gets an action for every InputName and Leaderboard only Reset and Menu, so
        // those two names live in two maps. The UI map's actions match no InputName and stay out
        // of the bindings.
        var asset = new InputActionAsset { name = "Controls" };
        var ui = asset.AddActionMap("UI");
        foreach (var action in new[] { "Click", "Submit", "Navigate" }) ui.AddAction(action);
        var gameplay = asset.AddActionMap(GameplayMap);
        foreach (var name in Enum.GetNames<InputName>()) gameplay.AddAction(name);
        var leaderboard = asset.AddActionMap(LeaderboardMap);
        leaderboard.AddAction(nameof(InputName.Reset));
        leaderboard.AddAction(nameof(InputName.Menu));

        var global = go.AddComponent<GlobalUI>();
        global.sceneState = SceneState.Initializing;
        global.mainMenuScene = MainMenu;
        global.levelScenes = new[] { Level };
        global.inputActionAsset = asset;
        // The curve rises from 0 to 1 by the halfway point and falls back to 0 at the end.
        global.fadeAnimation = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
        global.textOpacityFadeCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        global.textLocationFadeCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        global.screenFadeMaterial = NewMaterial("ScreenFade");
        global.fonts = new[] { new Font("Placeholder") };
        global.textures = new[] { "XboxSeriesX_View", "XboxSeriesX_LT", "XboxSeriesX_RT", "XboxSeriesX_B" }
            .Select(name => new Texture2D(64, 64) { name = name }).ToArray();
        global.defaultColors = new DefaultColors
        {
            buttonBGDefault = new Color(0.2f, 0.2f, 0.25f),
            buttonBGHover = new Color(0.35f, 0.35f, 0.45f),
            buttonBGActive = new Color(0.5f, 0.5f, 0.7f),
            buttonBorder = Color.black,
            panelBackground = new Color(0.1f, 0.1f, 0.12f, 0.9f),
        };
        global.gameplayMusicStart = Sound("Play_Music");
        global.gameplayMusicStop = Sound("Stop_Music");
        global.uiClickAudioEvt = Sound("UI_Click");
        global.busVolumeGlobal = Parameter("Volume_Global");
        global.busVolumeMusic = Parameter("Volume_Music");
        global.busVolumeSFX = Parameter("Volume_SFX");

        var input = go.AddComponent<StormInput>();
        // Each input name gets its action from each map that has it, in ActionMaps order: Reset
        // gets the Gameplay and Leaderboard actions, Accel only the Gameplay one.
        input.bindings = Enum.GetValues<InputName>().Select(name => new InputBinding
        {
            name = name,
            actions = ActionMaps.Select(map => asset.FindActionMap(map).FindAction(name.ToString()))
                .Where(action => action != null).Select(action => new InputActionProperty(action)).ToArray(),
        }).ToArray();

        // Both components wake only now, after their fields are filled.
        go.SetActive(true);
    }

    /// <summary>
    /// The level: ground, the bike with its rider and camera, two goals along the track, a ghost
    /// marker, a ping pickup, the ghost bodies, effects with a flag, and fur shells.
    /// </summary>
    static void BuildLevel()
    {
        // Centred 150 ahead and 400 long, the ground spans z -50 to 350; centred half a metre down
        // and 1 thick, its top is at y 0.
        var ground = Make("Ground", new Vector3(0f, -0.5f, 150f));
        ground.layer = GroundLayer;
        Box(ground, new Vector3(40f, 1f, 400f), false);
        ground.SetActive(true);

        var levelObject = Make("Level", Vector3.zero);
        // levelObject stays inactive until the player exists, so Level wakes with its goals,
        // marker, ping device and player in place.
        var level = levelObject.AddComponent<Level>();
        level.id = new SerializableGuid(LevelId);
        // Each goal gets a constant id and a colour; z values of 14 and 120 put the goals after
        // the ping at 5 and the marker at 9.
        var goals = new (string name, float z, string guid, Color color)[]
        {
            ("Goal North", 14f, "0a6e6a51-4a3e-4c0c-8f3a-5b0c1e2d3f40", Color.green),
            ("Goal Far", 120f, "9b2d1c7e-6f5a-4e3d-8c2b-1a0f9e8d7c6b", Color.orange),
        };
        foreach (var (name, z, guid, color) in goals)
        {
            var goalObject = Trigger(name, z);
            var checkpoint = goalObject.AddComponent<Checkpoint>();
            // The relay is assigned before activation, so the checkpoint wakes with it set.
            checkpoint.Trigger = goalObject.AddComponent<TriggerRelay>();
            goalObject.SetActive(true);
            level.goals.Add(new LevelGoal { finish = checkpoint, id = new SerializableGuid(new Guid(guid)), name = name, color = color });
        }

        var markerObject = Trigger("Marker", 9f);
        var marker = markerObject.AddComponent<ReplayMarker>();
        // The replay text comes from the embedded resource that MarkerReplay reads.
        marker.replayAsset = new TextAsset(MarkerReplay());
        marker.markerId = new SerializableGuid(new Guid("3c4d5e6f-7081-4293-a4b5-c6d7e8f90a1b"));
        marker.triggerVFX = markerObject.AddComponent<VisualEffect>();
        markerObject.SetActive(true);
        level.markers.Add(marker);

        var pingObject = Trigger("Ping", 5f);
        level.pingDevices.Add(pingObject.AddComponent<PingDevice>());
        pingObject.SetActive(true);

        var host = Make("ReplayHost", Vector3.zero);
        var replayHost = host.AddComponent<ReplayHost>();
        for (int i = 0; i < 2; i++)
        {
            // The ghost is made under the still inactive host, so Make leaves it active itself.
            var ghost = Make("Ghost " + i, Vector3.zero, host.transform);
            var instance = ghost.AddComponent<ReplayInstance>();
            instance.rbBody = ghost.AddComponent<Rigidbody>();
            instance.rbBody.isKinematic = true;
            replayHost.replayObjectInstances.Add(instance);
            // Switching each ghost off itself keeps it asleep when the host is activated below, so
            // only the host wakes then.
            ghost.SetActive(false);
        }
        host.SetActive(true);

        // The player is built before the level is activated and before the effects, which take its
        // camera, back wheel and body.
        var player = BuildPlayer(level);
        levelObject.SetActive(true);

        var effectsObject = Make("Effects", Vector3.zero);
        var effects = effectsObject.AddComponent<EffectsManager>();
        effects.PlayerCtrl = player;
        effects.Cams = new[] { player.Cam };
        effects.Effects = effectsObject.AddComponent<Volume>();
        effects.Effects.profile = new VolumeProfile();
        effects.Effects.profile.Add<DepthOfField>();
        effects.Effects.profile.Add<ChromaticAberration>();
        effects.Effects.profile.Add<MotionBlur>();
        effects.Effects.profile.Add<Bloom>();
        var dust = Make("Dust", Vector3.zero, player.BackWheel.transform);
        effects.RearWheelParticles = dust.AddComponent<ParticleSystem>();
        effects.ReadWheelTrail = dust.AddComponent<TrailRenderer>();
        dust.SetActive(true);
        effects.SpeedXFocalLength = Flat(50f);
        effects.SpeedXFOV = Flat(60f);
        // Both curves are keyed on times 0 to 30: at 15 the speed curve gives 5 and the angle
        // curve gives 60.
        effects.SpeedXParticleSpeed = AnimationCurve.Linear(0f, 0f, 30f, 10f);
        effects.SpeedXParticleAngle = AnimationCurve.Linear(0f, 30f, 30f, 90f);
        effectsObject.SetActive(true);

        var flagObject = Make("Flag", new Vector3(3f, 0f, 8f));
        var flag = flagObject.AddComponent<FlagsEffect>();
        flag.Anim = flagObject.AddComponent<Animator>();
        flagObject.SetActive(true);

        // The fur sits under the player's body, so the shells move with the body. The base shell
        // is made under the inactive fur and wakes with it.
        var fur = Make("Fur", Vector3.zero, player.Body.transform);
        var shells = fur.AddComponent<Shellify>();
        shells.shellCount = 4;
        shells.baseShell = Make("Shell", Vector3.zero, fur.transform);
        shells.baseShell.AddComponent<SkinnedMeshRenderer>().materials = new[] { NewMaterial("Body"), NewMaterial("Fur") };
        fur.SetActive(true);
    }

    static Player BuildPlayer(Level level)
    {
        // The root stays inactive while the whole player is assembled under it. Every child is
        // made under an inactive parent, so all of them wake together when the root is activated
        // at the end.
        var root = Make("Player", Vector3.zero);
        var player = root.AddComponent<Player>();
        player.currentLevel = level;
        player.CameraBaseOffset = new Vector3(0f, 2f, -5f);
        player.GroundLayers = 1 << GroundLayer;
        player.AccelerationForce = 30f;
        player.BrakingForce = 30f;
        player.SpeedXTurnAngle = Flat(1.5f);
        player.SpeedXSlipDrag = Flat(1f);
        player.AirTurnCurve = Flat(1f);
        player.JumpStrengthCurve = Flat(0.2f);
        // GlobalUI.instance must already be set, so the bootstrap scene has to be built before the
        // level.
        player.InputSettings = GlobalUI.instance.inputActionAsset;
        player.GameplayActionMapName = GameplayMap;
        player.LeaderboardActionMapName = LeaderboardMap;
        player.Gears = new[] { 10f, 20f, 30f };
        player.SpeedRTCP = Parameter("Speed");
        player.AccelRTCP = Parameter("Accel");
        player.BrakingRTCP = Parameter("Braking");
        player.SlideRTCP = Parameter("Slide");
        player.OnGroundRTCP = Parameter("OnGround");
        player.RpmRTCP = Parameter("Rpm");
        player.InsidenessRTCP = Parameter("Insideness");
        player.engineStartEvent = Sound("Play_Engine");
        player.suspensionHitEvent = Sound("Play_Suspension");

        var body = Make("Body", new Vector3(0f, 1f, 0f), root.transform);
        body.tag = "Player";
        Box(body, new Vector3(0.4f, 0.4f, 1.2f), false);
        player.Body = body.AddComponent<Rigidbody>();
        player.LookTargetHead = Make("Head", new Vector3(0f, 1f, 0f), body.transform).transform;
        player.LookTargetBike = Make("BikeCenter", new Vector3(0f, 0f, 0.5f), body.transform).transform;
        var rider = Make("Rider", new Vector3(0f, 0.5f, 0f), body.transform);
        player.CharacterAnimator = rider.AddComponent<Animator>();
        var tail = Make("Tail", new Vector3(0f, 0.3f, -0.6f), body.transform);
        player.TailAnim = tail.AddComponent<TailAnimator>();
        player.TailAnim.parentRigidbody = player.Body;
        var bones = new Transform[3];
        for (int i = 0; i < bones.Length; i++)
        {
            // Each bone sits 0.2 behind the one before it, and the first sits under the tail:
            // relative to the body, the chain lies at z -0.8, -1.0 and -1.2.
            bones[i] = Make("Bone " + i, new Vector3(0f, 0f, -0.2f), i == 0 ? tail.transform : bones[i - 1]).transform;
        }
        player.TailAnim.bones = bones;

        (player.FrontWheel, player.FrontJoint, player.FrontWheelVisualization) = Wheel("FrontWheel", 0.8f, root.transform, player);
        (player.BackWheel, player.BackJoint, player.BackWheelVisualization) = Wheel("BackWheel", -0.8f, root.transform, player);

        var cam = Make("Camera", new Vector3(0f, 3f, -5f), root.transform);
        // MainCamera is the tag that Unity's Camera.main looks for.
        cam.tag = "MainCamera";
        player.Cam = cam.AddComponent<Camera>();
        player.CamAnimator = cam.AddComponent<Animator>();
        // The events call these helper methods by name at 1 and 2 seconds into the clip; the
        // helper sits on the same object as the animator.
        player.CamAnimator.events.Add(new AnimationEvent { time = 1f, functionName = nameof(CameraAnimationHelper.OnIntroPause) });
        player.CamAnimator.events.Add(new AnimationEvent { time = 2f, functionName = nameof(CameraAnimationHelper.OnIntroFinish) });
        cam.AddComponent<CameraAnimationHelper>();

        player.trackMeshFilterFront = Make("TrackFront", Vector3.zero, root.transform).AddComponent<MeshFilter>();
        player.trackMeshFilterBack = Make("TrackBack", Vector3.zero, root.transform).AddComponent<MeshFilter>();

        root.SetActive(true);
        return player;
    }

    static (Rigidbody, ConfigurableJoint, GameObject) Wheel(string name, float z, Transform parent, Player player)
    {
        // At y 0.45, the 0.9-high box reaches down to y 0, the ground's top. The z value is 0.8
        // for the front wheel and -0.8 for the back.
        var wheel = Make(name, new Vector3(0f, 0.45f, z), parent);
        Box(wheel, new Vector3(0.2f, 0.9f, 0.9f), false);
        var body = wheel.AddComponent<Rigidbody>();
        var joint = wheel.AddComponent<ConfigurableJoint>();
        wheel.AddComponent<CollisionDetector>().player = player;
        var rim = Make("Rim", Vector3.zero, wheel.transform);
        // The rim is the visible part returned as the wheel's visualization, while the collider,
        // rigidbody and joint stay on the wheel itself.
        rim.AddComponent<MeshRenderer>().material = NewMaterial("Wheel");
        return (body, joint, rim);
    }

    /// <summary>
    /// The marker's replay, shipped beside the example: a short run recorded by the game's own
    /// SaveCurrentCompletedReplay.
    /// </summary>
    static string MarkerReplay()
    {
        // The resource is looked up by this exact name in the example's assembly. If it is absent,
        // the stream is null and the StreamReader constructor throws.
        using var stream = typeof(SceneBuilder).Assembly.GetManifestResourceStream("marker-replay.json");
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }
}
