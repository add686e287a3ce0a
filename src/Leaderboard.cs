using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[Serializable]
public class LeaderboardEntry {
    // if the user is logged in with steam, this will be the steam id
    // if the user is not logged in with steam, this will be 0
    public ulong userSteamID = 0;

    // if the user is logged in with steam, this will be the steam username
    // if the user is not logged in with steam, this will be whatever they
    // typed into the name field
    public string userName = "";

    public SerializableGuid levelID = SerializableGuid.Empty;
    public SerializableGuid goalID = SerializableGuid.Empty;
    public float time;

    // returns true if they're the same player, including if the player isn't
    // logged into steam but typed in the same name before
    public bool SamePlayer(LeaderboardEntry other) {
        // Anonymous players match by typed name; a steam player never matches an anonymous one
        // with the same name.
        if (userSteamID == 0 && other.userSteamID == 0) {
            return userName == other.userName;
        }

        return userSteamID == other.userSteamID;
    }

    public bool SameGoal(LeaderboardEntry other) {
        return levelID == other.levelID && goalID == other.goalID;
    }
}

[Serializable]
public class LeaderboardSave {
    public List<LeaderboardEntry> Entries = new();
}

public class Leaderboard {
    public LeaderboardSave saveData = new();

    public void Load() {
        // Reads from the process working directory; any failure keeps the current, possibly empty,
        // data.
        try {
            string json = File.ReadAllText("leaderboard.json");
            saveData = JsonUtility.FromJson<LeaderboardSave>(json);
            // Sorting fastest first lets GetEntryAtIdx read ranks in order.
            saveData.Entries.Sort((a, b) => a.time < b.time ? -1 : 1);
        } catch (Exception ex) {
            Debug.LogWarning("Loading leaderboard failed:");
            Debug.LogWarning(ex);
        }
    }

    public void Save() {
        try {
            // The comparer never returns 0, so equal times have no fixed order.
            saveData.Entries.Sort((a, b) => a.time < b.time ? -1 : 1);

            string json = JsonUtility.ToJson(saveData);
            File.WriteAllText("leaderboard.json", json);
        } catch (Exception ex) {
            Debug.LogError("Saving leaderboard failed!");
            Debug.LogError(ex);
        }
    }

    public void AddEntry(LeaderboardEntry newEntry) {
        // not logged in, just skip it
        if (newEntry.userSteamID == 0 && newEntry.userName == "") {
            return;
        }

        bool updated = false;
        // Keeps at most one entry per player and goal, replacing its time only if the new one is
        // strictly faster.
        foreach (var entry in saveData.Entries) {
            if (!entry.SamePlayer(newEntry) || !entry.SameGoal(newEntry)) {
                continue;
            }

            updated = true;

            if (entry.time <= newEntry.time) {
                break;
            }

            entry.time = newEntry.time;
            break;
        }

        if (!updated) {
            // The new entry is appended unsorted; Save sorts it into place before writing.
            saveData.Entries.Add(newEntry);
        }

        Save();
    }

    /// <summary>
    /// Returns the entry with the given zero-based rank for this level and goal, or null when there
    /// are fewer entries.
    /// </summary>
    public LeaderboardEntry GetEntryAtIdx(SerializableGuid levelID, SerializableGuid goalID, int offset) {
        int index = 0;
        foreach (var entry in saveData.Entries) {
            if (entry.levelID != levelID || entry.goalID != goalID) {
                continue;
            }

            if (index == offset) {
                return entry;
            }

            index++;
        }

        return null;
    }
}
