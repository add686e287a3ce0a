// Stand-in for Unity's data-oriented packages: Unity.Collections (native containers over managed
// arrays; copies share their items, as Unity's do), Unity.Jobs (a job runs when it is scheduled),
// Unity.Burst, Unity.Entities (the default world and its systems) and the two Netcode helpers the
// replays use (Unity.Netcode.Components: half-precision vectors and 32-bit rotations).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }

    public enum NativeArrayOptions { UninitializedMemory, ClearMemory }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ReadOnlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class WriteOnlyAttribute : Attribute { }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        T[] items;
        readonly int length;

        /// <summary>
        /// Ignores the allocator and options: the items always start zeroed in a managed array,
        /// whereas Unity with UninitializedMemory leaves the memory as it was.
        /// </summary>
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory) : this(new T[length], length) { }

        internal NativeArray(T[] items, int length)
        {
            this.items = items;
            this.length = length;
        }

        public int Length => length;
        public bool IsCreated => items != null;

        public T this[int index]
        {
            get => items[Check(index)];
            set => items[Check(index)] = value;
        }

        int Check(int index) => index >= 0 && index < length ? index : throw new IndexOutOfRangeException($"Index {index} is out of range of '{length}' Length.");

        public T[] ToArray() => items.Take(length).ToArray();

        public void CopyFrom(T[] array)
        {
            if (array.Length != length) throw new ArgumentException("Array lengths do not match");
            Array.Copy(array, items, length);
        }

        /// <summary>
        /// Drops only this copy's reference to the items, so other copies still read and write
        /// them, whereas Unity's safety checks invalidate every copy.
        /// </summary>
        public void Dispose() => items = null;
    }

    public struct NativeList<T> where T : struct
    {
        sealed class Store
        {
            public T[] items = new T[16];
            public int count;
        }

        readonly Store store;

        public NativeList(Allocator allocator) { store = new Store(); }

        public int Length => store.count;

        public T this[int index]
        {
            get => AsArray()[index];
            set
            {
                var array = AsArray();
                array[index] = value;
            }
        }

        public void Add(in T value)
        {
            if (store.count == store.items.Length) Array.Resize(ref store.items, store.count * 2);
            store.items[store.count++] = value;
        }

        public void Clear() => store.count = 0;

        /// <summary>
        /// A view of the same items, valid until the list grows.
        /// </summary>
        public NativeArray<T> AsArray() => new NativeArray<T>(store.items, store.count);
    }

    /// <summary>
    /// Copies share one value.
    /// </summary>
    public struct NativeReference<T> : IDisposable where T : struct
    {
        readonly T[] box;

        public NativeReference(T value, Allocator allocator) { box = new[] { value }; }

        public T Value { get => box[0]; set => box[0] = value; }

        /// <summary>
        /// Empty, so the value stays readable after disposal, unlike Unity, where disposing frees
        /// it.
        /// </summary>
        public void Dispose() { }
    }

    public static class AllocatorManager
    {
        public struct AllocatorHandle { }
    }

    public struct RewindableAllocator
    {
        public AllocatorManager.AllocatorHandle Handle => default;

        public void Initialize(int initialSizeInBytes) { }

        public void Dispose() { }
    }

    public struct AllocatorHelper<T> : IDisposable where T : struct
    {
        readonly T[] allocator;

        public AllocatorHelper(Allocator backingAllocator) { allocator = new T[1]; }

        public ref T Allocator => ref allocator[0];

        public void Dispose() { }
    }

    public static class CollectionHelper
    {
        /// <summary>
        /// The allocator handle is ignored, and the array is always a zeroed managed one.
        /// </summary>
        public static NativeArray<T> CreateNativeArray<T>(int length, AllocatorManager.AllocatorHandle allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory) where T : struct =>
            new NativeArray<T>(length, Unity.Collections.Allocator.Persistent, options);
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NativeDisableContainerSafetyRestrictionAttribute : Attribute { }
}

namespace Unity.Jobs
{
    public interface IJob
    {
        void Execute();
    }

    public struct JobHandle
    {
        public void Complete() { }
    }

