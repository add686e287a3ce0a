/*
 * Stores one rigidbody's pose and velocities, plus a 16-slot Vector3 force block reserved in a
 * MemoryArena. ForcesStart addresses the block and the ForceType value is the slot index. GetForce
 * and SetForce must receive the arena that reserved the block.
 */
using System;
using Unity.Burst;
using Unity.Netcode.Components;
using Unity.Entities;
using UnityEngine;
using static UnityEngine.Mesh;

/// <summary>
/// State of one rigidbody in a replay frame, with an arena-backed array of force values.
/// </summary>

public struct RigidbodyReplayFrame
{
	public const int MaxForces = 16;
	
	public Vector3 Position;
	public Quaternion Rotation;
	public Vector3 Velocity;
	public Vector3 AngularVelocity;

	public nint ForcesStart;
	public int ForceCount;

	public RigidbodyReplayFrame(ref MemoryArena arena)
	{
		Position = Vector3.zero;
		Rotation = Quaternion.identity;
		Velocity = Vector3.zero;
		AngularVelocity = Vector3.zero;

		// Each construction reserves a new block; Replay.StartFrame builds three of these per
		// recorded frame.
		ForcesStart = arena.AllocateArrayOffset<Vector3>(MaxForces);
		ForceCount = MaxForces;
	}

	public void LoadFromRigidbody(Rigidbody rb)
	{
		Position = rb.transform.position;
		Rotation = rb.transform.rotation;
		Velocity = rb.linearVelocity;
		AngularVelocity = rb.angularVelocity;
	}

	public void WriteToRigidbody(Rigidbody rb)
	{
		rb.transform.position = Position;
		rb.transform.rotation = Rotation;

		// Kinematic bodies only get their transform set; velocities are left untouched.
		if (!rb.isKinematic)
		{
			rb.linearVelocity = Velocity;
			rb.angularVelocity = AngularVelocity;
		}
	}
	
	public Vector3 GetForce(ForceType fType, ref MemoryArena arena)
	{
		// The cast ForceType must be below MaxForces to stay inside this frame's block.
		return arena.GetAtOffset<Vector3>(ForcesStart, (int)fType);
	}

	public void SetForce(ForceType fType, ref MemoryArena arena, Vector3 val)
	{
		arena.GetAtOffset<Vector3>(ForcesStart, (int)fType) = val;
	}
}
