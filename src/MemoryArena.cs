/*
 * A bump-style arena over one pinned byte array that hands out refs or byte offsets into the
 * buffer. Clear rewinds the fill level without zeroing bytes, and Dispose frees the pin. Being a
 * struct, a copy shares the buffer but keeps its own currentSize.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using UnityEngine;

public partial struct MemoryArena {
    nint currentSize;
    nint maxSize;
    byte[] buffer;
    GCHandle handle;
    bool wasOOM;

    /// <summary>
    /// Rounds up to a multiple of alignment, which must be a power of two for the mask to work;
    /// Align(13, 8) = 20 &amp; ~7 = 16.
    /// </summary>
    public static nint Align(nint value, nint alignment) {
        return (value + alignment - 1) & ~(alignment - 1);
    }

    public MemoryArena(nint maxSize) {
        currentSize = 0;
        this.maxSize = maxSize;
        buffer = new byte[maxSize];
        // Pinning stops the array from moving, so raw addresses into it stay fixed until Dispose
        // frees the handle.
        handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
        wasOOM = false;
    }

    /// <summary>
    /// Span CopyTo throws if this buffer is shorter than the other. Only currentSize is taken, not
    /// maxSize.
    /// </summary>
    public void CopyFrom(MemoryArena other) {
        other.buffer.AsSpan().CopyTo(buffer.AsSpan());
        currentSize = other.currentSize;
    }

    public ref T Allocate<T>() where T : struct {
        return ref Unsafe.As<byte, T>(ref AllocateBytes(Marshal.SizeOf<T>()));
    }

    public ref T[] AllocateArray<T>(nint count) where T : struct {
        return ref Unsafe.As<byte, T[]>(ref AllocateBytes(Marshal.SizeOf<T>() * count));
    }

    public nint AllocateOffset<T>() where T : struct {
        // Returns the fill level read just before allocating, so GetAtOffset can find the value
        // again, even in a copied arena.
        var offset = currentSize;
        Allocate<T>();
        return offset;
    }

    public nint AllocateArrayOffset<T>(nint count) where T : struct {
        var offset = currentSize;
        AllocateArray<T>(count);
        return offset;
    }

    /// <summary>
    /// arrayOffset counts elements scaled by T's marshalled size: base 64, element 3 of a 12-byte T
    /// is byte 100.
    /// </summary>
    public ref T GetAtOffset<T>(nint baseOffset, nint arrayOffset = 0) where T : struct {
        return ref Unsafe.As<byte, T>(ref Unsafe.Add(ref buffer[0], baseOffset + (arrayOffset * Marshal.SizeOf<T>())));
    }

    public void Clear() {
        currentSize = 0;
    }

    public void Dispose() {
        handle.Free();
    }
}
