/*
 * Uniformly shrinks a sprite text's transform in x and y so the text's width fits MaxWidth, and
 * never enlarges it.
 */
using UnityEngine;

public class TextScale : MonoBehaviour
{
    public float MaxWidth = 100.0f;

    private Vector3 _originalScale;
    private bool _isOriginalScaleSaved;

    public void Scale()
    {
        SpriteText text = GetComponent<SpriteText>();
        if (text == null)
        {
            return;
        }

        if (!_isOriginalScaleSaved)
        {
            _originalScale = transform.localScale;
            _isOriginalScaleSaved = true;
        }

        // Every call starts from the saved scale, so repeated calls don't compound. For example, a
        // width of 200 with MaxWidth 100 gives a factor of 0.5 on the original scale.
        transform.localScale = _originalScale;
        float width = text.TotalWidth;
        if (width > MaxWidth && width > 0.0f)
        {
            float factor = MaxWidth / width;
            transform.localScale = new Vector3(_originalScale.x * factor, _originalScale.y * factor, _originalScale.z);
        }
    }
}
