/*
 * Draws a shot as a straight LineRenderer line between two points. Blink shows it at full alpha,
 * and DoUpdate then fades it linearly over m_trailTime before deactivating it. Show keeps it at
 * full alpha until Hide. An owner must call DoUpdate every frame. Subclasses can change the vertex
 * count, setup, alpha handling and blink drawing.
 */
using UnityEngine;

public class BulletTrail : MonoBehaviour
{
    public float m_trailTime = 0.1f;

    protected LineRenderer _lineRenderer;
    protected Color _alphaColor = Color.white;
    protected float _trailTimeLeft;

    private bool _isShown;

    void Awake()
    {
        _lineRenderer = GetComponent<LineRenderer>();
        if (_lineRenderer == null)
        {
            _lineRenderer = gameObject.AddComponent<LineRenderer>();
        }
        // The vertex count is set here once. SetLinePositions asks GetVertexCount again, so an
        // override must keep returning the same value.
        _lineRenderer.SetVertexCount(GetVertexCount());

        // Alpha edits start from the shared material's color. UpdateAlpha writes through
        // renderer.material, which gives this renderer its own material instance.
        Material material = _lineRenderer.sharedMaterial;
        if (material != null)
        {
            _alphaColor = material.color;
        }

        DoAwake();
    }

    protected virtual int GetVertexCount()
    {
        return 2;
    }

    protected virtual void DoAwake()
    {
    }

    protected virtual void UpdateAlpha()
    {
        Material material = _lineRenderer.material;
        if (material != null)
        {
            material.color = _alphaColor;
        }
    }

    protected void SetAlpha(float alpha)
    {
        _alphaColor.a = alpha;
        UpdateAlpha();
    }

    protected virtual void DoBlink(Vector3 from, Vector3 to)
    {
        SetLinePositions(from, to);
        SetAlpha(1.0f);
    }

    public void DoUpdate()
    {
        // Inactive trails and trails held by Show do not fade.
        if (!gameObject.activeInHierarchy || _isShown)
            return;

        _trailTimeLeft -= Time.deltaTime;
        if (_trailTimeLeft <= 0.0f)
        {
            Hide();
            return;
        }

        // Alpha falls with the remaining time: with m_trailTime 0.1 and 0.05 left, alpha is 0.5.
        SetAlpha(m_trailTime > 0.0f ? _trailTimeLeft / m_trailTime : 0.0f);
    }

    public void Blink(Vector3 from, Vector3 to)
    {
        _isShown = false;
        _trailTimeLeft = m_trailTime;
        gameObject.SetActive(true);
        DoBlink(from, to);
    }

    public void Show(Vector3 from, Vector3 to)
    {
        _isShown = true;
        gameObject.SetActive(true);
        SetPos(from, to);
        SetAlpha(1.0f);
    }

    public void Hide()
    {
        _isShown = false;
        _trailTimeLeft = 0.0f;
        gameObject.SetActive(false);
    }

    public void SetPos(Vector3 from, Vector3 to)
    {
        SetLinePositions(from, to);
    }

    /// <summary>
    /// Spreads points evenly from one end to the other, so 3 vertices give the start, the midpoint
    /// and the end. With fewer than two vertices, only the start is set.
    /// </summary>
    private void SetLinePositions(Vector3 from, Vector3 to)
    {
        int count = GetVertexCount();
        if (count < 2)
        {
            _lineRenderer.SetPosition(0, from);
            return;
        }

        for (int i = 0; i < count; ++i)
        {
            _lineRenderer.SetPosition(i, Vector3.Lerp(from, to, (float)i / (count - 1)));
        }
    }
}
