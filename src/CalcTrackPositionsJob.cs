/*
 * Expands each path point into two vertices at 2i and 2i+1, offset to either side along the cross
 * product of the travel direction and the point's normal. It also writes matching normals and UVs.
 * The last point reuses the direction from its predecessor, so the job needs at least two points,
 * and every output buffer needs 2n entries.
 */
using Unity.Burst;
using UnityEngine;
using Unity.Jobs;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using static UnityEngine.Mesh;
using Unity.Mathematics;

[BurstCompile]
public struct CalcTrackPositionsJob : IJob
{
    [ReadOnly]
    public NativeArray<float3> inPositionsWorld;

    [ReadOnly]
    public NativeArray<float3> inNormalsWorld;

    [ReadOnly]
    public NativeArray<float> inDistances;

    [ReadOnly]
    public NativeArray<int> inFlags;

    [NativeDisableContainerSafetyRestriction]
    [WriteOnly]
    public NativeArray<float3> outVertexBuffer;

    [NativeDisableContainerSafetyRestriction]
    [WriteOnly]
    public NativeArray<float3> outNormalBuffer;

    [NativeDisableContainerSafetyRestriction]
    [WriteOnly]
    public NativeArray<float2> outUvBuffer;

    public float trackWidth;

    public void Execute()
    {
        for(int i = 0; i < inPositionsWorld.Length; i++)
        {
            Vector3 pos = inPositionsWorld[i];
            Vector3 nextDir;
            float dist;
            if(i != inPositionsWorld.Length - 1)
            {
                Vector3 nextPos = inPositionsWorld[i + 1];
                Vector3 diff = nextPos - pos;
                (nextDir, dist) = (diff.normalized, diff.magnitude);
            }
            else
            {
                Vector3 prevPos = inPositionsWorld[i - 1];
                Vector3 diff = pos - prevPos;
                (nextDir, dist) = (diff.normalized, diff.magnitude);
            }

            Vector3 normal = inNormalsWorld[i];
            // Direction is unit length, so the offset equals trackWidth only when the normal is
            // unit length and perpendicular to the direction.
            Vector3 sideways = Vector3.Cross(nextDir, normal);

            int flags = inFlags[i];
            bool isPrimary = (flags & 1) > 0;

            // Points without bit 0 set get zero offset, so both vertices sit on the point and the
            // strip narrows to nothing there.
            float sidewaysMul = isPrimary ? trackWidth : 0.0f;

            outVertexBuffer[i * 2] = pos + sideways * sidewaysMul;
            outVertexBuffer[i * 2 + 1] = pos + sideways * -sidewaysMul;

            outNormalBuffer[i * 2] = normal;
            outNormalBuffer[i * 2 + 1] = normal;

            float width = trackWidth * 2.0f;
            // U follows path distance divided by 32*trackWidth; with trackWidth 0.5 and distance
            // 16, U is 1. V is 0 and 1 across primary points and 2 for both vertices otherwise.
            outUvBuffer[i * 2] = new float2(inDistances[i] / width / 16, isPrimary ? 0.0f : 2);
            outUvBuffer[i * 2 + 1] = new float2(inDistances[i] / width / 16, isPrimary ? 1.0f : 2);
        }
    }
}
