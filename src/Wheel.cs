/*
 * Plain result records for wheel physics: ground contact with its normal and forward direction,
 * and the slip velocity.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class WheelCollisionResult {
    public bool OnGround;
    public Vector3 GroundNormal;
    public Vector3 ForwardDirection;
}

public class WheelUpdateResult {
    public Vector3 SlipVelocity;
}
