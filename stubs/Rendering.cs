// Stand-in for what Unity draws with (UnityEngine, UnityEngine.Rendering, URP, VFX Graph, IMGUI,
// Unity.Profiling): cameras, materials, renderers, meshes, particles, trails, volumes, visual
// effects, fonts, textures, text assets and GUI text fields. Plain: nothing is drawn; each keeps
// what is set on it, readable through Unity's own getters.
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum MeshTopology { Triangles }

    public class Camera : Behaviour
    {
        /// <summary>
        /// The first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => EngineLoop.objects.Where(o => o.activeInHierarchy && o.CompareTag("MainCamera"))
            .Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
    }

    public class Shader : Object
    {
        /// <summary>
        /// A shader is made for any name, unlike Unity, where Find returns null when no shader of
        /// that name exists.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(Shader shader) { name = shader.name; }

        public Material(Material source)
        {
            name = source.name;
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
        }

        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var value) ? value : 0f;
        public void SetColor(string name, Color value) => colors[name] = value;
    }

    /// <summary>
    /// Its materials are its own, as Unity's materials property makes them; a clone gets copies.
    /// </summary>
    public class Renderer : Component
    {
        public Material[] materials { get; set; } = new Material[0];
        public Material material { get => materials[0]; set => materials = new[] { value }; }

        internal override void OnCloned() => materials = materials.Select(m => new Material(m)).ToArray();
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        public bool emitting { get; set; } = true;
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    /// <summary>
    /// Keeps what was written to it as vertices, normals, uv and triangles.
    /// </summary>
    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];

        /// <summary>
        /// Does nothing, since this mesh keeps no bounds.
        /// </summary>
        public void RecalculateBounds() { }

        public static MeshDataArray AllocateWritableMeshData(int meshCount) => new MeshDataArray(meshCount);

        /// <summary>
        /// Only the first mesh's float3 positions and normals, float2 first uv set and 16-bit
        /// indices are copied, and the data array is not disposed, unlike Unity, which disposes it
        /// here so it can't be used again.
        /// </summary>
        public static void ApplyAndDisposeWritableMeshData(MeshDataArray data, Mesh mesh)
        {
            var meshData = data[0];
            foreach (var attribute in meshData.attributes)
            {
                switch (meshData.streams[attribute.stream])
                {
                    case NativeArray<float3> values when attribute.attribute == VertexAttribute.Position:
                        mesh.vertices = values.ToArray().Select(v => (Vector3)v).ToArray();
                        break;
                    case NativeArray<float3> values when attribute.attribute == VertexAttribute.Normal:
                        mesh.normals = values.ToArray().Select(v => (Vector3)v).ToArray();
                        break;
                    case NativeArray<float2> values when attribute.attribute == VertexAttribute.TexCoord0:
                        mesh.uv = values.ToArray().Select(v => (Vector2)v).ToArray();
                        break;
                }
            }
            if (meshData.indices is NativeArray<ushort> indices)
            {
                mesh.triangles = indices.ToArray().Select(i => (int)i).ToArray();
            }
        }

        public struct MeshDataArray
        {
            readonly MeshData[] meshes;

            internal MeshDataArray(int count)
            {
                meshes = new MeshData[count];
                for (int i = 0; i < count; i++) meshes[i] = new MeshData();
            }

            public MeshData this[int index] => meshes[index];
        }

        /// <summary>
        /// Each vertex stream holds the attributes given for it; only one attribute a stream is
        /// read back.
        /// </summary>
        public class MeshData
        {
            internal VertexAttributeDescriptor[] attributes = new VertexAttributeDescriptor[0];
            internal object[] streams = new object[4];
            internal object indices;
            int vertexCount;
            int indexCount;

            public int subMeshCount { get; set; }

            public void SetVertexBufferParams(int vertexCount, params VertexAttributeDescriptor[] attributes)
            {
                this.vertexCount = vertexCount;
                this.attributes = attributes;
            }

            public NativeArray<T> GetVertexData<T>(int stream = 0) where T : struct
            {
                streams[stream] ??= new NativeArray<T>(vertexCount, Allocator.Temp);
                return (NativeArray<T>)streams[stream];
            }

            public void SetIndexBufferParams(int indexCount, IndexFormat format) => this.indexCount = indexCount;

            public NativeArray<T> GetIndexData<T>() where T : struct
            {
                indices ??= new NativeArray<T>(indexCount, Allocator.Temp);
                return (NativeArray<T>)indices;
            }

            /// <summary>
            /// Ignored in this stub; the mesh takes all indices as one list of triangles.
            /// </summary>
            public void SetSubMesh(int index, SubMeshDescriptor desc) { }
        }
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; }
        public int height { get; }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }

        public string text { get; }
    }

    public struct CharacterInfo
    {
        public int advance;
    }

    /// <summary>
    /// A placeholder for a real font: every character advances by half the font size.
    /// </summary>
    public class Font : Object
    {
        public Font(string name) { this.name = name; }

        public void RequestCharactersInTexture(string characters, int size) { }

        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size)
        {
            info = new CharacterInfo { advance = (size + 1) / 2 };
            return true;
        }
    }

    /// <summary>
    /// Its modules write through to the system, as Unity's do.
    /// </summary>
    public class ParticleSystem : Component
    {
        bool emissionEnabled = true;
        float shapeArc = 360f;
        MinMaxCurve velocityY;

        /// <summary>
        /// Holds nothing in this stub, so no main-module setting can be read or set.
        /// </summary>
        public MainModule main => new MainModule();
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);

        public struct MainModule { }

        public struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public bool enabled { get => system.emissionEnabled; set => system.emissionEnabled = value; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem system;

            internal ShapeModule(ParticleSystem system) { this.system = system; }

            public float arc { get => system.shapeArc; set => system.shapeArc = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem system;

            internal VelocityOverLifetimeModule(ParticleSystem system) { this.system = system; }

            public MinMaxCurve y { get => system.velocityY; set => system.velocityY = value; }
        }

        public struct MinMaxCurve
        {
            public float constant;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve { constant = constant };
        }
    }

    public class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            font = other.font;
            fontSize = other.fontSize;
            alignment = other.alignment;
        }

        public Font font { get; set; }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
    }

    public class GUISkin
    {
        public GUIStyle textField { get; } = new GUIStyle();
    }

    /// <summary>
    /// Text fields only: typed text goes to the field that has the keyboard focus.
    /// </summary>
    public static class GUI
    {
        static string nextControlName;
        static string focusedControl;
        static string typed = "";

        public static GUISkin skin { get; } = new GUISkin();

        /// <summary>host: text typed on the keyboard, for the focused text field.</summary>
        public static void Type(string text) => typed += text;

        public static void SetNextControlName(string name) => nextControlName = name;
        public static void FocusControl(string name) => focusedControl = name;

        public static string TextField(Rect position, string text, GUIStyle style)
        {
            text ??= "";
            if (nextControlName != null && nextControlName == focusedControl)
            {
                text += typed;
                typed = "";
            }
            nextControlName = null;
            return text;
        }

        internal static void Reset()
        {
            nextControlName = focusedControl = null;
            typed = "";
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum VertexAttribute { Position, Normal, TexCoord0 }

    public enum VertexAttributeFormat { Float32 }

    public enum IndexFormat { UInt16 }

    public struct VertexAttributeDescriptor
    {
        /// <summary>
        /// Format and dimension are ignored in this stub; the stream's element type is taken from
        /// what GetVertexData is called with.
        /// </summary>
        public VertexAttributeDescriptor(VertexAttribute attribute, VertexAttributeFormat format, int dimension, int stream)
        {
            this.attribute = attribute;
            this.stream = stream;
        }

        public VertexAttribute attribute { get; }
        public int stream { get; }
    }

    public struct SubMeshDescriptor
    {
        public SubMeshDescriptor(int indexStart, int indexCount, MeshTopology topology) { }
    }

    public class VolumeComponent : ScriptableObject { }

    public class VolumeProfile : ScriptableObject
    {
        readonly List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>
        /// The overrides flag is ignored and a second component of the same type is added, unlike
        /// Unity, which turns on all parameter overrides when the flag is set and throws on a type
        /// the profile already has.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent, new()
        {
            var component = new T();
            components.Add(component);
            return component;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public class Volume : Behaviour
    {
        public VolumeProfile profile;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class DepthOfField : VolumeComponent { }
    public class ChromaticAberration : VolumeComponent { }
    public class MotionBlur : VolumeComponent { }
    public class Bloom : VolumeComponent { }
}

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        readonly Dictionary<string, Vector3> vectors = new Dictionary<string, Vector3>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public void SetVector3(string name, Vector3 value) => vectors[name] = value;
        public Vector3 GetVector3(string name) => vectors.TryGetValue(name, out var value) ? value : default;
        public void SetFloat(string name, float value) => floats[name] = value;
        /// <summary>
        /// Does nothing in this stub.
        /// </summary>
        public void Play() { }
    }
}

namespace Unity.Profiling
{
    public struct ProfilerMarker
    {
        public ProfilerMarker(string name) { }
    }
}
