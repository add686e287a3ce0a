using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Host for replay objects while the game is running, so that we're not marking any systems as DontDestroyOnLoad
/// </summary>
public class ReplayHost : MonoBehaviour
{
	public List<ReplayInstance> replayObjectInstances = new List<ReplayInstance>();

	/// <summary>
	/// Destroying this host clears the system's reference only if it is still the registered host.
	/// </summary>
	public void Awake()
	{
		ReplaySystem.Instance.RegisterReplayHost(this);
	}

	public void OnDestroy()
	{
		ReplaySystem.Instance.UnregisterReplayHost(this);
	}
}
