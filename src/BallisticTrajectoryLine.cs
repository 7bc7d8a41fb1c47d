/*
 * Draws the trajectory as a flat ribbon mesh: each path point becomes a pair of vertices placed
 * WIDTH above and below it, and each two neighbouring pairs are joined by two triangles.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class BallisticTrajectoryLine : BallisticTrajectory
{
    const float WIDTH = 0.1f;
    Mesh _mesh;
    Vector3[] _vertices;

    protected override void Init(int stepsCount)
    {
        // stepsCount points give stepsCount - 1 segments, so CreateMesh allocates 2 * stepsCount
        // vertices, exactly the slots SetPosition fills for ids 0 to stepsCount - 1.
        CreateMesh(stepsCount - 1);
    }

    protected override void SetPosition(int id, Vector3 pos)
    {
        _vertices[id * 2] = pos + new Vector3(0, WIDTH, 0);
        _vertices[id * 2 + 1] = pos - new Vector3(0, WIDTH, 0);
    }

    protected override void PostUpdate()
    {
        // Vertices are edited in the local array, so assigning it back is what moves the mesh.
        _mesh.vertices = _vertices;
    }

    private void CreateMesh(int segmentsCount)
    {
        _vertices = new Vector3[2 * (segmentsCount + 1)];

        Vector2[] uv = new Vector2[2 * (segmentsCount + 1)];
        float step = 1.0f / segmentsCount;
        float xPos = 0.0f;

        for (int i = 0; i <= segmentsCount; i++)
        {
            _vertices[i * 2] = Vector3.zero;
            _vertices[i * 2 + 1] = Vector3.zero;

            // u climbs in steps of 1 / segmentsCount along the ribbon, and v is 1 on the top
            // vertex and 0 on the bottom.
            uv[i * 2] = new Vector2(xPos, 1.0f);
            uv[i * 2 + 1] = new Vector2(xPos, 0.0f);

            xPos += step;
        }

        // Example for 64 points: 63 segments and 378 indices. Segment k joins the pairs (2k, 2k+1)
        // and (2k+2, 2k+3).
        int[] triangles = new int[6 * segmentsCount];

        int triangleIndex = 0;
        for (int stripIndex = 0; stripIndex < segmentsCount; ++stripIndex)
        {
            int vertexIndex = stripIndex * 2;

            triangles[triangleIndex++] = vertexIndex;
            triangles[triangleIndex++] = vertexIndex + 2;
            triangles[triangleIndex++] = vertexIndex + 1;

            triangles[triangleIndex++] = vertexIndex + 1;
            triangles[triangleIndex++] = vertexIndex + 2;
            triangles[triangleIndex++] = vertexIndex + 3;
        }
    
        _mesh = new Mesh();
        _mesh.vertices = _vertices;
        _mesh.uv = uv;
        _mesh.triangles = triangles;
    
        GetComponent<MeshFilter>().mesh = _mesh;
    }
}
