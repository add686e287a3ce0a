/*
 * A pickup that grants the player a ping lasting duration when the Player-tagged collider enters
 * it, then deactivates until the level resets.
 */
using UnityEngine;

public class PingDevice : MonoBehaviour {
    public float duration = 5;

    public void OnTriggerEnter(Collider other) {
        if (other.tag == "Player") {
            Player.instance.AddPingDevice(duration);
            gameObject.SetActive(false);
        }
    }
}
