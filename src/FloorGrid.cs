/*
 * On Start, builds a flat mesh with gridSquares.x by gridSquares.y vertices spaced one unit apart
 * on the XZ plane. It places a small sphere primitive at each vertex, adds two triangles per cell,
 * derives UVs from the X and Z coordinates and assigns the mesh to the MeshFilter. gridSquares
 * counts vertices, so the grid has (x-1) by (y-1) cells.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;

public class FloorGrid : MonoBehaviour
{
    public int2 gridSquares;
    public Vector3[] gridVertices;
    public int[] gridTriangles;
    Mesh gridMesh;
    private MeshRenderer meshRenderer;
    private MeshFilter meshFilter;
    void Start()
    {
        meshRenderer = transform.GetComponent<MeshRenderer>();
        meshFilter = transform.GetComponent<MeshFilter>();
        gridMesh = new Mesh();
        gridMesh.MarkDynamic();
        // The mesh keeps its default 16-bit index format, so x * y must stay at or below 65535
        // vertices.
        gridVertices = new Vector3[gridSquares.x * gridSquares.y];

        for (int i = 0; i < gridSquares.x; i++)
        {
            for (int j = 0; j < gridSquares.y; j++)
            {
                // Row-major by i: with y = 3, the vertex at i = 2, j = 1 has index 7.
                int index = i * gridSquares.y + j;
                float x = i;
                float y = 0;
                float z = j;
                gridVertices[index] = new Vector3(x, y, z);

                // One unparented sphere is created per vertex, so a 10 by 10 grid adds 100 scene
                // objects.
                GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                sphere.name = "Index: " + index;
                sphere.transform.localScale = new Vector3(0.15f, 0.15f, 0.15f);
                sphere.transform.position = gridVertices[index];
            }
        }

        // This length counts triangles rather than indices, and the log reports that count; the
        // array is replaced below by the list, which holds 6 indices per cell.
        gridTriangles = new int[(gridSquares.x - 1) * (gridSquares.y - 1) * 2];
        List<int> newGridTriangles = new List<int>();
        Debug.Log("Triangle Count: " + gridTriangles.Count().ToString());
        for (int i = 0; i < gridSquares.x - 1; i++)
        {
            for (int j = 0; j < gridSquares.y - 1; j++)
            {
                // Each cell becomes two triangles sharing its diagonal: with y = 3 and cell (0,0),
                // the index triples are (0,4,3) and (0,1,4).
                int index0 = i * gridSquares.y + j;
                int index1 = (i + 1) * gridSquares.y + 1 + j;
                int index2 = (i + 1) * gridSquares.y + j;

                int index3 = i * gridSquares.y + j;
                int index4 = i * gridSquares.y + 1 + j;
                int index5 = (i + 1) * gridSquares.y + 1 + j;

                newGridTriangles.Add(index0);
                newGridTriangles.Add(index1);
                newGridTriangles.Add(index2);

                newGridTriangles.Add(index3);
                newGridTriangles.Add(index4);
                newGridTriangles.Add(index5);
            }
        }
        gridTriangles = newGridTriangles.ToArray();


        gridMesh.SetVertices(gridVertices);
        gridMesh.SetTriangles(gridTriangles, 0);

        // Generate UVs
        Vector2[] uvs = new Vector2[gridVertices.Length];
        for (int i = 0; i < uvs.Length; i++)
        {
            // UVs equal the grid coordinates, so a texture spans one cell per unit and repeats
            // across the grid when its wrap mode is Repeat.
            uvs[i] = new Vector2(gridVertices[i].x, gridVertices[i].z);
        }
        gridMesh.uv = uvs;

        // Normals, tangents and bounds are recalculated after the vertices, triangles and UVs are
        // set, because each depends on them.
        gridMesh.RecalculateNormals();
        gridMesh.RecalculateTangents();
        gridMesh.RecalculateBounds();

        meshFilter.mesh = gridMesh;
    }

    void Update()
    {

    }


}
