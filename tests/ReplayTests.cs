/*
 * Tests the replay building blocks on their own: the Replay frame buffer with its MemoryArena of
 * forces, CompressedReplay frames and JSON, and ReplaySystem playing compressed replays on the
 * scene's ghost objects. Recording makes one frame per given z, body at height 1 and turned 10
 * degrees per unit of z, and Compressed packs that with a fixed name, goal and id so hashes can be
 * compared. Only the ghost test starts the game; the others use plain objects and read the base
 * class's captured log.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules that recording, compressing and playing replays rest on.
/// </summary>
public class ReplayTests : GameTest
{
    /// <summary>
    /// A replay whose body passes through the given z positions, one frame each.
    /// </summary>
    static Replay Recording(params float[] zs)
    {
        // Room for 16 frames, so index 15 is the last slot and larger indices clamp to it.
        var replay = new Replay(16);
        foreach (var z in zs)
        {
            replay.StartFrame();
            replay.GetCurrentFrame().Body.Position = new Vector3(0f, 1f, z);
            replay.GetCurrentFrame().Body.Rotation = Quaternion.Euler(0f, z * 10f, 0f);
            replay.NextFrame();
        }
        return replay;
    }

    static CompressedReplay Compressed(params float[] zs)
    {
        var compressed = new CompressedReplay();
        // The name, goal and id given here are checked again after the JSON round trip.
        compressed.FillReplay(Recording(zs), "Ann", "Goal", 7);
        return compressed;
    }

    [Fact]
    public void RecordingClampsFrameIndicesReusesTheLastFrameAndKeepsForcesPerSlot()
    {
        var replay = Recording(1f, 2f);
        // Slot 15 is written so that the clamp at 99 can be told apart from the last recorded
        // frame.
        replay.GetFrameAt(15).Body.Position = Vector3.one;
        // A negative index clamps to frame 0, whose z is 1.
        Assert.Equal(1f, replay.GetFrameAt(-5).Body.Position.z);
        Assert.True(replay.GetFrameAt(99).Body.Position == Vector3.one);

        // Forces are stored in the replay's Memory arena, passed by ref; each frame and force type
        // keeps its own value, and a type never set reads as zero.
        replay.GetFrameAt(0).Body.SetForce(ForceType.Jump, ref replay.Memory, Vector3.up);
        replay.GetFrameAt(1).Body.SetForce(ForceType.Jump, ref replay.Memory, Vector3.down);
        replay.GetFrameAt(0).FrontWheel.SetForce(ForceType.Slip, ref replay.Memory, Vector3.left);
        Assert.True(replay.GetFrameAt(0).Body.GetForce(ForceType.Jump, ref replay.Memory) == Vector3.up);
        Assert.True(replay.GetFrameAt(1).Body.GetForce(ForceType.Jump, ref replay.Memory) == Vector3.down);
        Assert.True(replay.GetFrameAt(0).Body.GetForce(ForceType.Slip, ref replay.Memory) == Vector3.zero);

        // Five steps on a two-slot replay leave the index at 1, not 5.
        var full = new Replay(2);
        for (int i = 0; i < 5; i++) full.NextFrame();
        Assert.Equal(1, full.CurrentFrameIdx);
    }

    [Fact]
    public void ACopiedReplayRecordsOnWithoutOverwritingTheCopiedForces()
    {
        var replay = Recording(1f);
        replay.GetFrameAt(0).Body.SetForce(ForceType.Jump, ref replay.Memory, Vector3.up);
        // The copy's new frame writes its force into the copy's own arena, and frame 0's copied
        // force must still read back as up.
        var copy = new Replay(replay);
        copy.StartFrame();
        copy.GetCurrentFrame().Body.SetForce(ForceType.Jump, ref copy.Memory, Vector3.down);
        Assert.True(copy.GetFrameAt(0).Body.GetForce(ForceType.Jump, ref copy.Memory) == Vector3.up);
    }

    [Fact]
    public void AFullArenaLogsOnceAndStopsMoving()
    {
        // In a 48-byte arena the offsets advance by 16, so 0, 16 and 32 fit, and the fourth and
        // fifth requests both get 48 once the arena is full.
        var arena = new MemoryArena(48);
        var offsets = Enumerable.Range(0, 5).Select(_ => arena.AllocateOffset<Vector3>()).ToList();
        arena.GetAtOffset<Vector3>(offsets[2]) = Vector3.one;

        Assert.Equal(new nint[] { 0, 16, 32, 48, 48 }, offsets);
        // Two allocations fail, yet the full arena is logged only once.
        Assert.Single(Logs, l => l.Contains("is full"));
        // The value written before the failed allocations is still intact.
        Assert.True(arena.GetAtOffset<Vector3>(offsets[2]) == Vector3.one);
    }

    [Fact]
    public void CompressedFramesClampOrComeBackEmptyOutOfRange()
    {
        var replay = Compressed(1f, 2f, 3f);
        // Clamped lookups pin to the first and last frames, the plain lookup at index 3 returns
        // default and logs that index, and an empty replay gives default even when clamped.
        Assert.Equal(3, replay.FrameCount);
        Assert.Equal(1f, replay.GetFrameAtClamped(-4).Position.z);
        Assert.Equal(3f, replay.GetFrameAtClamped(40).Position.z);
        Assert.Equal(default, replay.GetFrameAt(3));
        Assert.Contains(Logs, l => l.Contains("Trying to access replay oob! 3"));
        Assert.Equal(default, new CompressedReplay().GetFrameAtClamped(0));
    }

    [Fact]
    public void CompressedReplayRoundTripsThroughJsonWithItsHash()
    {
        var replay = Compressed(1f, 2f, 3f);
        var json = JsonUtility.ToJson(replay);
        var loaded = JsonUtility.FromJson<CompressedReplay>(json);

        Assert.Equal(replay.hash, loaded.hash);
        Assert.Equal(("Ann", "Goal", 7ul), (loaded.displayName, loaded.goalName, loaded.steamID));
        Assert.Equal(replay.frames.ToArray(), loaded.frames.ToArray());
        // Frame 1 has z 2, so its turn is 20 degrees; the test allows a degree of difference after
        // compression.
        Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 20f, 0f), loaded.GetFrameAt(1).Rotation) < 1f);
        // Changing one frame's z gives a different hash, so the hash depends on the frame data.
        Assert.NotEqual(replay.hash, Compressed(1f, 2f, 4f).hash);
    }

    [Fact]
    public void GhostsPlayOnFreeBodiesHideOutOfRangeAndStop()
    {
        // The game is started as far as loading the level, so the replay system and ghost host
        // exist.
        Do("wait 0.2\npress Submit\nwait 1");
        var system = ReplaySystem.Instance;
        var ghosts = Object.FindAnyObjectByType<ReplayHost>().replayObjectInstances;
        var (first, second, third) = (Compressed(1f, 2f, 3f), Compressed(5f, 6f), Compressed(8f));

        // Starting first again from frame 2 leaves it on ghost 0 at z 3, second takes ghost 1, and
        // third gets no ghost, so applying its frame logs the missing hash.
        system.StartReplay(first);
        system.StartReplay(first, 2);
        system.StartReplay(second);
        system.StartReplay(third);
        system.UpdateReplays(0);
        Assert.Equal(3f, ghosts[0].transform.position.z);
        Assert.Equal(5f, ghosts[1].transform.position.z);
        system.ApplyReplayFrame(third, 0);
        Assert.Contains(Logs, l => l.Contains($"missing replay with hash {third.hash}"));

        // At update 1 first is past its last frame and its ghost hides, while second moves on to z
        // 6.
        system.UpdateReplays(1);
        Assert.False(ghosts[0].gameObject.activeSelf);
        Assert.Equal(6f, ghosts[1].transform.position.z);

        // Stopping hides the ghost, and applying a frame of the stopped replay does not show it
        // again.
        system.StopReplay(second);
        Assert.False(ghosts[1].gameObject.activeSelf);
        system.ApplyReplayFrame(second, 0);
        Assert.False(ghosts[1].gameObject.activeSelf);
    }
}
