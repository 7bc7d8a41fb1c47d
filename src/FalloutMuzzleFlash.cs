using UnityEngine;

public class FalloutMuzzleFlash : MuzzleFlash
{
    private const float FLASH_TIME = 0.08f;

    private float _showTimeLeft;

    void Awake()
    {
        _showTimeLeft = 0.0f;
        SetVisible(false);
    }

    public override void SetVisible(bool visible)
    {
        gameObject.SetActiveRecursively(visible);
    }

    void Update()
    {
        if (_showTimeLeft <= 0.0f)
        {
            return;
        }
        _showTimeLeft -= Time.deltaTime;
        if (_showTimeLeft <= 0.0f)
        {
            SetVisible(false);
        }
    }

    public override void Flash()
    {
        SetVisible(true);
        _showTimeLeft = FLASH_TIME;
    }
}
