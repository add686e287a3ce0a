/*
 * Holds inspector settings for a Wwise profiler capture: an output folder, a file name and two
 * network ports.
 */
using UnityEngine;

public class CustomWwiseRecorder : MonoBehaviour {
    // https://www.audiokinetic.com/en/public-library/2024.1.12_8803/
    public string basePath = "/home/selvitro/Dump";
    public string fileName = "stormrunner_wwise.prof";
    public ushort discoveryBroadcastPort = 24024;
    public ushort commandPort = 24025;
}
