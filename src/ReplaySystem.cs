/*
 * Keeps a map from replay hash to a PlayingReplay that owns one ghost from the registered
 * ReplayHost's instance list. StartReplay claims the lowest free ghost index. UpdateReplays is
 * called from outside with a global frame index and applies frame global + startOffset to each
 * ghost, hiding the ghost when that frame is out of range. A rewindable allocator held by the
 * system backs CompressedReplay frame buffers and is released in OnDestroy.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using UnityEngine;
using Unity.Entities;
using Unity.Netcode.Components;

/// <summary>
/// System that tracks the playing replays and applies their frames to the ghost rigidbodies held by the replay host.
/// </summary>
public partial class ReplaySystem : SystemBase
{
	AllocatorHelper<RewindableAllocator> internalReplayAlloc = new AllocatorHelper<RewindableAllocator>(Allocator.Persistent);
	public RewindableAllocator CompressedReplayAllocator => internalReplayAlloc.Allocator;

	public static ReplaySystem Instance
	{
		get
		{
			if (World.DefaultGameObjectInjectionWorld == null)
			{
				Debug.LogWarning("Invalid replay system access!");
				// Without a default world a new detached instance is returned; it has no
				// registered host and its OnCreate has not run.
				return new ReplaySystem();
			}

			return World.DefaultGameObjectInjectionWorld.GetExistingSystemManaged<ReplaySystem>();
		}
	}

	// Host for replay objects that's not marked as DontDestroyOnLoad
	ReplayHost replayHost;

	Dictionary<int, PlayingReplay> currentPlayingReplays = new Dictionary<int, PlayingReplay>();

	protected override void OnCreate()
	{
		internalReplayAlloc.Allocator.Initialize(102400);
	}

	public void StartReplay(CompressedReplay replay, int replayStartOffset = 0)
	{
		// Replays are keyed by hash, so starting one that is already playing only moves its offset
		// and keeps its ghost.
		if (currentPlayingReplays.ContainsKey(replay.hash))
		{
			// Update the start offset
			currentPlayingReplays[replay.hash].startOffset = replayStartOffset;
			return;
		}
		
		if (replayHost == null)
		{
			Debug.LogError($"Replay host not loaded!");
			return;
		}

		// Each replay instance contains a rigidbody, so the instances are allocated up front instead of per frame.

		// Grab a body that's not used by any other playing replay.
		int bodyIdx = -1;
		for (int i = 0; i < replayHost.replayObjectInstances.Count; i++)
		{
			// Index i is free when no playing replay holds it. If every instance is taken, the
			// loop ends with -1 and the replay silently does not start.
			if (currentPlayingReplays.Values.Any(r => r.bodyIndex == i))
				continue;
			
			bodyIdx = i;
			break;
		}

		if (bodyIdx < 0)
		{
			return;
		}

		currentPlayingReplays.Add(replay.hash, new PlayingReplay(bodyIdx, replay, replayStartOffset));
	}

	public void StopReplay(CompressedReplay replay)
	{
		currentPlayingReplays.TryGetValue(replay.hash, out var playingReplay);
		currentPlayingReplays.Remove(replay.hash);
		
		if(replayHost == null)
			return;

		if(playingReplay != null)
		{
			// A ghost is hidden only when a host is registered and the replay was actually
			// playing.
			replayHost.replayObjectInstances[playingReplay.bodyIndex].gameObject.SetActive(false);
		}
	}

	public void StopAllReplays()
	{
		currentPlayingReplays.Clear();
		
		if(replayHost == null)
			return;

		foreach(var replay in replayHost.replayObjectInstances)
		{
			if(replay != null)
				replay.gameObject.SetActive(false);
		}
	}

	public void RegisterReplayHost(ReplayHost host)
	{
		this.replayHost = host;
	}

	public void UnregisterReplayHost(ReplayHost host)
	{
		if(replayHost == host)
		{
			replayHost = null;
		}
	}

	protected override void OnUpdate()
	{
	}

	public void UpdateReplays(int globalReplayFrameIdx)
	{
		foreach(var (hash, playingReplay) in currentPlayingReplays)
		{
			int replayFrameIdx = globalReplayFrameIdx + playingReplay.startOffset;

			ApplyReplayFrame(playingReplay.replaySource, replayFrameIdx);
		}

		globalReplayFrameIdx++;
	}

	public void ApplyReplayFrame(CompressedReplay replay, int frameIdx)
	{
		if (replayHost == null)
			return;

		if (!currentPlayingReplays.ContainsKey(replay.hash))
		{
			Debug.Log($"Applying replay frame for missing replay with hash {replay.hash}");
			return;
		}

		PlayingReplay playingReplayInfo = currentPlayingReplays[replay.hash];

		ReplayInstance ghost = replayHost.replayObjectInstances[playingReplayInfo.bodyIndex];

		// Frames outside 0..FrameCount-1 hide the ghost, for example before a negative offset
		// catches up or after the recording ends.
		if (frameIdx >= 0 && frameIdx < replay.FrameCount)
		{
			var frame = replay.GetFrameAt(frameIdx);

			ghost.gameObject.SetActive(true);

			ghost.ApplyFrame(frame);
		}
		else
		{
			ghost.gameObject.SetActive(false);
		}
	}

	protected override void OnDestroy()
	{
		internalReplayAlloc.Allocator.Dispose();
		internalReplayAlloc.Dispose();
	}
}
