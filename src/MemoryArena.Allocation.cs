using System;
using UnityEngine;

public partial struct MemoryArena {
    /// <summary>
    /// Align for sizes counted in int, as Replay sizes its arena.
    /// </summary>
    public static int Align(int value, int alignment) {
        return (int)Align((nint)value, (nint)alignment);
    }

    /// <summary>
    /// Bump allocation: the cursor moves by size rounded up to the pointer size. When the buffer
    /// is full the error is logged once and the buffer's last bytes are handed out again, so
    /// nothing is written past its end.
    /// </summary>
    public ref byte AllocateBytes(nint size) {
        var end = currentSize + Align(size, IntPtr.Size);
        if (end > maxSize) {
            if (!wasOOM) {
                Debug.LogError($"Memory arena of {maxSize} bytes is full!");
                wasOOM = true;
            }
            return ref buffer[Math.Max(0, maxSize - size)];
        }

        ref byte start = ref buffer[currentSize];
        currentSize = end;
        return ref start;
    }
}
