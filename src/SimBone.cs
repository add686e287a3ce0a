/*
 * Holds initial local position and rotation, plus a length.
 */
using Unity.Collections;
using UnityEngine;

public class SimBone
{
	public Vector3 initialPosLocal;
	public float length;
	
	public Quaternion initialRotLocal = Quaternion.identity;
}
