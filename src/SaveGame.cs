using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Netcode.Components;
using UnityEngine;

/// <summary>
/// This struct holds list references, so copies of it share the same lists.
/// </summary>
public struct SaveGame
{
	/// <summary>
	/// List of visited markers (encoded as Guids)
	/// </summary>
	public List<Guid> foundMarkers;
	/// <summary>
	/// List of visited goals (encoded as Guids of level runs)
	/// </summary>
	public List<Guid> foundGoals;

	public static SaveGame New()
	{
		return new SaveGame()
		{
			foundMarkers = new List<Guid>(),
			foundGoals = new List<Guid>(),
		};
	}
}

/// <summary>
/// For managing the current save file.
/// </summary>
public partial class SaveGameSystem : SystemBase
{
	public static SaveGameSystem Instance => World.DefaultGameObjectInjectionWorld.GetExistingSystemManaged<SaveGameSystem>();

	public SaveGame saveGame = SaveGame.New();

	public void LoadSaveGame()
	{
		// Resets to empty lists. Found state exists only in memory.
		saveGame = SaveGame.New();
	}

	public void SaveSaveGame()
	{

	}

	// Returns if new marker found
	public bool UpdateMarkerFound(Guid markerID)
	{
		// Duplicates return false, so each Guid is stored once. Contains is a linear search.
		if (saveGame.foundMarkers.Contains(markerID))
			return false;
		
		saveGame.foundMarkers.Add(markerID);
			
		return true;
	}

	public bool UpdateGoalFound(Guid goalID)
	{
		if (saveGame.foundGoals.Contains(goalID))
			return false;
		
		saveGame.foundGoals.Add(goalID);

		return true;
	}

	protected override void OnUpdate()
	{
	}
}
