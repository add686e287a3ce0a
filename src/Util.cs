/*
 * Frame-rate independent exponential smoothing from a toward b.
 */
using UnityEngine;

public static class Util
{
	public static float ExpDecay(float a, float b, float decay, float delta)
	{
		// For example a=10, b=0, decay=1 and delta=0.693 give about 5, and decay 0 returns a.
		return b + (a - b) * Mathf.Exp((0f - decay) * delta);
	}

	public static Vector3 ExpDecay(Vector3 a, Vector3 b, float decay, float delta)
	{
		return new Vector3(ExpDecay(a.x, b.x, decay, delta), ExpDecay(a.y, b.y, decay, delta), ExpDecay(a.z, b.z, decay, delta));
	}
}
