/*
 * Clones a base skinned mesh shellCount times and gives each clone's second material a rising
 * _ShellPercent. Each frame it feeds every clone the player's speed as a 0–1 fraction of
 * maxAirSpeed.
 */
using UnityEngine;
using System.Collections.Generic;

public class Shellify : MonoBehaviour {
    public GameObject baseShell;
    public int shellCount = 8;
    public float maxAirSpeed = 50;
    private List<GameObject> shells = new();

    void Start() {
        if (baseShell != null) {
            for (int i = 0; i < shellCount; i++) {
                // Passing true keeps each clone's world pose under the same parent.
                var copy = GameObject.Instantiate(baseShell, baseShell.transform.parent, true);
                var material = copy.GetComponent<SkinnedMeshRenderer>().materials[1];
                // Shell i gets (i+1)/shellCount, so 8 shells run from 0.125 to 1; the base mesh is
                // not among them.
                material.SetFloat("_ShellPercent", (float)(i + 1) / shellCount);
                shells.Add(copy);
            }
        }
    }

    void Update() {
        // Without a player the speed counts as 0; a speed of 25 with maxAirSpeed 50 gives 0.5.
        var speed = Mathf.Clamp01((Player.instance?.Body.linearVelocity.magnitude ?? 0) / maxAirSpeed);

        foreach (var shell in shells) {
            var material = shell.GetComponent<SkinnedMeshRenderer>().materials[1];
            material.SetFloat("_Speed", speed);
        }
    }
}
