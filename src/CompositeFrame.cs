/*
 * Resizes a frame built from child pieces. SetWidth moves children whose names contain "Left" or
 * "Right" to the new edges at ±width/2 and stretches the other children horizontally by the ratio
 * of new to old width. SetColor tints every PackedSprite beneath it.
 */
using UnityEngine;

public class CompositeFrame : MonoBehaviour
{
    public float width;
    public float height;
    public Color color = Color.white;

    public void SetWidth(float newWidth)
    {
        float oldWidth = width;
        width = newWidth;

        for (int i = 0; i < transform.childCount; ++i)
        {
            Transform child = transform.GetChild(i);
            Vector3 position = child.localPosition;
            if (child.name.Contains("Left"))
            {
                position.x = -width * 0.5f;
            }
            else if (child.name.Contains("Right"))
            {
                position.x = width * 0.5f;
            }
            else if (oldWidth > 0.0f)
            {
                Vector3 scale = child.localScale;
                scale.x *= width / oldWidth;
                child.localScale = scale;
            }
            child.localPosition = position;
        }
    }

    public void SetColor(Color newColor)
    {
        color = newColor;
        foreach (PackedSprite sprite in GetComponentsInChildren<PackedSprite>())
        {
            sprite.SetColor(newColor);
        }
    }
}
