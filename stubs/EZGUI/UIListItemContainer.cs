// Stand-in for EZGUI's UIListItemContainer: a list item grouping the sprites and texts under it and knowing its outer edges.
using System.Collections.Generic;
using UnityEngine;

public class UIListItemContainer : MonoBehaviour, IUIListObject
{
    private List<SpriteRoot> _sprites = new List<SpriteRoot>();
    private List<SpriteText> _texts = new List<SpriteText>();
    private bool _scanned;

    public int Index { get; set; }

    public Vector2 TopLeftEdge { get; private set; }

    public Vector2 BottomRightEdge { get; private set; }

    public void ScanChildren()
    {
        _sprites = new List<SpriteRoot>(GetComponentsInChildren<SpriteRoot>(true));
        _texts = new List<SpriteText>(GetComponentsInChildren<SpriteText>(true));
        _scanned = true;
        FindOuterEdges();
    }

    public void FindOuterEdges()
    {
        if (!_scanned)
        {
            ScanChildren();
            return;
        }

        bool any = false;
        float left = 0f;
        float right = 0f;
        float top = 0f;
        float bottom = 0f;
        foreach (SpriteRoot sprite in _sprites)
        {
            if (sprite != null)
            {
                Include(sprite.transform, sprite.width, sprite.height, ref any, ref left, ref right, ref top, ref bottom);
            }
        }
        foreach (SpriteText label in _texts)
        {
            if (label != null)
            {
                int lines = string.IsNullOrEmpty(label.Text) ? 1 : label.Text.Split('\n').Length;
                Include(label.transform, label.TotalWidth, lines * label.characterSize, ref any, ref left, ref right, ref top, ref bottom);
            }
        }
        TopLeftEdge = new Vector2(left, top);
        BottomRightEdge = new Vector2(right, bottom);
    }

    /// <summary>
    /// Each child counts as a w by h box centred on its position in the container's space, whatever
    /// its anchor; EZGUI's container takes each sprite's own drawn corners.
    /// </summary>
    private void Include(Transform child, float w, float h, ref bool any, ref float left, ref float right, ref float top, ref float bottom)
    {
        Vector3 center = transform.InverseTransformPoint(child.position);
        float childLeft = center.x - w * 0.5f;
        float childRight = center.x + w * 0.5f;
        float childTop = center.y + h * 0.5f;
        float childBottom = center.y - h * 0.5f;
        if (!any)
        {
            left = childLeft;
            right = childRight;
            top = childTop;
            bottom = childBottom;
            any = true;
            return;
        }
        left = Mathf.Min(left, childLeft);
        right = Mathf.Max(right, childRight);
        top = Mathf.Max(top, childTop);
        bottom = Mathf.Min(bottom, childBottom);
    }
}
