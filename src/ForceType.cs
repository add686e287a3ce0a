/// <summary>
/// Kinds of tracked force; each value is a force slot of a RigidbodyReplayFrame, so there are
/// fewer than RigidbodyReplayFrame.MaxForces.
/// </summary>
public enum ForceType
{
	Acceleration,
	Braking,
	WheelVelocity,
	Aim,
	Slip,
	Downforce,
	Jump,
	Crouch,
	TiltForward,
}
