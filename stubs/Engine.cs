// Stand-in for the Unity engine's core (UnityEngine, UnityEngine.SceneManagement): objects and
// components, transforms, the frame loop, time, scenes, logging and animators. Plain: nothing is
// drawn. EngineLoop is the host's handle on it (not a Unity type): the example starts the engine,
// runs frames and ends it; behaviours get their messages in Unity's order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Entities;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public enum Space { World, Self }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    /// <summary>
    /// A destroyed object compares equal to null and converts to false, as in Unity.
    /// </summary>
    public class Object
    {
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get => objectName; set => objectName = value; }

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        internal Object CloneShallow()
        {
            // MemberwiseClone copies every field, serialized or not, and leaves lists and arrays
            // shared with the original, whereas Unity copies only serialized fields and gives the
            // clone its own collections.
            var copy = (Object)MemberwiseClone();
            copy.destroyed = false;
            return copy;
        }

        /// <summary>
        /// Clones an object with its children and components; references among them point at the
        /// clones, and each renderer gets copies of its materials.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
        {
            // Only a GameObject can be cloned, so passing a component throws InvalidCastException
            // here, whereas Unity clones the component's object and returns the matching
            // component.
            var source = (GameObject)(Object)original;
            var map = new Dictionary<Object, Object>();
            var clone = CloneTree(source, map);
            clone.name = source.name + "(Clone)";
            clone.transform.position = source.transform.position;
            clone.transform.rotation = source.transform.rotation;
            clone.transform.SetParent(parent, instantiateInWorldSpace);
            foreach (var component in map.Values.OfType<Component>())
            {
                for (var type = component.GetType(); type != null; type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.GetValue(component) is Object reference && map.TryGetValue(reference, out var mapped))
                        {
                            field.SetValue(component, mapped);
                        }
                    }
                }
            }
            clone.SetActive(source.activeSelf);
            return (T)(Object)clone;
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            clone.SetActive(false);
            clone.transform.localPosition = source.transform.localPosition;
            clone.transform.localRotation = source.transform.localRotation;
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (var component in source.components.Where(c => !(c is Transform) && !c.destroyed))
            {
                var copy = (Component)component.CloneShallow();
                copy.gameObject = clone;
                copy.OnCloned();
                clone.components.Add(copy);
                map[component] = copy;
            }
            foreach (var child in source.transform.children)
            {
                var childClone = CloneTree(child.gameObject, map);
                childClone.transform.SetParent(clone.transform, false);
                childClone.SetActive(child.gameObject.activeSelf);
            }
            return clone;
        }

        /// <summary>
        /// Takes effect at once rather than at the end of the frame as in Unity, and sends no
        /// OnDisable before OnDestroy.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go && go)
            {
                EngineLoop.DestroyObject(go);
            }
            else if (obj is Component component && component)
            {
                EngineLoop.DestroyComponent(component);
            }
        }

        public static T FindAnyObjectByType<T>() where T : Object =>
            EngineLoop.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().FirstOrDefault(c => !c.destroyed);

        public static void DontDestroyOnLoad(Object target)
        {
            // Marks the whole root even when given a child, whereas Unity accepts only root
            // objects.
            var go = target as GameObject ?? (target as Component)?.gameObject;
            go.transform.root.gameObject.ownScene = SceneManager.dontDestroyOnLoad;
        }
    }

    public class ScriptableObject : Object { }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool CompareTag(string tag) => gameObject.tag == tag;

        internal virtual void OnCloned() { }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Toggling this sends no OnEnable or OnDisable, and no behaviour gets those messages in
        /// this stub.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        internal override void OnCloned()
        {
            awoken = false;
            started = false;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Scene ownScene;
        bool active = true;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            ownScene = SceneManager.sceneForNewObjects;
            EngineLoop.objects.Add(this);
        }

        public Transform transform { get; }
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Activating an object runs Awake on the components below it that have not had it yet.
        /// </summary>
        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            if (activeInHierarchy)
            {
                EngineLoop.AwakeTree(this);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T));
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour && activeInHierarchy)
            {
                EngineLoop.Awake(behaviour);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (var component in components)
            {
                if (component is T found && !component.destroyed) return found;
            }
            return default;
        }

        public bool CompareTag(string tag) => this.tag == tag;
    }

    /// <summary>
    /// Position and rotation relative to the parent; there is no scale.
    /// </summary>
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Transform parent => parentTransform;
        public Transform root => parentTransform == null ? this : parentTransform.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            var worldPosition = position;
            var worldRotation = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 point) => position + rotation * point;
        public Vector3 InverseTransformPoint(Vector3 point) => Quaternion.Inverse(rotation) * (point - position);
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self)
            {
                localRotation = localRotation * Quaternion.Euler(eulers);
            }
            else
            {
                rotation = Quaternion.Euler(eulers) * rotation;
            }
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            rotation = Quaternion.LookRotation(worldPosition - position, worldUp);
        }
    }

    public static class Time
    {
        internal static double now;
        internal static double fixedNow;
        internal static double levelLoadTime;

        public static float time => (float)now;
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float timeSinceLevelLoad => (float)(now - levelLoadTime);
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>
        /// The stack trace passed on is always empty, unlike Unity's.
        /// </summary>
        internal static void Log(string condition, LogType type) => logMessageReceived?.Invoke(condition, "", type);

        /// <summary>
        /// Ends the host's frame loop.
        /// </summary>
        public static void Quit() => EngineLoop.quitRequested = true;
    }

    /// <summary>
    /// Writes to the console: messages as they are, warnings and errors with their kind first.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }

        static void Write(LogType type, object message)
        {
            var text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : $"{type}: {text}");
            Application.Log(text, type);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed values, not the real display size that Unity reports.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class QualitySettings
    {
        /// <summary>
        /// The value is only stored and does not pace frames.
        /// </summary>
        public static int vSyncCount { get; set; } = 1;
    }

    public class AnimationEvent
    {
        public float time;
        public string functionName;
    }

    /// <summary>
    /// Keeps its parameters. Its clip is reduced to timed events, which fire on the behaviours of
    /// its object as its time passes by deltaTime x speed while it is enabled.
    /// </summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly HashSet<int> triggers = new HashSet<int>();

        public float speed { get; set; } = 1f;
        public List<AnimationEvent> events = new List<AnimationEvent>();
        float time;

        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (var c in name) hash = (hash ^ c) * 16777619;
            return (int)hash;
        }

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => triggers.Add(id);
        /// <summary>
        /// Reads the trigger set, and a trigger stays set for good because nothing here consumes it
        /// the way Unity's transitions do.
        /// </summary>
        public bool GetBool(int id) => triggers.Contains(id);
        public void SetFloat(string name, float value) => floats[StringToHash(name)] = value;
        public float GetFloat(string name) => floats.TryGetValue(StringToHash(name), out var value) ? value : 0f;

        internal void Advance(float deltaTime)
        {
            float from = time;
            time += deltaTime * speed;
            foreach (var animationEvent in events)
            {
                if (animationEvent.time > from && animationEvent.time <= time)
                {
                    // Sends with no arguments, so only parameterless methods are found, whereas
                    // Unity event functions may take one parameter.
                    EngineLoop.SendToObject(gameObject, animationEvent.functionName);
                }
            }
        }
    }

    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    /// <summary>
    /// Straight lines between keys, flat before the first and after the last.
    /// </summary>
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) =>
            new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value));

        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    var a = keys[i - 1];
                    var b = keys[i];
                    return Mathf.Lerp(a.value, b.value, (time - a.time) / (b.time - a.time));
                }
            }
            return keys[keys.Length - 1].value;
        }
    }

    /// <summary>
    /// The host's handle on the engine: Start, then RunFrame once a frame, then End.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// Set by Application.Quit; the host stops running frames.
        /// </summary>
        public static bool quitRequested { get; internal set; }

        public static void Start()
        {
            End();
            InputSystem.InputSystem.Reset();
            GUI.Reset();
        }

        /// <summary>
        /// One frame in Unity's order: input, Start, fixed steps each with its physics step,
        /// Update, animators, LateUpdate, OnGUI, then the systems of the default world.
        /// </summary>
        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            InputSystem.InputSystem.Update();
            foreach (var behaviour in Behaviours())
            {
                if (!behaviour.started && Runs(behaviour, false))
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            }

            // Frame time is not capped by a maximum delta time as in Unity, so a long frame runs
            // every fixed step it owes.
            double target = Time.now + deltaTime * Time.timeScale;
            while (Time.fixedNow + Time.fixedDeltaTime <= target + 1e-7)
            {
                Time.fixedNow += Time.fixedDeltaTime;
                Time.now = Time.fixedNow;
                Time.deltaTime = Time.fixedDeltaTime;
                SendAll("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
            }
            Time.now = target;
            Time.deltaTime = deltaTime * Time.timeScale;

            SendAll("Update");
            foreach (var animator in objects.ToList().Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<Animator>()).ToList())
            {
                if (animator.enabled && !animator.destroyed) animator.Advance(Time.deltaTime);
            }
            SendAll("LateUpdate");
            // OnGUI is sent once per frame, whereas Unity may send it several times, once per GUI
            // event.
            SendAll("OnGUI");
            // Here the default world updates after every MonoBehaviour message, whereas in Unity
            // its system groups run in earlier phases of the player loop, before OnGUI.
            World.DefaultGameObjectInjectionWorld?.Update();
        }

        /// <summary>
        /// Destroys every object, disposes the default world and resets the clock and scenes.
        /// </summary>
        public static void End()
        {
            foreach (var go in objects.Where(o => o.transform.parent == null).ToList())
            {
                Object.Destroy(go);
            }
            objects.Clear();
            World.DefaultGameObjectInjectionWorld?.Dispose();
            World.DefaultGameObjectInjectionWorld = null;
            SceneManager.Reset();
            Physics.Reset();
            Time.now = Time.fixedNow = Time.levelLoadTime = 0;
            Time.deltaTime = 0f;
            Time.timeScale = 1f;
            quitRequested = false;
        }

        static List<MonoBehaviour> Behaviours() => objects.ToList().SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();

        static bool Runs(MonoBehaviour behaviour, bool mustHaveStarted) =>
            !behaviour.destroyed && behaviour.awoken && behaviour.enabled && behaviour.gameObject.activeInHierarchy && (behaviour.started || !mustHaveStarted);

        static void SendAll(string message)
        {
            foreach (var behaviour in Behaviours())
            {
                if (Runs(behaviour, true)) Send(behaviour, message);
            }
        }

        /// <summary>
        /// The default world is made before the first Awake, as Unity's bootstrap does.
        /// </summary>
        internal static void Awake(MonoBehaviour behaviour)
        {
            if (World.DefaultGameObjectInjectionWorld == null)
            {
                World.DefaultGameObjectInjectionWorld = new World("Default World");
            }
            behaviour.awoken = true;
            Send(behaviour, "Awake");
        }

        internal static void AwakeTree(GameObject go)
        {
            foreach (var behaviour in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (!behaviour.awoken && !behaviour.destroyed && go.activeInHierarchy) Awake(behaviour);
            }
            foreach (var child in go.transform.children.ToList())
            {
                if (child.gameObject.activeSelf) AwakeTree(child.gameObject);
            }
        }

        /// <summary>
        /// Calls the named message on a behaviour if its class has it; as in Unity, an exception is
        /// logged and the frame goes on.
        /// </summary>
        internal static void Send(Component target, string message, params object[] args)
        {
            var type = target.GetType();
            if (!methods.TryGetValue((type, message), out var method))
            {
                for (var t = type; method == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                }
                methods[(type, message)] = method;
            }
            if (method == null) return;
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void SendToObject(GameObject go, string message, params object[] args)
        {
            foreach (var behaviour in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (behaviour.awoken && !behaviour.destroyed) Send(behaviour, message, args);
            }
        }

        internal static void DestroyObject(GameObject go)
        {
            foreach (var child in go.transform.children.ToList())
            {
                DestroyObject(child.gameObject);
            }
            foreach (var component in go.components.ToList())
            {
                DestroyComponent(component);
            }
            go.destroyed = true;
            go.transform.parent?.children.Remove(go.transform);
            objects.Remove(go);
        }

        internal static void DestroyComponent(Component component)
        {
            if (component.destroyed) return;
            if (component is MonoBehaviour behaviour && behaviour.awoken)
            {
                Send(behaviour, "OnDestroy");
            }
            component.destroyed = true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int handle;

        public string name { get; internal set; }
        public bool isLoaded => handle != 0 && SceneManager.IsLoaded(handle);
    }

    /// <summary>
    /// Loading a scene marks it loaded and raises sceneLoaded, where the host builds what the scene
    /// holds; objects made then belong to it, and unloading it destroys them.
    /// </summary>
    public static class SceneManager
    {
        internal static readonly List<Scene> loaded = new List<Scene>();
        internal static readonly Scene dontDestroyOnLoad = new Scene { handle = -1, name = "DontDestroyOnLoad" };
        static Scene active;
        static Scene? loading;
        static int nextHandle = 1;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        internal static Scene sceneForNewObjects => loading ?? active;

        internal static bool IsLoaded(int handle) => loaded.Any(s => s.handle == handle);

        /// <summary>
        /// Runs at once and raises sceneLoaded before returning, whereas Unity completes the load
        /// in the next frame.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var old in loaded.ToList()) Unload(old);
                Time.levelLoadTime = Time.now;
            }
            var scene = new Scene { handle = nextHandle++, name = sceneName };
            loaded.Add(scene);
            if (mode == LoadSceneMode.Single || active.handle == 0) active = scene;
            var outer = loading;
            loading = scene;
            try
            {
                sceneLoaded?.Invoke(scene, mode);
            }
            finally
            {
                loading = outer;
            }
        }

        /// <summary>
        /// Unloads at once and returns nothing, whereas Unity unloads over time and returns an
        /// operation to track.
        /// </summary>
        public static void UnloadSceneAsync(string sceneName)
        {
            var scene = GetSceneByName(sceneName);
            if (scene.isLoaded) Unload(scene);
        }

        static void Unload(Scene scene)
        {
            loaded.RemoveAll(s => s.handle == scene.handle);
            foreach (var go in EngineLoop.objects.Where(o => o.transform.parent == null && o.ownScene.handle == scene.handle).ToList())
            {
                Object.Destroy(go);
            }
            if (active.handle == scene.handle) active = loaded.FirstOrDefault();
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (var scene in loaded)
            {
                if (scene.name == name) return scene;
            }
            return new Scene { name = name };
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            active = scene;
            return true;
        }

        internal static void Reset()
        {
            loaded.Clear();
            active = default;
            loading = null;
            sceneLoaded = null;
        }
    }
}
