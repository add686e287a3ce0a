/*
 * Tracks which level goals are reached by reading their finish checkpoints, and resets them for a
 * new run. Update rebuilds the completion flag, completion time and latest goal from scratch every
 * frame. The checkpoints' IsCompleted and FirstHitTime therefore hold the real state, and
 * ResetLevel only clears those and reactivates the ping devices.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LevelGoal {
#nullable disable
    public Checkpoint finish;
    public SerializableGuid id = SerializableGuid.Empty;
    public string name = "empty";
    public Color color = Color.red;
#nullable restore
}

public class Level : MonoBehaviour {
    public List<LevelGoal> goals = new();
    public List<ReplayMarker> markers = new();
    public List<PingDevice> pingDevices = new();

    [NonSerialized]
    public bool isCompleted = false;

    [NonSerialized]
    public float completionTime = 0;

    [NonSerialized]
    public LevelGoal lastGoal;

    [NonSerialized]
    public float lastCheckpointTime = -100;

    [SerializeField]
    public SerializableGuid id = SerializableGuid.Empty;

    void Update() {
        // The -100 sentinel is lower than any real hit time, since Time.time starts at zero, so
        // the first finished goal always wins the comparison.
        lastCheckpointTime = -100;
        completionTime = 0;
        isCompleted = false;

        foreach (var goal in goals) {
            if (goal == null || goal.finish == null || !goal.finish.IsCompleted) {
                continue;
            }

            isCompleted = true;
            // This ends as the time of the last finished goal in list order, not the latest hit:
            // for goals hit at 12 s and 30 s, listed in that order it is 30, and reversed it is
            // 12.
            completionTime = goal.finish.FirstHitTime;
            // lastGoal is the finished goal that was first hit most recently.
            if (goal.finish.FirstHitTime > lastCheckpointTime) {
                lastCheckpointTime = goal.finish.FirstHitTime;
                // When no goal is finished, lastGoal is not cleared and keeps its previous value.
                lastGoal = goal;
            }
        }
    }

    /// <summary>
    /// Clears IsCompleted but not the hit times; the next entry overwrites FirstHitTime because
    /// IsCompleted is false again.
    /// </summary>
    public void ResetLevel() {
        foreach (var goal in goals) {
            if (goal == null || goal.finish == null) {
                continue;
            }

            goal.finish.IsCompleted = false;
        }

        foreach (var device in pingDevices) {
            device.gameObject.SetActive(true);
        }

        isCompleted = false;
    }
}
