using UnityEngine;

public class AnimatedMuzzleFlash : MuzzleFlash
{
    private const float DEFAULT_FLASH_TIME = 0.1f;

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
        _showTimeLeft = DEFAULT_FLASH_TIME;

        Animation anim = animation;
        if (anim == null || anim.clip == null)
        {
            return;
        }

        string clipName = anim.clip.name;
        AnimationState state = anim[clipName];
        if (state != null && state.length > 0.0f)
        {
            _showTimeLeft = state.length;
        }
        anim.Stop();
        anim.Play(clipName);
    }
}
