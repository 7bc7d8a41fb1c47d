/*
 * Puts a localized string, looked up by Id, into a sibling SpriteText. When Context is set, it
 * uses the context-qualified lookup. Start applies Id only if code has not already set text.
 */
using UnityEngine;
using Zenmetor.Localization;

public class LocalizationComponent : MonoBehaviour
{
    public string Id;
    public string Context;

    private SpriteText _text;
    private bool _isTextSet;

    void Start()
    {
        if (!_isTextSet && !string.IsNullOrEmpty(Id))
        {
            SetString(Id);
        }
    }

    public void SetString(string id)
    {
        Id = id;
        SetText(string.IsNullOrEmpty(Context) ? Strings.GetString(id) : Strings.GetParticularString(Context, id));
    }

    public void SetStringFormat(string id, params object[] args)
    {
        Id = id;
        SetText(string.IsNullOrEmpty(Context)
            ? Strings.GetStringFormat(id, args)
            : Strings.GetParticularStringFormat(Context, id, args));
    }

    private void SetText(string text)
    {
        // Set before looking for the SpriteText, so Start won't overwrite text from an earlier
        // call even when no SpriteText is found.
        _isTextSet = true;
        if (_text == null)
        {
            _text = GetComponent<SpriteText>();
        }
        if (_text != null)
        {
            _text.Text = text;
        }
    }
}
