/*
 * Lays out the active children of this transform in a horizontal row along local x, with fixed
 * spacing between them. The row is left-aligned, centered or right-aligned on the parent's origin.
 * Start runs the layout once, and UpdateChildren can be called again after children change. A
 * child's width comes from the first of three sprite or text components it has.
 */
using UnityEngine;

public class AlignedParent : MonoBehaviour
{
    public enum Alignment
    {
        Left,
        Center,
        Right
    }

    public Alignment alignment = Alignment.Center;
    public float spacing = 2.0f;

    void Start()
    {
        UpdateChildren();
    }

    public void UpdateChildren()
    {
        float totalWidth = 0.0f;
        int visibleCount = 0;
        for (int i = 0; i < transform.childCount; ++i)
        {
            Transform child = transform.GetChild(i);
            if (!child.gameObject.active)
            {
                continue;
            }
            totalWidth += GetWidth(child);
            ++visibleCount;
        }
        // Spacing is counted only between visible children: widths 4, 6 and 2 with spacing 2 give
        // 12 + 4 = 16.
        if (visibleCount > 1)
        {
            totalWidth += spacing * (visibleCount - 1);
        }

        // The cursor is the row's left edge: Left starts at 0, Right ends at 0, and Center (the
        // default) straddles 0, so a total of 16 starts at -8.
        float cursor;
        switch (alignment)
        {
            case Alignment.Left:
                cursor = 0.0f;
                break;
            case Alignment.Right:
                cursor = -totalWidth;
                break;
            default:
                cursor = -totalWidth * 0.5f;
                break;
        }

        for (int i = 0; i < transform.childCount; ++i)
        {
            Transform child = transform.GetChild(i);
            if (!child.gameObject.active)
            {
                continue;
            }
            float childWidth = GetWidth(child);
            Vector3 position = child.localPosition;
            // Children are placed by their centers, so a width-4 child at cursor -8 lands at x =
            // -6; y and z are kept.
            position.x = cursor + childWidth * 0.5f;
            child.localPosition = position;
            cursor += childWidth + spacing;
        }
    }

    /// <summary>
    /// Tries SpriteText, then PackedSprite, then CompositeFrame. A child with none of them has zero
    /// width but still gets spacing.
    /// </summary>
    private static float GetWidth(Transform child)
    {
        SpriteText text = child.GetComponent<SpriteText>();
        if (text != null)
        {
            return text.TotalWidth;
        }
        PackedSprite sprite = child.GetComponent<PackedSprite>();
        if (sprite != null)
        {
            return sprite.width;
        }
        CompositeFrame frame = child.GetComponent<CompositeFrame>();
        if (frame != null)
        {
            return frame.width;
        }
        return 0.0f;
    }
}
