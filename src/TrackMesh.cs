/*
 * Holds per-point track data in native lists of positions, normals, flags and distances, plus the
 * total distance travelled; Clear empties all of them together. The lists use persistent native
 * memory, which lasts until disposed rather than being collected.
 */
using Unity.Collections;
using Unity.Mathematics;

public class TrackMesh {
    public float totalDistanceTraveled;
    public NativeList<float3> worldPositions = new(Allocator.Persistent);
    public NativeList<float3> worldNormals = new(Allocator.Persistent);
    public NativeList<int> flags = new(Allocator.Persistent);
    public NativeList<float> distances = new(Allocator.Persistent);

    public void Clear() {
        worldPositions.Clear();
        worldNormals.Clear();
        flags.Clear();
        distances.Clear();
        totalDistanceTraveled = 0;
    }
}
