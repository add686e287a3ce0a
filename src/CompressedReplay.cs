using System;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;


/// <summary>
/// Compressed copy of a game frame, small enough to be produced in a job and kept steady during serialization
/// into storage structures for disk.
///
/// Anything not related to the physical state of the main body is thrown away - thus the game state after playback is NOT
/// logically the same as it would have been if the game was played normally.
/// </summary>
[Serializable]
public struct CompressedReplayFrame
{
	// main body position and rotation
	public Vector3 compressedPosition;
	/// <summary>
	/// Velocities are stored at half precision, so read-back values lose precision.
	/// </summary>
	public HalfVector3 compressedVelocity;

	/// <summary>
	/// The rotation is packed into a uint and is lossy.
	/// </summary>
	public uint compressedRotation;
	public HalfVector3 compressedAngularVelocity;

	public CompressedReplayFrame(ReplayFrame frame)
	{
		compressedPosition = frame.Body.Position;
		compressedVelocity = new HalfVector3(frame.Body.Velocity);

		compressedRotation = QuaternionCompressor.CompressQuaternion(ref frame.Body.Rotation);
		compressedAngularVelocity =  new HalfVector3(frame.Body.AngularVelocity);
	}

	public Vector3 Position { get => compressedPosition; set => compressedPosition = value; }

	public Vector3 Velocity { get => compressedVelocity.ToVector3(); set => compressedVelocity = new HalfVector3(value); }

	/// <summary>
	/// Each read decompresses, so a rotation that is set may read back slightly different.
	/// </summary>
	public Quaternion Rotation
	{
		get
		{
			Quaternion q = new Quaternion();
			QuaternionCompressor.DecompressQuaternion(ref q, compressedRotation);
			return q;
		}
		
		set => compressedRotation = QuaternionCompressor.CompressQuaternion(ref value);
	}

	public Vector3 AngularVelocity { get => compressedAngularVelocity.ToVector3(); set => compressedAngularVelocity = new HalfVector3(value); }

}

/// <summary>
/// Frames live in native memory from ReplaySystem's allocator. Only framesForSerialization passes
/// through JsonUtility.
/// </summary>
public class CompressedReplay: ISerializationCallbackReceiver
{
	public const int NewestVersion = 1;

	/// <summary>
	/// Hash of the positions and rotations of all replay frames combined
	/// </summary>
	[SerializeField]
	public int hash;

	/// <summary>
	/// Version of the replay format
	/// </summary>
	[SerializeField]
	public int version = NewestVersion;

	[SerializeField]
	public string displayName = "unknown";

	[SerializeField]
	public string goalName = "invalid goal";

	/// <summary>
	/// Managed copy of the frames, used only during serialization
	/// </summary>
	[SerializeField]
	private CompressedReplayFrame[] framesForSerialization;

	/// <summary>
	/// Steam ID of the player who recorded this replay.
	/// </summary>
	[SerializeField]
	public ulong steamID = 0;

	public NativeArray<CompressedReplayFrame> frames;

	public int FrameCount => frames.Length;
	
	/// <summary>
	/// Returns a zeroed array, which requires ReplaySystem.Instance to be reachable.
	/// </summary>
	NativeArray<CompressedReplayFrame> CreateReplayBuffer(int byteCount) => 
			CollectionHelper.CreateNativeArray<CompressedReplayFrame>(byteCount,
				ReplaySystem.Instance.CompressedReplayAllocator.Handle, NativeArrayOptions.ClearMemory);

	public void FillReplay(Replay replay, string displayName, string goalName, ulong steamID)
	{
		version = replay.Version;
		this.displayName = displayName;
		this.goalName = goalName;
		this.steamID = steamID;
		
		// CurrentFrameIdx is the frame being written, so it is left out; for example, an index of
		// 300 saves frames 0 to 299.
		int actualFrameCount = replay.CurrentFrameIdx;
		
		frames = CreateReplayBuffer(actualFrameCount);

		var replayFrames = new NativeArray<ReplayFrame>(actualFrameCount, Allocator.TempJob);
		for (int i = 0; i < actualFrameCount; ++i)
		{
			replayFrames[i] = replay.GetFrameAt(i);
		}

		var outHash = new NativeReference<int>(actualFrameCount, Allocator.TempJob);

		var job = new ReplayCompressionJob(replayFrames, frames, outHash);
		JobHandle handle = job.Schedule();

		// The job is completed at once, so frames and hash are ready before the temporary inputs
		// are disposed.
		handle.Complete();

		// job.hash refers to the same memory as outHash, so it must be read before outHash is
		// disposed.
		hash = job.hash.Value;
		
		replayFrames.Dispose();
		outHash.Dispose();
	}

	public CompressedReplayFrame GetFrameAtClamped(int idx)
	{
		// With zero frames the clamp range is 0..-1, so any index ends up out of range and returns
		// default with a warning.
		int clampedIdx = Mathf.Clamp(idx, 0, FrameCount - 1);
		return GetFrameAt(clampedIdx);
	}
	public CompressedReplayFrame GetFrameAt(int idx)
	{
		// Out-of-range indices return a zeroed frame with a warning instead of throwing.
		if(idx < 0 || idx >= FrameCount)
		{
			Debug.LogWarning($"Trying to access replay oob! {idx}");
			return default;
		}

		return frames[idx];
	}

	public void OnBeforeSerialize()
	{
		// If frames were never created, the previous managed array is left as it is.
		if (frames.IsCreated)
		{
			framesForSerialization = frames.ToArray();
		}
	}

	public void OnAfterDeserialize()
	{
		if(framesForSerialization != null)
		{
			frames = CreateReplayBuffer(framesForSerialization.Length);
			frames.CopyFrom(framesForSerialization);

			// The managed copy is dropped once the native array holds the data.
			framesForSerialization = null;
		}
	}
}
