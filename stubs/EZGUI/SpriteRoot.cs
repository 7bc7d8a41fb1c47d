// Stand-in for EZGUI's SpriteRoot: base of the sprites and sprite controls; keeps size, colour and UVs, draws nothing.
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class SpriteRoot : MonoBehaviour
{
    public enum ANCHOR_METHOD
    {
        UPPER_LEFT,
        UPPER_CENTER,
        UPPER_RIGHT,
        MIDDLE_LEFT,
        BOTTOM_LEFT,
        BOTTOM_CENTER,
        BOTTOM_RIGHT
    }

    public float width;
    public float height;
    public Vector2 pixelDimensions;
    public Color color = Color.white;

    protected Rect uvRect = new Rect(0f, 0f, 1f, 1f);

    public Color Color
    {
        get { return color; }
        set { SetColor(value); }
    }

    public void SetColor(Color c)
    {
        color = c;
    }

    public void SetSize(float w, float h)
    {
        width = w;
        height = h;
    }

    public void SetUVs(Rect uv)
    {
        uvRect = uv;
    }
}
