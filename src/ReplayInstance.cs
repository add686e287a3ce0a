using UnityEngine;

/// <summary>
/// Copy data from the replay to the rigidbody
/// </summary>
public class ReplayInstance : MonoBehaviour
{
	public Rigidbody rbBody;

	/// <summary>
	/// Writes through the Rigidbody, not the transform. An instance with no body is ignored.
	/// </summary>
	public void ApplyFrame(CompressedReplayFrame frame)
	{
		if (rbBody == null) return;

		rbBody.position = frame.Position;
		rbBody.rotation = frame.Rotation;
		rbBody.linearVelocity = frame.Velocity;
		rbBody.angularVelocity = frame.AngularVelocity;
	}
}
