/*
 * Raises TriggeredByPlayer when a collider tagged Player enters this object's trigger.
 */
using UnityEngine;

public class TriggerRelay : MonoBehaviour
{
	public delegate void EmtpyEventHandler();
	public event EmtpyEventHandler TriggeredByPlayer;

	private void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag("Player"))
		{
			this.TriggeredByPlayer?.Invoke();
		}
	}
}
