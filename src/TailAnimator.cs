/*
 * Records rest data for up to 32 tail bones at startup and can restore their local rotations.
 */
using System;
using UnityEngine;

public class TailAnimator : MonoBehaviour
{
	public Rigidbody parentRigidbody;
	public Transform[] bones;
	public float stiffness = 1f;
	private SimBone[] simBones = new SimBone[32];
	private int boneCount;

	private void Awake()
	{
		// Bones past the 32 sim slots are ignored, and boneCount bounds every loop.
		boneCount = Math.Min(simBones.Length, bones.Length);
		for (int i = 0; i < boneCount; i++)
		{
			simBones[i] = new SimBone();
			// The rest position is kept in the rigidbody's local space, and the length falls back
			// to 0.1 for a bone with no parent.
			simBones[i].initialPosLocal = parentRigidbody.transform.InverseTransformPoint(bones[i].position);
			simBones[i].initialRotLocal = bones[i].localRotation;
			simBones[i].length = ((bool)bones[i].parent ? Vector3.Distance(bones[i].parent.position, bones[i].position) : 0.1f);
		}
	}

	private void FixedUpdate()
	{
		for (int i = 0; i < boneCount; i++)
		{
			if (simBones[i] != null)
			{
				_ = parentRigidbody.transform.TransformPoint(simBones[i].initialPosLocal) - bones[i].position;
			}
		}
	}

	public void Reset()
	{
		for (int i = 0; i < boneCount; i++)
		{
			if (!(bones[i] == null) && simBones[i] != null)
			{
				bones[i].localRotation = simBones[i].initialRotLocal;
			}
		}
	}
}
