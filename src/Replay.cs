using System;
using System.Runtime.InteropServices;
using Unity.Collections;
using Unity.Jobs;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;

public class Replay: System.IDisposable
{
	/// <summary>
	/// Time at which the replay recording started
	/// </summary>
	public float StartTime;

	/// <summary>
	/// Index of the frame currently being written to
	/// </summary>
	public int CurrentFrameIdx = 0;

	/// <summary>
	/// Maximum number of frames that can be recorded
	/// </summary>
	public int MaxFrameCount;

	public ReplayFrame[] Frames;

	public MemoryArena Memory;

	public const int NewestVersion = 1;
	public int Version = NewestVersion;

	public const float ticksPerSecond = 10;

	/// <summary>
	/// Used when first creating a replay
	/// </summary>
	public Replay(int maxFrameCount)
	{
		MaxFrameCount = maxFrameCount;
		Frames = new ReplayFrame[MaxFrameCount];

		// The arena holds 16 aligned Vector3 slots per frame. The log below rounds down, so
		// anything under 1 MB prints 0MB.
		int memoryAlloc = MaxFrameCount * 16 * MemoryArena.Align(Marshal.SizeOf<Vector3>(), IntPtr.Size);
		Memory = new MemoryArena(memoryAlloc);

		Debug.Log($"Replay memory size: {memoryAlloc/1024/1024}MB");
	}

	/// <summary>
	/// Used when deep copying to save a new replay
	/// </summary>
	public Replay(Replay other): this(other.MaxFrameCount)
	{
		// Cloned frames keep their arena offsets, which resolve correctly only once Memory holds
		// the same contents; the copy records on from the same frame.
		Frames = (ReplayFrame[])other.Frames.Clone();
		CurrentFrameIdx = other.CurrentFrameIdx;
		Memory.CopyFrom(other.Memory);
	}

	public static Color[] ForceColors = new Color[]
	{
		Color.orange,
		Color.black,
		Color.green,
		Color.red,
		Color.yellow,
		Color.blue,
		Color.white,
		Color.wheat,
		Color.azure,
		Color.blueViolet,
		Color.brown,
	};
	
	public void Start()
	{
		StartTime = Time.time;
		CurrentFrameIdx = 0;
		// Clearing the arena drops the force slots of all earlier frames. StartFrame allocates new
		// ones for each frame.
		Memory.Clear();
	}

	public ref ReplayFrame GetCurrentFrame()
	{
		return ref Frames[CurrentFrameIdx];
	}

	/// <summary>
	/// Out-of-range indices clamp to the first or last frame instead of throwing; for example, -5
	/// reads frame 0.
	/// </summary>
	public ref ReplayFrame GetFrameAt(int frameIdx)
	{
		int idx = frameIdx;
		if (frameIdx < 0) idx = 0;
		if (frameIdx >= Frames.Length) idx = Frames.Length - 1;
		return ref Frames[idx];
	}

	public void StartFrame()
	{
		ref ReplayFrame frame = ref GetCurrentFrame();
		frame.Body = new RigidbodyReplayFrame(ref Memory);
		frame.BackWheel = new RigidbodyReplayFrame(ref Memory);
		frame.FrontWheel = new RigidbodyReplayFrame(ref Memory);
	}

	public void NextFrame()
	{
		// At the last slot the index stops advancing, so later frames overwrite the final one.
		if(CurrentFrameIdx + 1 < MaxFrameCount)
		{
			++CurrentFrameIdx;
		}
	}

	public void Dispose()
	{
		Memory.Dispose();
	}
}