    public static class IJobExtensions
    {
        /// <summary>
        /// Runs the job at once on the calling thread and returns a handle with nothing to wait
        /// for, whereas Unity queues the job for worker threads, which is why Complete above is
        /// empty.
        /// </summary>
        public static JobHandle Schedule<T>(this T jobData) where T : struct, IJob
        {
            jobData.Execute();
            return default;
        }

        public static void Run<T>(this T jobData) where T : struct, IJob => jobData.Execute();
    }
}

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method)]
    public sealed class BurstCompileAttribute : Attribute { }
}

namespace Unity.Entities
{
    public abstract class SystemBase
    {
        protected virtual void OnCreate() { }
        protected abstract void OnUpdate();
        protected virtual void OnDestroy() { }

        internal void Create() => OnCreate();
        internal void Update() => OnUpdate();
        internal void Destroy() => OnDestroy();
    }

    /// <summary>
    /// Holds one of every SystemBase class in the loaded assemblies, as Unity's default bootstrap.
    /// </summary>
    public class World : IDisposable
    {
        readonly List<SystemBase> systems;

        /// <summary>
        /// Every concrete SystemBase class found is created and later updated in list order, with
        /// no system groups and no check for DisableAutoCreation, unlike Unity's bootstrap.
        /// </summary>
        public World(string name)
        {
            systems = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(Types)
                .Where(t => t.IsSubclassOf(typeof(SystemBase)) && !t.IsAbstract)
                .Select(t => (SystemBase)Activator.CreateInstance(t))
                .ToList();
            foreach (var system in systems) system.Create();
        }

        public static World DefaultGameObjectInjectionWorld { get; set; }

        static IEnumerable<Type> Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        public T GetExistingSystemManaged<T>() where T : SystemBase => systems.OfType<T>().FirstOrDefault();

        internal void Update()
        {
            foreach (var system in systems) system.Update();
        }

        public void Dispose()
        {
            foreach (var system in systems) system.Destroy();
        }
    }
}

namespace Unity.Netcode.Components
{
    /// <summary>
    /// A vector at half precision; the halves' bits are its serialised fields.
    /// </summary>
    [Serializable]
    public struct HalfVector3
    {
        public ushort x;
        public ushort y;
        public ushort z;

        public HalfVector3(Vector3 vector)
        {
            x = BitConverter.HalfToUInt16Bits((Half)vector.x);
            y = BitConverter.HalfToUInt16Bits((Half)vector.y);
            z = BitConverter.HalfToUInt16Bits((Half)vector.z);
        }

        public Vector3 ToVector3() => new Vector3(
            (float)BitConverter.UInt16BitsToHalf(x),
            (float)BitConverter.UInt16BitsToHalf(y),
            (float)BitConverter.UInt16BitsToHalf(z));
    }

    /// <summary>
    /// Smallest three: two bits name the largest component, which is rebuilt from the other three,
    /// each kept in ten bits.
    /// </summary>
    public static class QuaternionCompressor
    {
        const float Range = 0.70710678f;
        const uint Mask = 1023;

        public static uint CompressQuaternion(ref Quaternion rotation)
        {
            var c = new[] { rotation.x, rotation.y, rotation.z, rotation.w };
            int largest = 0;
            for (int i = 1; i < 4; i++)
            {
                if (Math.Abs(c[i]) > Math.Abs(c[largest])) largest = i;
            }
            float sign = c[largest] < 0f ? -1f : 1f;
            uint packed = (uint)largest << 30;
            int shift = 20;
            for (int i = 0; i < 4; i++)
            {
                if (i == largest) continue;
                float unit = Mathf.Clamp01((c[i] * sign / Range + 1f) * 0.5f);
                packed |= (uint)Math.Round(unit * Mask) << shift;
                shift -= 10;
            }
            return packed;
        }

        public static void DecompressQuaternion(ref Quaternion rotation, uint compressed)
        {
            int largest = (int)(compressed >> 30);
            var c = new float[4];
            float sum = 0f;
            int shift = 20;
            for (int i = 0; i < 4; i++)
            {
                if (i == largest) continue;
                c[i] = ((compressed >> shift & Mask) / (float)Mask * 2f - 1f) * Range;
                sum += c[i] * c[i];
                shift -= 10;
            }
            c[largest] = Mathf.Sqrt(Math.Max(0f, 1f - sum));
            rotation = new Quaternion(c[0], c[1], c[2], c[3]);
        }
    }
}
