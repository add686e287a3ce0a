/*
 * Compresses frames one by one into the output array. Each compressed position and decompressed
 * rotation is folded into one hash, which is written to the NativeReference. Because the hash
 * reads values back from the compressed frame, it covers the quantized rotation rather than the
 * source one.
 */
using System;
using System.Runtime.InteropServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Netcode.Components;
using UnityEngine;

/// <summary>
/// Struct for converting a replay frame to compressed replay frame
/// </summary>
public struct ReplayCompressionJob: IJob
{
	[ReadOnly]
	public NativeArray<ReplayFrame> inFrames;

	[WriteOnly]
	public NativeArray<CompressedReplayFrame> outFrames;

	[WriteOnly]
	public NativeReference<int> hash;

	public ReplayCompressionJob(NativeArray<ReplayFrame> sourceReplay, NativeArray<CompressedReplayFrame> outReplay, NativeReference<int> outHash)
	{
		inFrames = sourceReplay;
		outFrames = outReplay;
		hash = outHash;
	}
	public void Execute()
	{
		HashCode ht = new HashCode();

		// Taking the shorter length keeps reads and writes inside both arrays when their sizes
		// differ.
		int actualFrameCount = Math.Min(inFrames.Length, outFrames.Length);
		for (int i = 0; i < actualFrameCount; ++i)
		{
			// Simply compress it
			CompressedReplayFrame f = new CompressedReplayFrame(inFrames[i]);
			outFrames[i] = f;

			// Not reliable enough since its based on float reading
			ht.Add(f.Position.x);
			ht.Add(f.Position.y);
			ht.Add(f.Position.z);

			// Each read of Rotation decompresses the packed value again, so this block unpacks it
			// four times per frame.
			ht.Add(f.Rotation.x);
			ht.Add(f.Rotation.y);
			ht.Add(f.Rotation.z);
			ht.Add(f.Rotation.w);
		}

		hash.Value = ht.ToHashCode();

		Debug.Log($"successfully converted {actualFrameCount} frames to replay (size is {outFrames.Length * Marshal.SizeOf<CompressedReplayFrame>()/1024}kb)");
	}
}
