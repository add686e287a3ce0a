/*
 * A mutable position and rotation pair, used as a checkpoint respawn pose.
 */
using UnityEngine;

public class PosRot {
    public Vector3 Position;
    public Quaternion Rotation;

    public PosRot(Vector3 position, Quaternion rotation) {
        Position = position;
        Rotation = rotation;
    }
}
