/*
 * Loads a compressed replay from JSON text in Awake. When an object tagged Player enters the
 * trigger, it starts that replay aligned to the player's current global frame and records the
 * marker in the save game. For a newly found marker in a level it shows a found-count popup. For
 * three seconds after a trigger, Update aims the VFX at the replay body's position.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.VFX;

public class ReplayMarker: MonoBehaviour
{
	public TextAsset replayAsset;
	
	public int replayStartOffset;

	public SerializableGuid markerId;

	public VisualEffect triggerVFX;
	private CompressedReplay loadedReplay;
	private float lastTriggerTime = -1000;

	private void Awake()
	{
		if(replayAsset != null)
		{
			loadedReplay = JsonUtility.FromJson<CompressedReplay>(replayAsset.text);
		}
	}

	private void Update()
	{
		if(lastTriggerTime + 3f >= Time.time)
		{
			UpdatePlayerPos();
		}
	}

	private void UpdatePlayerPos()
	{
		if (triggerVFX == null) return;

		// Frames advance at ticksPerSecond times 10, that is 100 per second; 0.5 s after
		// triggering gives frameDiff 50.
		int frameDiff = (int)((Time.time - lastTriggerTime) * Replay.ticksPerSecond * 10f);
		var targetPos = loadedReplay?.GetFrameAtClamped(replayStartOffset + frameDiff).Position ?? default;
		triggerVFX.SetVector3("TargetPosition_position", targetPos);
		triggerVFX.SetVector3("SpawnDirection_direction", (targetPos - transform.position).normalized);
	}

	private void OnTriggerEnter(Collider other)
	{
		Debug.Log($"Hit marker at frame {Player.instance?.GlobalReplayFrameIdx ?? 0}");
		
		if(loadedReplay == null) return;

		if (other.tag != "Player") return;
		
		Debug.Log($"Replay marker {loadedReplay.hash} started");

		// ReplaySystem plays frame global + offset. Passing replayStartOffset minus the current
		// global frame makes that sum equal replayStartOffset right now; offset 200 at global
		// frame 50 passes 150.
		ReplaySystem.Instance.StartReplay(loadedReplay, replayStartOffset - (Player.instance?.GlobalReplayFrameIdx ?? 0));
		
		// Update found markers in the save game
		bool isNewMarkerFound = SaveGameSystem.Instance.UpdateMarkerFound(markerId.ToGuid());
		
		// The popup is shown only the first time a marker is found, and only when a current level
		// is known.
		if(isNewMarkerFound && Player.instance != null && Player.instance.currentLevel != null)
		{
			Guid currentLevelid = Player.instance.currentLevel.id.ToGuid();

			var foundMarkers = SaveGameSystem.Instance.saveGame.foundMarkers;
			var markersInThisLevel = Player.instance.currentLevel.markers;
			
			// Find out which found markers belong to this level, and how many of those have we found?
			int foundMarkersInThisLevel = foundMarkers.Count(m => markersInThisLevel.Any(mi => mi.markerId.ToGuid() == m));
			
			GlobalUI.instance.TextPopup($"Recordings found: {foundMarkersInThisLevel}/{markersInThisLevel.Count}");
		}
		
		// Notify the user they've found a replay
		lastTriggerTime = Time.time;

		if (triggerVFX != null)
		{
			UpdatePlayerPos();
			triggerVFX.SetFloat("SpawnSpeed", Player.instance?.Body.linearVelocity.magnitude ?? 0f);
			triggerVFX.Play();
		}
	}
}
