/*
 * Marks the checkpoint completed when its trigger relay reports the player, unless locked. It
 * keeps the first and latest hit times and supplies a respawn pose on the floor under its
 * collider.
 */
using UnityEngine;

public class Checkpoint : MonoBehaviour {
	public TriggerRelay Trigger;
	public bool IsCompleted = false;
	public bool IsLocked = false;

	public float FirstHitTime = 0;
	public float LastHitTime = 0;

	void Awake() {
		Trigger.TriggeredByPlayer += OnPlayerEnter;
	}

	public PosRot GetRespawn() {
		var bounds = GetComponent<Collider>().bounds;

		var ray = new Ray(new Vector3(bounds.center.x, bounds.max.y, bounds.center.z), Vector3.down);
		// Casts down from the top centre of the collider bounds for the full bounds height; a miss
		// falls back to the transform position.
		if (Physics.Raycast(ray, out var hit, bounds.size.y)) {
			return new PosRot(hit.point, transform.rotation);
		}

		return new PosRot(transform.position, transform.rotation);
	}

	void OnPlayerEnter() {
		if (!IsLocked) {
			if (!IsCompleted) {
				FirstHitTime = Time.time;
			}

			IsCompleted = true;
			LastHitTime = Time.time;
		}
	}
}
