using UnityEngine;

public class PlayerState {
	/// <summary>
	/// Starts far in the past so no jump input counts as recent at startup.
	/// </summary>
	public float LastJumpInput = -1000;
	public float PingTimer = float.MaxValue;

	// If set, the player can't move at all
	// Used for the intro sequence
	public float LockedUntil = 0.0f;

	// this is adjusted over time because it's easier to add up times that way than
	// store the total time and subtract a lap's time as it passes
	public float RunStartTime = 0;

	/// <summary>
	/// Derived on each read from Time.time, so moving RunStartTime shifts the total.
	/// </summary>
	public float RunTime => Time.time - RunStartTime;
	public float LastRunTime = 0;

	public bool AllowReverse = false;
	public bool SubmittedScore = false;
};
