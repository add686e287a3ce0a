/*
 * Checks that CalcTrackPositionsJob turns each of three points into a pair of track vertices and
 * that CalcTrackIndicesJob joins consecutive pairs with two triangles each. Both jobs run
 * synchronously through Run and share the positions array.
 */
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

public class TrackMeshJobTests
{
    [Fact]
    public void PointsBecomeTwoVerticesEachAndSegmentsTwoTriangles()
    {
        var positions = Array(new float3(0f, 0f, 0f), new float3(0f, 0f, 1f), new float3(0f, 0f, 2f));
        var up = new float3(0f, 1f, 0f);
        // Three points at two vertices each need six slots in every per-vertex output buffer.
        var vertices = new NativeArray<float3>(6, Allocator.Temp);
        var uvs = new NativeArray<float2>(6, Allocator.Temp);
        new CalcTrackPositionsJob
        {
            inPositionsWorld = positions,
            inNormalsWorld = Array(up, up, up),
            inDistances = Array(0f, 1f, 2f),
            inFlags = Array(1, 0, 1),
            outVertexBuffer = vertices,
            outNormalBuffer = new NativeArray<float3>(6, Allocator.Temp),
            outUvBuffer = uvs,
            trackWidth = 0.5f,
        }.Run();
        // Three points make two segments, and six indices per segment give twelve.
        var indices = new NativeArray<ushort>(12, Allocator.Temp);
        new CalcTrackIndicesJob { inPositionsWorld = positions, outIndexBuffer = indices }.Run();

        // Primary points spread across the track; the non-primary one stays on the centre line.
        Assert.Equal(new Vector3(-0.5f, 0f, 0f), (Vector3)vertices[0]);
        Assert.Equal(new Vector3(0.5f, 0f, 0f), (Vector3)vertices[1]);
        Assert.Equal(new Vector3(0f, 0f, 1f), (Vector3)vertices[2]);
        Assert.Equal(new Vector3(0f, 0f, 1f), (Vector3)vertices[3]);
        Assert.Equal(new Vector3(0.5f, 0f, 2f), (Vector3)vertices[5]);
        Assert.Equal(2f, uvs[2].y);
        // Segment i gives triangles 2i, 2i+2, 2i+3 and 2i, 2i+3, 2i+1, so for i = 1 they are 2, 4,
        // 5 and 2, 5, 3.
        Assert.Equal(new ushort[] { 0, 2, 3, 0, 3, 1, 2, 4, 5, 2, 5, 3 }, indices.ToArray());
    }

    /// <summary>
    /// Copies managed values into a Temp native array so the job inputs can be written inline.
    /// </summary>
    static NativeArray<T> Array<T>(params T[] items) where T : struct
    {
        var array = new NativeArray<T>(items.Length, Allocator.Temp);
        array.CopyFrom(items);
        return array;
    }
}
