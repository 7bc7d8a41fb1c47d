/*
 * Draws a ring-shaped progress bar as a single mesh of 32 quads between InnerRadius and
 * OuterRadius. The arc spans Value of a full turn: 1 is a whole circle and 0.5 is half. CreateMesh
 * builds the topology and UVs once, and UpdateMesh moves the vertices onto the arc. In the editor
 * the mesh is rebuilt every frame so inspector changes show; in play mode it is rebuilt only when
 * Value changes.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]

public class HUD_ProgressCircular : MonoBehaviour 
{
    private const int SEGMENTS_COUNT = 32;

    Mesh _mesh;

    public float InnerRadius = 100f;
    public float OuterRadius = 120f;

    float _value = 1f;
    public float Value
    {
        get { return _value; }
        set
        {
            // Exact equality skips the rebuild when the same value is assigned again.
            if (_value != value)
            {
                _value = value;
                UpdateMesh();
            }
        }
    }

    void Awake()
    {
        CreateMesh();

        if (Application.isPlaying)
        {
            UpdateMesh();
        }
    }

    void Update()
    {
        if (!Application.isPlaying)
        {
            UpdateMesh();
        }
    }

    private void CreateMesh()
    {
        // 33 columns of two vertices, one column per segment edge, including the closing edge.
        var v = new Vector3[(SEGMENTS_COUNT + 1) * 2];
        var uv = new Vector2[(SEGMENTS_COUNT + 1) * 2];

        const float HALF_SEGMENTS_COUNT = (float)SEGMENTS_COUNT / 2f;
        const int HALF_HEIGHT = 50;

        // 0.5 / 16 = 1/32, so U runs from 0 at the first column to 1 at the 33rd.
        const float uvOffset = 0.5f / HALF_SEGMENTS_COUNT;
        float uvy = 0;

        for (int i = 0; i <= SEGMENTS_COUNT; ++i)
        {
            // These positions are placeholders; UpdateMesh overwrites every vertex with its ring
            // position.
            v[i * 2 + 0] = new Vector3(20f * (float)i, HALF_HEIGHT, 0);
            v[i * 2 + 1] = new Vector3(20f * (float)i, 0, 0);
            uv[i * 2 + 0] = new Vector2(uvy, 1);
            uv[i * 2 + 1] = new Vector2(uvy, 0);
            uvy += uvOffset;
        }

        var tri = new int[SEGMENTS_COUNT * 2 * 3];

        int x = 0;
        for (int i = 0; i < SEGMENTS_COUNT; ++i)
        {
            int index = i * 2;

            // Two triangles per quad join column i (vertices index and index + 1) to column i + 1
            // (index + 2 and index + 3), giving 32 * 6 = 192 indices.
            tri[x++] = index;
            tri[x++] = index + 2;
            tri[x++] = index + 1;

            tri[x++] = index + 1;
            tri[x++] = index + 2;
            tri[x++] = index + 3;
        }

        _mesh = new Mesh();
        _mesh.vertices = v;
        _mesh.uv = uv;
        _mesh.triangles = tri;
        GetComponent<MeshFilter>().mesh = _mesh;
    }


    private void UpdateMesh()
    {
        var angle = 0f;
        // The angular step per segment, so the 32 segments together cover 2π * Value radians.
        var delta = 2.0f * Mathf.PI * Value / (float)SEGMENTS_COUNT;

        // Both rings start pointing straight down. Even vertices take the inner radius and odd
        // vertices the outer one, matching the UV rows set in CreateMesh.
        var i1 = new Vector3(0, -InnerRadius, 0);
        var i2 = new Vector3(0, -OuterRadius, 0);

        var vertices = _mesh.vertices;

        for (int i = 0; i <= SEGMENTS_COUNT; ++i)
        {
            vertices[i*2]   = RotatePoint(i1, angle);
            vertices[i*2+1] = RotatePoint(i2, angle);
            // The angle is decreased, so with the standard rotation in RotatePoint the arc sweeps
            // clockwise from the bottom.
            angle -= delta;
        }

        _mesh.vertices = vertices;
    }

    private static Vector3 RotatePoint(Vector3 p, float angle)
    {
        float sinAngle = Mathf.Sin(angle);
        float cosAngle = Mathf.Cos(angle);

        return new Vector3(p.x*cosAngle - p.y*sinAngle, p.y*cosAngle + p.x*sinAngle, 0);
    }
}
