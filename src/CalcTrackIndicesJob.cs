/*
 * Turns a path of n points into triangle indices for a strip with two vertices per point, at 2i
 * and 2i+1, the layout CalcTrackPositionsJob writes. Each segment gets two triangles, so
 * outIndexBuffer needs 6*(n-1) entries.
 */
using Unity.Burst;
using UnityEngine;
using Unity.Jobs;
using Unity.Collections;
using static UnityEngine.Mesh;

[BurstCompile]
public struct CalcTrackIndicesJob : IJob
{
    [ReadOnly]
    public NativeArray<Unity.Mathematics.float3> inPositionsWorld;

    [WriteOnly]
    public NativeArray<ushort> outIndexBuffer;

    public void Execute()
    {
        for (int i = 0; i < inPositionsWorld.Length - 1; i++)
        {
            ushort vertIndex = (ushort)(i * 2);
            ushort vertIndex2 = (ushort)(vertIndex + 1);

            ushort vertIndex3 = (ushort)((i + 1) * 2);
            ushort vertIndex4 = (ushort)(vertIndex3 + 1);

            // For i = 0 the two triangles are 0,2,3 and 0,3,1.
            outIndexBuffer[i * 6 + 0] = vertIndex;
            outIndexBuffer[i * 6 + 1] = vertIndex3;
            outIndexBuffer[i * 6 + 2] = vertIndex4;

            outIndexBuffer[i * 6 + 3] = vertIndex;
            outIndexBuffer[i * 6 + 4] = vertIndex4;
            outIndexBuffer[i * 6 + 5] = vertIndex2;
        }
    }
}
