/*
 * Wraps a generated child GameObject that carries either a SpriteText or a SimpleSprite. It
 * animates the object's rectangle, color, texture UV rectangle and visibility from timed
 * keyframes. Callers add keys per channel, call SortKeys if keys were added out of time order,
 * then call Evaluate with a time. Each channel that has keys is interpolated linearly, except
 * visibility, which is stepped, and the result is pushed to the components. Key helpers that take
 * fewer values copy the rest from the channel's last added key, or from the current value when the
 * channel is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimatedObject
{
    /// <summary>
    /// One keyframe. Every channel stores a Vector4: rects as x, y, width, height, colors as r, g,
    /// b, a, and UVs as u, v, width, height.
    /// </summary>
    private struct Key
    {
        public float Time;
        public Vector4 Value;

        public Key(float time, Vector4 value)
        {
            Time = time;
            Value = value;
        }
    }

    private const string IMAGES_PATH = "Assets/SkypeDialog/Textures/";
    /// <summary>
    /// Each order step moves the object 0.01 toward negative z, so order 3 sits at z = -0.03 and
    /// siblings are separated in depth.
    /// </summary>
    private const float Z_STEP = -0.01f;

    private static float _fovWidth = 711.1f;
    private static float _fovHeight = 400.0f;

    private readonly GameObject _object;
    private readonly SpriteText _text;
    private readonly SimpleSprite _sprite;
    private readonly float _z;

    private Vector4 _rect;
    private Vector4 _color;
    private Vector4 _uvw = new Vector4(0.0f, 0.0f, 1.0f, 1.0f);
    /// <summary>
    /// Starts true; Evaluate toggles the object only when the stepped visibility differs from this
    /// value.
    /// </summary>
    private bool _visible = true;

    private readonly List<Key> _positionKeys = new List<Key>();
    private readonly List<Key> _colorKeys = new List<Key>();
    private readonly List<Key> _uvwKeys = new List<Key>();
    private readonly List<Key> _visibleKeys = new List<Key>();

    public static void SetFOVParams(float width, float height)
    {
        _fovWidth = width;
        _fovHeight = height;
    }

    public AnimatedObject(GameObject parent, string name, string text, string image, Vector4 rect, Vector4 color, int order)
    {
        _object = new GameObject(name);
        _object.transform.parent = parent.transform;
        _object.layer = parent.layer;
        _z = order * Z_STEP;

        // A non-null text selects a SpriteText. Otherwise a SimpleSprite is added and optionally
        // textured from the images path plus the image name.
        if (text != null)
        {
            _text = _object.AddComponent<SpriteText>();
            _text.Text = text;
        }
        else
        {
            _sprite = _object.AddComponent<SimpleSprite>();
            if (!string.IsNullOrEmpty(image))
            {
                Texture texture = Zenmetor.AssetBundles.AssetBundles.Load(IMAGES_PATH + image) as Texture;
                // If the load fails or there is no material, the sprite keeps its default look.
                if (texture != null && _sprite.renderer != null && _sprite.renderer.material != null)
                {
                    _sprite.renderer.material.mainTexture = texture;
                }
            }
        }

        _rect = rect;
        _color = color;
        ApplyRect();
        ApplyColor();
    }

    public SpriteText GetSpriteText()
    {
        return _text;
    }

    public void SetText(string text)
    {
        if (_text != null)
        {
            _text.Text = text;
        }
    }

    public Vector4 GetColor()
    {
        return _color;
    }

    public void SetColor(Vector4 color)
    {
        _color = color;
        ApplyColor();
    }

    public void SetColor(float r, float g, float b, float a)
    {
        SetColor(new Vector4(r, g, b, a));
    }

    public void SetSizeImmediately(float width, float height)
    {
        _rect.z = width;
        _rect.w = height;
        ApplyRect();
    }

    public void SetImageUVW(float u, float v, float w, float h)
    {
        _uvw = new Vector4(u, v, w, h);
        ApplyUVW();
    }

    /// <summary>
    /// Repeats the last color key at a new time, which holds that color steady up to this time.
    /// </summary>
    public void AddColorAnimKey(float time)
    {
        AddKey(_colorKeys, time, LastValue(_colorKeys, _color));
    }

    public void AddColorAnimKey(float r, float g, float b, float a, float time)
    {
        AddKey(_colorKeys, time, new Vector4(r, g, b, a));
    }

    /// <summary>
    /// Changes only alpha relative to the last color key: with a last key of (1,0,0,1) and a = 0,
    /// this adds (1,0,0,0).
    /// </summary>
    public void AddColorAAnimKey(float a, float time)
    {
        Vector4 color = LastValue(_colorKeys, _color);
        color.w = a;
        AddKey(_colorKeys, time, color);
    }

    public void AddPositionAnimKey(float time)
    {
        AddKey(_positionKeys, time, LastValue(_positionKeys, _rect));
    }

    /// <summary>
    /// Keeps width and height from the last position key and moves only the corner.
    /// </summary>
    public void AddPositionAnimKey(float x, float y, float time)
    {
        Vector4 rect = LastValue(_positionKeys, _rect);
        rect.x = x;
        rect.y = y;
        AddKey(_positionKeys, time, rect);
    }

    public void AddPositionAnimKey(float left, float top, float width, float height, float time)
    {
        AddKey(_positionKeys, time, new Vector4(left, top, width, height));
    }

    public void AddTopAnimKey(float top, float time)
    {
        Vector4 rect = LastValue(_positionKeys, _rect);
        rect.y = top;
        AddKey(_positionKeys, time, rect);
    }

    /// <summary>
    /// Visibility is stored as all ones or all zeros; Evaluate compares x with 0.5.
    /// </summary>
    public void AddVisibleAnimKey(bool visible, float time)
    {
        AddKey(_visibleKeys, time, visible ? Vector4.one : Vector4.zero);
    }

    public void AddUVWAnimKey(float time)
    {
        AddKey(_uvwKeys, time, LastValue(_uvwKeys, _uvw));
    }

    public void AddUVWAnimKey(float u, float v, float w, float h, float time)
    {
        AddKey(_uvwKeys, time, new Vector4(u, v, w, h));
    }

    public void ClearKeys()
    {
        _positionKeys.Clear();
        _colorKeys.Clear();
        _uvwKeys.Clear();
        _visibleKeys.Clear();
    }

    /// <summary>
    /// Interpolate and Step assume keys ascend by time. The Add helpers append in call order, so
    /// keys added out of order need this call first.
    /// </summary>
    public void SortKeys()
    {
        SortKeys(_positionKeys);
        SortKeys(_colorKeys);
        SortKeys(_uvwKeys);
        SortKeys(_visibleKeys);
    }

    /// <summary>
    /// Drops color keys at or after startTime, then appends a fade from the current applied color
    /// to alpha 0 over duration. Earlier keys all precede startTime, so an ordered list stays
    /// ordered.
    /// </summary>
    public void FadeOut(float startTime, float duration)
    {
        Vector4 transparent = _color;
        transparent.w = 0.0f;
        _colorKeys.RemoveAll(k => k.Time >= startTime);
        _colorKeys.Add(new Key(startTime, _color));
        _colorKeys.Add(new Key(startTime + duration, transparent));
    }

    /// <summary>
    /// Channels without keys are left alone. Once a channel has keys, each Evaluate overwrites
    /// values set directly, such as through SetColor.
    /// </summary>
    public void Evaluate(float time)
    {
        if (_positionKeys.Count > 0)
        {
            _rect = Interpolate(_positionKeys, time);
            ApplyRect();
        }
        if (_colorKeys.Count > 0)
        {
            _color = Interpolate(_colorKeys, time);
            ApplyColor();
        }
        if (_uvwKeys.Count > 0)
        {
            _uvw = Interpolate(_uvwKeys, time);
            ApplyUVW();
        }
        if (_visibleKeys.Count > 0)
        {
            bool visible = Step(_visibleKeys, time).x > 0.5f;
            if (visible != _visible)
            {
                _visible = visible;
                _object.SetActiveRecursively(visible);
            }
        }
    }

    private static void AddKey(List<Key> keys, float time, Vector4 value)
    {
        keys.Add(new Key(time, value));
    }

    private static Vector4 LastValue(List<Key> keys, Vector4 current)
    {
        return keys.Count > 0 ? keys[keys.Count - 1].Value : current;
    }

    /// <summary>
    /// Stable insertion sort: a key is inserted after existing keys with an equal time, so
    /// equal-time keys keep the order they were added in.
    /// </summary>
    private static void SortKeys(List<Key> keys)
    {
        List<Key> sorted = new List<Key>(keys);
        keys.Clear();
        for (int i = 0; i < sorted.Count; ++i)
        {
            int index = keys.Count;
            while (index > 0 && keys[index - 1].Time > sorted[i].Time)
            {
                --index;
            }
            keys.Insert(index, sorted[i]);
        }
    }

    /// <summary>
    /// Needs at least one key. Before the first key it returns that key, and past the last key it
    /// returns the last one. Otherwise it blends within the first segment that ends at or after the
    /// time: keys 0 s → 0 and 2 s → 10 give 5 at 1 s. Two keys with the same time give a span of
    /// zero, which takes the later key.
    /// </summary>
    private static Vector4 Interpolate(List<Key> keys, float time)
    {
        if (time <= keys[0].Time)
        {
            return keys[0].Value;
        }
        for (int i = 1; i < keys.Count; ++i)
        {
            if (time <= keys[i].Time)
            {
                Key from = keys[i - 1];
                Key to = keys[i];
                float span = to.Time - from.Time;
                float t = span > 0.0f ? (time - from.Time) / span : 1.0f;
                return from.Value + (to.Value - from.Value) * t;
            }
        }
        return keys[keys.Count - 1].Value;
    }

    /// <summary>
    /// Returns the value of the last key at or before the time, and the first key's value when the
    /// time is earlier than all keys.
    /// </summary>
    private static Vector4 Step(List<Key> keys, float time)
    {
        Vector4 value = keys[0].Value;
        foreach (Key key in keys)
        {
            if (key.Time > time)
            {
                break;
            }
            value = key.Value;
        }
        return value;
    }

    private void ApplyRect()
    {
        _object.transform.localPosition = new Vector3(_rect.x, _rect.y, _z);
        if (_sprite != null)
        {
            // Only sprites are scaled, by the absolute width and height; text uses only x and y.
            _object.transform.localScale = new Vector3(Mathf.Abs(_rect.z), Mathf.Abs(_rect.w), 1.0f);
        }
    }

    private void ApplyColor()
    {
        Color color = new Color(_color.x, _color.y, _color.z, _color.w);
        if (_text != null)
        {
            _text.SetColor(color);
        }
        if (_sprite != null)
        {
            _sprite.SetColor(color);
        }
    }

    private void ApplyUVW()
    {
        if (_sprite != null)
        {
            _sprite.SetUVs(new Rect(_uvw.x, _uvw.y, _uvw.z, _uvw.w));
        }
    }
}
