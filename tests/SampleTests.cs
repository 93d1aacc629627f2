/*
 * Runs two sample scenes. The host test steps server time in tenths of a second and records when
 * its player's body gets a push. The grid test builds a 3 by 3 floor mesh and checks its vertices,
 * triangle order, UVs and a marker object per vertex.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using Xunit;

public class SampleTests
{
    [Fact]
    public void HostPushesItsPlayersBodyEveryTwoSecondsOfServerTime()
    {
        Scene.Build("host");
        NetworkManager host = NetworkManager.Singleton;
        Assert.True(host.IsHost && host.IsServer && host.IsClient);
        Rigidbody body = host.LocalClient.PlayerObject.GetComponent<Rigidbody>();
        List<float> pushes = new List<float>();
        Vector3 force = body.GetAccumulatedForce();
        for (int frame = 3; frame <= 65; frame++)
        {
            Scene.At(frame / 10f);
            // The stub's rigidbody never clears its accumulated force, so any change between two
            // frames marks a push made in that frame.
            if (!body.GetAccumulatedForce().Equals(force)) { pushes.Add(frame / 10f); }
            force = body.GetAccumulatedForce();
        }
        Assert.Equal(new[] { 2f, 4f, 6f }, pushes);
    }

    [Fact]
    public void FloorGridBuildsItsMeshAndAMarkerForEachVertex()
    {
        Scene.Build("grid", "3", "3");
        Mesh mesh = GameObject.Find("FloorGrid").GetComponent<MeshFilter>().mesh;
        Assert.Equal(9, mesh.vertices.Length);
        // Three by three vertices make two by two cells with two triangles each, so 8 triangles of
        // 3 indices, 24 in all.
        Assert.Equal(8 * 3, mesh.triangles.Length);
        // (i,j), (i+1,j+1), (i+1,j) then (i,j), (i,j+1), (i+1,j+1), cell by cell
        Assert.Equal(new[] { 0, 4, 3, 0, 1, 4, 1, 5, 4, 1, 2, 5 }, mesh.triangles.Take(12));
        for (int i = 0; i < 9; i++)
        {
            Vector3 vertex = mesh.vertices[i];
            // Integer division gives x and the remainder gives z, so index 4 is at (1, 0, 1) and
            // index 5 at (1, 0, 2).
            Assert.Equal(new Vector3(i / 3, 0, i % 3), vertex);
            Assert.Equal((vertex.x, vertex.z), (mesh.uv[i].x, mesh.uv[i].y));
            Assert.Equal(vertex, GameObject.Find("Index: " + i).transform.position);
        }
    }
}
