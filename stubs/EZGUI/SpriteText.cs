// Stand-in for EZGUI's SpriteText: a text label that keeps its text, colour, anchor and line layout (characters × characterSize wide), draws nothing.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class SpriteText : MonoBehaviour
{
    public enum Anchor_Pos
    {
        Middle_Left,
        Middle_Center,
        Middle_Right
    }

    public string text = "";
    public Color color = Color.white;
    public float characterSize = 1f;
    public float maxWidth;
    public Anchor_Pos anchor = Anchor_Pos.Middle_Center;

    private string[] _lines = new string[0];
    private string _laidOutText;
    private float _laidOutMaxWidth;
    private float _laidOutCharacterSize;

    public string Text
    {
        get { return text; }
        set
        {
            text = value ?? "";
            UpdateMesh();
        }
    }

    public Color Color
    {
        get { return color; }
        set { SetColor(value); }
    }

    public float TotalWidth
    {
        get
        {
            if (IsLayoutStale())
            {
                UpdateMesh();
            }
            float widest = 0f;
            foreach (string line in _lines)
            {
                widest = Mathf.Max(widest, line.Length * characterSize);
            }
            return widest;
        }
    }

    public void SetColor(Color c)
    {
        color = c;
    }

    public void SetAnchor(Anchor_Pos a)
    {
        anchor = a;
    }

    public void Hide(bool tf)
    {
        Renderer meshRenderer = GetComponent<Renderer>();
        if (meshRenderer != null)
        {
            meshRenderer.enabled = !tf;
        }
    }

    /// <summary>
    /// Widths here are character count times characterSize; EZGUI's SpriteText measures each glyph
    /// of its font.
    /// </summary>
    public float GetWidth(string str)
    {
        if (string.IsNullOrEmpty(str))
        {
            return 0f;
        }
        int longest = 0;
        foreach (string line in str.Split('\n'))
        {
            longest = Math.Max(longest, line.Length);
        }
        return longest * characterSize;
    }

    /// <summary>
    /// Only recomputes the wrapped lines used by TotalWidth; EZGUI's SpriteText builds the text
    /// mesh here.
    /// </summary>
    public void UpdateMesh()
    {
        _laidOutText = text ?? "";
        _laidOutMaxWidth = maxWidth;
        _laidOutCharacterSize = characterSize;
        _lines = LayoutLines(_laidOutText).ToArray();
    }

    private bool IsLayoutStale()
    {
        return _laidOutText != (text ?? "") || _laidOutMaxWidth != maxWidth || _laidOutCharacterSize != characterSize;
    }

    private List<string> LayoutLines(string source)
    {
        List<string> lines = new List<string>();
        foreach (string paragraph in source.Split('\n'))
        {
            if (maxWidth <= 0f || characterSize <= 0f || GetWidth(paragraph) <= maxWidth)
            {
                lines.Add(paragraph);
                continue;
            }
            StringBuilder line = new StringBuilder();
            foreach (string word in paragraph.Split(' '))
            {
                if (line.Length > 0 && (line.Length + 1 + word.Length) * characterSize > maxWidth)
                {
                    lines.Add(line.ToString());
                    line.Clear();
                }
                if (line.Length > 0)
                {
                    line.Append(' ');
                }
                line.Append(word);
            }
            lines.Add(line.ToString());
        }
        return lines;
    }
}
